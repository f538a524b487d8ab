/*
 * Computes flexbox-style frames for a tree of flex items in two stages. Pass.Measure finds an
 * item's border-box size from given sizes, limits, a self-size callback or its children.
 * Pass.Place writes frames for a container's children once its size is fixed, and recurses into
 * child containers. Both stages go through Arrange, which resolves base sizes, breaks children
 * into lines, grows or shrinks them, and aligns lines and items. Measure calls Arrange without
 * applying, only to get the content size. Layout drives the tree from the root with a fresh Pass,
 * whose memo holds sizes for one run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FlexEngineExtensions
{
}

namespace Synotec.Mobile.UI
{
    /// <summary>
    /// Indexes into <see cref="FlexSettings.Frame"/>.
    /// </summary>
    public static class UIRect
    {
        public const int X = 0, Y = 1, Width = 2, Height = 3;
    }

    /// <summary>
    /// A container whose content may overflow along its main axis (it scrolls instead).
    /// </summary>
    public interface IFlexScrollContainer : IFlexContainer
    {
    }

    public static class FlexEngineExtensions
    {
        /// <summary>
        /// Lets callers write v.IsSet() for the NaN-means-unset convention.
        /// </summary>
        public static bool IsSet(this float v) => FlexEngine.IsSet(v);
    }

    /// <summary>
    /// Flexbox layout of a V* tree. Sizes are dp; a size between 0 and 1 is a fraction of the
    /// parent's content box. Each item's Frame gets x and y relative to its parent's border box,
    /// then width and height. Items that are Excluded or Gone take no part.
    /// </summary>
    public static class FlexEngine
    {
        /// <summary>
        /// The item measures itself: NaN on an axis means "size to content", a set value is the
        /// size given on that axis.
        /// </summary>
        public delegate void SelfSizeDelegate(ref float width, ref float height);

        /// <summary>
        /// NaN is the engine's unset marker throughout: an unset size comes from content, and an
        /// unset limit does not apply.
        /// </summary>
        public static bool IsSet(float v) => !float.IsNaN(v);

        /// <summary>
        /// A worker may change the tree while the UI thread lays it out: a pass that fails after
        /// the root's MutationId moved is run again on the changed tree.
        /// </summary>
        public static void Layout(IFlexRoot root, bool viewportOnly)
        {
            // Each try uses a new Pass, so no memoised size from a failed try is reused. An
            // exception is swallowed only if MutationId changed during that try and tries is below
            // 10. An unchanged MutationId, or a failure on the eleventh attempt, lets the
            // exception propagate.
            for (int tries = 0; ; tries++)
            {
                int mutation = root.MutationId;
                try
                {
                    var pass = new Pass();
                    var f = root.Flex;
                    // The root has no available space and no parent size. A fractional root Width
                    // or Height therefore resolves to NaN, and that axis sizes to content.
                    var size = pass.Measure(root, Resolve(f.Width, float.NaN), Resolve(f.Height, float.NaN),
                        float.NaN, float.NaN, float.NaN, float.NaN);
                    // Only the root's size is written here; its X and Y keep whatever they held.
                    f.Frame[UIRect.Width] = size.W;
                    f.Frame[UIRect.Height] = size.H;
                    pass.Place(root, size.W, size.H);
                    return;
                }
                catch (Exception) when (root.MutationId != mutation && tries < 10)
                {
                }
            }
        }

        /// <summary>
        /// Values in (0, 1] are fractions of parent: 0.5 of 300 gives 150, and a fraction of an
        /// unknown parent gives NaN. Zero, negatives and values above 1 pass through as dp, so 1
        /// means the full parent size, not 1 dp.
        /// </summary>
        static float Resolve(float v, float parent)
        {
            if (!IsSet(v))
                return float.NaN;
            if (v > 0 && v <= 1)
                return IsSet(parent) ? v * parent : float.NaN;
            return v;
        }

        /// <summary>
        /// Unset bounds are ignored. Min is applied last, so it wins when min exceeds max:
        /// Clamp(50, 80, 60) gives 80.
        /// </summary>
        static float Clamp(float v, float min, float max)
        {
            if (IsSet(max) && v > max)
                v = max;
            if (IsSet(min) && v < min)
                v = min;
            return v;
        }

        /// <summary>
        /// Smaller of two limits where NaN means no limit; gives NaN only when both are NaN.
        /// </summary>
        static float Min(float a, float b) => !IsSet(a) ? b : !IsSet(b) ? a : Math.Min(a, b);

        struct Size
        {
            public float W, H;
            public Size(float w, float h) { W = w; H = h; }
        }

        /// <summary>
        /// Memo key made of the item and every constraint Measure reads. The generated equality
        /// compares floats with float.Equals, which treats NaN as equal to NaN, so unset
        /// constraints still hit the cache.
        /// </summary>
        record struct Key(IFlexItem Item, float W, float H, float MaxW, float MaxH, float PW, float PH);

        /// <summary>
        /// Working state of one child during one Arrange call, kept in main and cross axis terms so
        /// rows and columns share code. Hyp is the clamped base size, Main and Cross the resolved
        /// sizes, and MainPos and CrossPos offsets inside the content box. Frozen is used only by
        /// ResolveFlexible.
        /// </summary>
        class Node
        {
            public VVisualElement El;
            public FlexSettings F;
            public float MarginMainS, MarginMainE, MarginCrossS, MarginCrossE;
            public float DefCross, MinMain, MaxMain, MinCross, MaxCross;
            public float Hyp, Main, Cross, MainPos, CrossPos;
            public FlexAlign Align;
            public bool Frozen;
            public float MarginMain => MarginMainS + MarginMainE;
            public float MarginCross => MarginCrossS + MarginCrossE;
        }

        /// <summary>
        /// Items sharing one flex line; Cross is the line's thickness and CrossPos its offset along
        /// the cross axis.
        /// </summary>
        class Line
        {
            public List<Node> Nodes = new List<Node>();
            public float Cross, CrossPos;
        }

        /// <summary>
        /// One layout run. The same item is often measured repeatedly with identical constraints,
        /// first for its basis and then for its cross size, and the memo answers the repeats.
        /// </summary>
        sealed class Pass
        {
            readonly Dictionary<Key, Size> _memo = new Dictionary<Key, Size>();

            /// <summary>
            /// Border-box size of an item. w/h are given sizes (NaN = from content), maxW/maxH the
            /// space available, pw/ph the parent's content box for fractions.
            /// </summary>
            public Size Measure(IFlexItem item, float w, float h, float maxW, float maxH, float pw, float ph)
            {
                var key = new Key(item, w, h, maxW, maxH, pw, ph);
                if (_memo.TryGetValue(key, out var cached))
                    return cached;

                var f = item.Flex;
                var pad = f.Padding;
                // Own min and max resolve against the parent's content box. The available space
                // then tightens to the item's own maximum when that is smaller.
                float minW = Resolve(f.MinWidth, pw), maxWf = Resolve(f.MaxWidth, pw);
                float minH = Resolve(f.MinHeight, ph), maxHf = Resolve(f.MaxHeight, ph);
                maxW = Min(maxW, maxWf);
                maxH = Min(maxH, maxHf);

                Size result;
                // With both sizes given, content is never consulted. The clamps at the end are
                // skipped as well, because they touch only open axes.
                if (IsSet(w) && IsSet(h))
                {
                    result = new Size(w, h);
                }
                else if (item.SelfSize != null)
                {
                    // The callback gets the given sizes and fills in the open axes. An open width
                    // that comes back NaN counts as 0. If it exceeds the available width, it is
                    // capped, and when height is also open the callback is asked again at the
                    // capped width for a height. For example, content wanting 400 in 300 available
                    // is measured again at width 300.
                    float sw = w, sh = h;
                    item.SelfSize(ref sw, ref sh);
                    if (!IsSet(w))
                    {
                        sw = IsSet(sw) ? sw : 0;
                        if (IsSet(maxW) && sw > maxW)
                        {
                            sw = maxW;
                            if (!IsSet(h))
                            {
                                float rw = sw;
                                sh = float.NaN;
                                item.SelfSize(ref rw, ref sh);
                            }
                        }
                    }
                    result = new Size(IsSet(w) ? w : sw, IsSet(h) ? h : (IsSet(sh) ? sh : 0));
                }
                else if (item is IFlexContainer c)
                {
                    // Given sizes and limits lose the padding to become the content box passed to
                    // Arrange.
                    float iw = IsSet(w) ? w - pad.Horizontal() : float.NaN;
                    float ih = IsSet(h) ? h - pad.Vertical() : float.NaN;
                    float miw = IsSet(maxW) ? maxW - pad.Horizontal() : float.NaN;
                    float mih = IsSet(maxH) ? maxH - pad.Vertical() : float.NaN;
                    var content = Arrange(c, iw, ih, miw, mih, false);
                    // An open width is content plus padding, clamped to the item's own min and
                    // max.
                    float rw = IsSet(w) ? w : Clamp(content.W + pad.Horizontal(), minW, maxWf);
                    // When both axes are open and clamping changed the width, the children are
                    // arranged again at the clamped width so the height reflects their reflow. For
                    // example, content 250 plus padding 20 is clamped to a max of 200, then
                    // arranged again at content width 180.
                    if (!IsSet(w) && !IsSet(h) && !rw.IsCloseTo(content.W + pad.Horizontal()))
                        content = Arrange(c, rw - pad.Horizontal(), ih, miw, mih, false);
                    result = new Size(rw, IsSet(h) ? h : content.H + pad.Vertical());
                }
                else
                {
                    // A leaf with no self-size is only its padding on an open axis: 8 dp each side
                    // measures 16.
                    result = new Size(IsSet(w) ? w : pad.Horizontal(), IsSet(h) ? h : pad.Vertical());
                }

                // Min and max apply only to axes that came from content or the callback.
                if (!IsSet(w))
                    result.W = Clamp(result.W, minW, maxWf);
                if (!IsSet(h))
                    result.H = Clamp(result.H, minH, maxHf);
                _memo[key] = result;
                return result;
            }

            /// <summary>
            /// Lays out the children of a container whose final size is known, writing their frames.
            /// </summary>
            public void Place(IFlexContainer c, float w, float h)
            {
                c.CachedSize[0] = w;
                c.CachedSize[1] = h;
                c.ForceLayout = false;
                var pad = c.Flex.Padding;
                // In Place the content box is both the given size and the available space, so
                // Arrange works against fixed bounds and writes frames.
                float iw = w - pad.Horizontal(), ih = h - pad.Vertical();
                Arrange(c, iw, ih, iw, ih, true);
            }

            /// <summary>
            /// For a column, main and cross inputs are swapped into height and width and the result
            /// is swapped back, so W is always the main size and H the cross size.
            /// </summary>
            Size MeasureAxes(VVisualElement el, bool row, float main, float cross, float maxMain, float maxCross, float pw, float ph)
            {
                var s = row
                    ? Measure(el, main, cross, maxMain, maxCross, pw, ph)
                    : Measure(el, cross, main, maxCross, maxMain, pw, ph);
                return row ? s : new Size(s.H, s.W);
            }

            /// <summary>
            /// Flex algorithm over the content box (iw/ih: NaN = from content; miw/mih: space
            /// available). Returns the content size; with apply, writes each child's frame.
            /// </summary>
            Size Arrange(IFlexContainer c, float iw, float ih, float miw, float mih, bool apply)
            {
                var f = c.Flex;
                var pad = f.Padding;
                bool row = f.Direction == FlexDirection.Row || f.Direction == FlexDirection.RowReverse;
                bool reverse = f.Direction == FlexDirection.RowReverse || f.Direction == FlexDirection.ColumnReverse;
                bool scroll = c is IFlexScrollContainer;
                bool wrap = f.Wrap != FlexWrap.NoWrap;
                // Children's fractions resolve against this content box, which is NaN on an axis
                // still sized from content.
                float pw = iw, ph = ih;
                float innerMain = row ? iw : ih, innerCross = row ? ih : iw;
                float maxMain = row ? miw : mih, maxCross = row ? mih : miw;
                float mainBase = row ? pw : ph, crossBase = row ? ph : pw;

                // Excluded and Gone children are dropped before ordering. OrderBy is stable, so
                // equal Order values keep tree order.
                IEnumerable<VVisualElement> children = c.Children
                    .Where(ch => !ch.Excluded && ch.Visibility != Visibility.Gone).ToList();
                if (f.OrderChildren)
                    children = children.OrderBy(ch => ch.Flex.Order);

                var nodes = new List<Node>();
                foreach (var ch in children)
                {
                    // Positioned children leave the flow. They are placed only in the applying
                    // pass and never add to content size.
                    if (ch.Flex.Position != null)
                    {
                        if (apply)
                            PlaceAbsolute(ch, iw, ih, pad);
                        continue;
                    }

                    var cf = ch.Flex;
                    var m = cf.Margin;
                    var n = new Node
                    {
                        El = ch,
                        F = cf,
                        MarginMainS = row ? m.Left : m.Top,
                        MarginMainE = row ? m.Right : m.Bottom,
                        MarginCrossS = row ? m.Top : m.Left,
                        MarginCrossE = row ? m.Bottom : m.Right,
                        DefCross = Resolve(row ? cf.Height : cf.Width, crossBase),
                        MinMain = Resolve(row ? cf.MinWidth : cf.MinHeight, mainBase),
                        MaxMain = Resolve(row ? cf.MaxWidth : cf.MaxHeight, mainBase),
                        MinCross = Resolve(row ? cf.MinHeight : cf.MinWidth, crossBase),
                        MaxCross = Resolve(row ? cf.MaxHeight : cf.MaxWidth, crossBase),
                        Align = cf.AlignSelf == FlexAlign.Auto || cf.AlignSelf == 0 ? f.AlignItems : cf.AlignSelf,
                    };

                    // The space a child may use on each axis, minus its margins. A scroll
                    // container offers unlimited main space so its content can overflow.
                    float availMain = scroll ? float.NaN : (IsSet(innerMain) ? innerMain : maxMain) - n.MarginMain;
                    float availCross = (IsSet(innerCross) ? innerCross : maxCross) - n.MarginCross;
                    float basis;
                    // The base size comes from a relative Basis times the main base, then a fixed
                    // Basis length, then the main-axis Width or Height. For example, a relative
                    // 0.25 in a 400 dp row gives 100.
                    if (cf.Basis.IsRelative)
                        basis = IsSet(mainBase) ? cf.Basis.Length * mainBase : float.NaN;
                    else if (!cf.Basis.IsAuto)
                        basis = cf.Basis.Length;
                    else
                        basis = Resolve(row ? cf.Width : cf.Height, mainBase);

                    // With no resolved base, the child is measured from content. A known stretched
                    // cross size is passed in so content whose height depends on its width is
                    // measured at its final cross size.
                    if (!IsSet(basis))
                        basis = MeasureAxes(ch, row, float.NaN, StretchedCross(n, innerCross, wrap), availMain, availCross, pw, ph).W;

                    n.Hyp = Clamp(basis, n.MinMain, n.MaxMain);
                    nodes.Add(n);
                }

                // break into lines
                var lines = new List<Line>();
                // Wrapping starts a new line when the next item plus its margins would pass the
                // limit. A line is never left empty, so an oversized item gets a line of its own.
                // For example, a limit of 300 with three items of 120 gives lines of two and one.
                // Without wrap, or in a scroll container, there is one line.
                float lineLimit = scroll ? float.NaN : (IsSet(innerMain) ? innerMain : maxMain);
                var line = new Line();
                float used = 0;
                foreach (var n in nodes)
                {
                    if (wrap && IsSet(lineLimit) && line.Nodes.Count > 0 && (used + n.Hyp + n.MarginMain).GreaterThan(lineLimit))
                    {
                        lines.Add(line);
                        line = new Line();
                        used = 0;
                    }
                    line.Nodes.Add(n);
                    used += n.Hyp + n.MarginMain;
                }
                // A container with no flowing children still gets one empty line, so later steps
                // always have a line.
                if (line.Nodes.Count > 0 || lines.Count == 0)
                    lines.Add(line);

                float contentMain = 0;
                foreach (var ln in lines)
                {
                    float sum = ln.Nodes.Sum(n => n.Hyp + n.MarginMain);
                    // A line flexes to the given main size. When that size is open, only overflow
                    // beyond the available space makes the line shrink to it; spare room causes no
                    // growth.
                    float target = innerMain;
                    if (!IsSet(target) && !scroll && IsSet(maxMain) && sum.GreaterThan(maxMain))
                        target = maxMain;
                    ResolveFlexible(ln, target, scroll);

                    // cross sizes
                    foreach (var n in ln.Nodes)
                    {
                        float availCross = (IsSet(innerCross) ? innerCross : maxCross) - n.MarginCross;
                        // A fixed cross size wins. Otherwise the item is measured at its flexed
                        // main size, which may differ from the base used earlier.
                        if (IsSet(n.DefCross))
                            n.Cross = Clamp(n.DefCross, n.MinCross, n.MaxCross);
                        else
                            n.Cross = MeasureAxes(n.El, row, n.Main, StretchedCross(n, innerCross, wrap), float.NaN, availCross, pw, ph).H;
                    }
                    // A single line in a known cross size takes all of it. Otherwise a line is as
                    // thick as its thickest item plus margins.
                    ln.Cross = !wrap && IsSet(innerCross)
                        ? innerCross
                        : (ln.Nodes.Count > 0 ? ln.Nodes.Max(n => n.Cross + n.MarginCross) : 0);
                    contentMain = Math.Max(contentMain, ln.Nodes.Sum(n => n.Main + n.MarginMain));
                }

                // align-content
                float linesCross = lines.Sum(l => l.Cross);
                float crossStart = 0, crossGap = 0;
                // Line alignment applies only to wrapping containers with a known cross size.
                if (wrap && IsSet(innerCross))
                {
                    float left = innerCross - linesCross;
                    switch (f.AlignContent)
                    {
                        case FlexAlign.Stretch:
                            // Spare cross space is shared equally: two lines of 40 in 100 become
                            // 50 each.
                            if (left > 0)
                                foreach (var l in lines)
                                    l.Cross += left / lines.Count;
                            break;
                        default:
                            Distribute(f.AlignContent, left, lines.Count, out crossStart, out crossGap);
                            break;
                    }
                }
                float pos = crossStart;
                foreach (var l in lines)
                {
                    l.CrossPos = pos;
                    pos += l.Cross + crossGap;
                }
                // The content cross size counts stretched lines but not gaps or the start offset.
                float contentCross = lines.Sum(l => l.Cross);

                // When only measuring, no frame is touched.
                if (!apply)
                    return row ? new Size(contentMain, contentCross) : new Size(contentCross, contentMain);

                float boxMain = IsSet(innerMain) ? innerMain : contentMain;
                float boxCross = IsSet(innerCross) ? innerCross : contentCross;
                foreach (var ln in lines)
                {
                    // stretch, then place along the cross axis
                    foreach (var n in ln.Nodes)
                    {
                        // Stretched items without a fixed cross size fill their line less margins,
                        // within their own limits.
                        if (n.Align == FlexAlign.Stretch && !IsSet(n.DefCross))
                            n.Cross = Clamp(ln.Cross - n.MarginCross, n.MinCross, n.MaxCross);
                        switch (n.Align)
                        {
                            case FlexAlign.End:
                                n.CrossPos = ln.CrossPos + ln.Cross - n.Cross - n.MarginCrossE;
                                break;
                            case FlexAlign.Center:
                                n.CrossPos = ln.CrossPos + n.MarginCrossS + (ln.Cross - n.MarginCross - n.Cross) / 2;
                                break;
                            default:
                                n.CrossPos = ln.CrossPos + n.MarginCrossS;
                                break;
                        }
                        // WrapReverse mirrors each item's cross position within the box, so the
                        // first line ends at the far edge.
                        if (f.Wrap == FlexWrap.WrapReverse)
                            n.CrossPos = boxCross - n.CrossPos - n.Cross;
                    }

                    // justify along the main axis
                    float lineUsed = ln.Nodes.Sum(n => n.Main + n.MarginMain);
                    // Overflow in a scroll container counts as no spare space, so End or Center
                    // never push items before the start edge.
                    float left = boxMain - lineUsed;
                    if (scroll && left < 0)
                        left = 0;
                    Distribute(f.Justify, left, ln.Nodes.Count, out float start, out float gap);
                    float p = start;
                    foreach (var n in ln.Nodes)
                    {
                        p += n.MarginMainS;
                        // Margins and gaps advance forward, and reverse directions then mirror
                        // each position inside the box, so the first item ends at the far edge.
                        n.MainPos = reverse ? boxMain - p - n.Main : p;
                        p += n.Main + n.MarginMainE + gap;
                    }

                    foreach (var n in ln.Nodes)
                    {
                        float w = row ? n.Main : n.Cross, h = row ? n.Cross : n.Main;
                        var frame = n.F.Frame;
                        // Frames are relative to the parent's border box, hence the padding
                        // offset.
                        frame[UIRect.X] = pad.Left + (row ? n.MainPos : n.CrossPos);
                        frame[UIRect.Y] = pad.Top + (row ? n.CrossPos : n.MainPos);
                        frame[UIRect.Width] = w;
                        frame[UIRect.Height] = h;
                        // Child containers are placed recursively at their final size.
                        if (n.El is IFlexContainer cc)
                            Place(cc, w, h);
                    }
                }

                return row ? new Size(contentMain, contentCross) : new Size(contentCross, contentMain);
            }

            /// <summary>
            /// The cross size a stretched item gets on a single line of known size, else NaN.
            /// </summary>
            static float StretchedCross(Node n, float innerCross, bool wrap)
            {
                // Before lines are built, only a single non-wrapping line of known cross size can
                // say how far a stretched item reaches.
                if (IsSet(n.DefCross))
                    return n.DefCross;
                if (n.Align == FlexAlign.Stretch && !wrap && IsSet(innerCross))
                    return Clamp(innerCross - n.MarginCross, n.MinCross, n.MaxCross);
                return float.NaN;
            }

            /// <summary>
            /// Grows or shrinks the items of a line to fill target (NaN: keep their sizes).
            /// Items that hit their min or max are frozen and the rest share again.
            /// </summary>
            static void ResolveFlexible(Line ln, float target, bool scroll)
            {
                foreach (var n in ln.Nodes)
                {
                    n.Main = n.Hyp;
                    n.Frozen = false;
                }
                if (!IsSet(target))
                    return;

                // The direction is fixed once from base sizes. A scroll container never shrinks,
                // so it can overflow.
                bool grow = target - ln.Nodes.Sum(n => n.Hyp + n.MarginMain) > 0;
                if (!grow && scroll)
                    return;
                foreach (var n in ln.Nodes)
                    n.Frozen = grow ? n.F.Grow <= 0 : n.F.Shrink <= 0 || n.Hyp <= 0;

                // Each round shares the free space among open items, weighted by Grow, or by
                // Shrink times base when shrinking. Any item pushed past its min or max is frozen
                // there, and another round runs. For example, take target 300 and two items of
                // base 100 with Grow 1, one having max 120. The first round gives 150 each, and
                // the capped item freezes at 120. The second round gives the other 300 - 120 - 100
                // = 80 extra, so it ends at 180.
                for (int i = 0; i <= ln.Nodes.Count; i++)
                {
                    var open = ln.Nodes.Where(n => !n.Frozen).ToList();
                    if (open.Count == 0)
                        break;
                    float free = target - ln.Nodes.Sum(n => (n.Frozen ? n.Main : n.Hyp) + n.MarginMain);
                    if (grow ? free <= 0 : free >= 0)
                        break;
                    float total = grow ? open.Sum(n => n.F.Grow) : open.Sum(n => n.F.Shrink * n.Hyp);
                    bool clamped = false;
                    foreach (var n in open)
                    {
                        float share = grow ? n.F.Grow / total : n.F.Shrink * n.Hyp / total;
                        // Shrinking never takes an item below zero.
                        float v = Math.Max(0, n.Hyp + free * share);
                        float cv = Clamp(v, n.MinMain, n.MaxMain);
                        n.Main = cv;
                        if (!cv.IsCloseTo(v))
                        {
                            n.Frozen = true;
                            clamped = true;
                        }
                    }
                    if (!clamped)
                        break;
                }
            }

            /// <summary>
            /// Turns spare space into a start offset and an even gap. End and Center also shift by
            /// negative space. The space modes spread only positive space: SpaceBetween with 60
            /// left and 4 items gives gaps of 20. SpaceEvenly with 60 left and 2 items gives a
            /// start and gap of 20.
            /// </summary>
            static void Distribute(FlexAlign align, float left, int count, out float start, out float gap)
            {
                start = gap = 0;
                switch (align)
                {
                    case FlexAlign.End:
                        start = left;
                        break;
                    case FlexAlign.Center:
                        start = left / 2;
                        break;
                    case FlexAlign.SpaceBetween:
                        if (left > 0 && count > 1)
                            gap = left / (count - 1);
                        break;
                    case FlexAlign.SpaceAround:
                        if (left > 0 && count > 0)
                        {
                            gap = left / count;
                            start = gap / 2;
                        }
                        break;
                    case FlexAlign.SpaceEvenly:
                        if (left > 0)
                            start = gap = left / (count + 1);
                        break;
                }
            }

            /// <summary>
            /// Position set: the item is out of the flow, offset from the content box edges.
            /// </summary>
            void PlaceAbsolute(VVisualElement ch, float iw, float ih, FlexSpacing pad)
            {
                var cf = ch.Flex;
                var pos = cf.Position.Value;
                var m = cf.Margin;
                // Size resolves against the content box, and the available space is the content
                // box less margins and both offsets.
                var s = Measure(ch, Resolve(cf.Width, iw), Resolve(cf.Height, ih),
                    iw - m.Horizontal() - pos.Left - pos.Right, ih - m.Vertical() - pos.Top - pos.Bottom, iw, ih);
                var frame = cf.Frame;
                // The item is pinned right only when Left is 0 and Right is not; otherwise Left
                // applies. The vertical axis works the same way. For example, Right 10 in a 300
                // content box with a 50-wide item and no margins gives an X of pad.Left + 240.
                frame[UIRect.X] = pos.Left == 0 && pos.Right != 0
                    ? pad.Left + iw - pos.Right - m.Right - s.W
                    : pad.Left + pos.Left + m.Left;
                frame[UIRect.Y] = pos.Top == 0 && pos.Bottom != 0
                    ? pad.Top + ih - pos.Bottom - m.Bottom - s.H
                    : pad.Top + pos.Top + m.Top;
                frame[UIRect.Width] = s.W;
                frame[UIRect.Height] = s.H;
                if (ch is IFlexContainer cc)
                    Place(cc, s.W, s.H);
            }
        }
    }
}

/*
 * Text state is pushed to a native TextView, and text size is estimated for layout without font
 * metrics. A glyph is taken to be a fixed fraction of FontSize, so widths come from character
 * counts and heights from greedy word wrapping. SelfSizeTextControl combines both with padding for
 * any side the layout leaves unset. Properties that change that size are marked as needing layout.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Synotec.Droid.Utils;
using FontStyle = Synotec.Mobile.UI.FontStyle;

namespace Synotec.Mobile.UI
{
    /// <summary>
    /// Base of every text control: text and font state pushed to a native TextView, and the text
    /// measurement used by layout (average glyph widths, no font metrics).
    /// </summary>
    public abstract class VTextControl : VControl
    {
        /// <summary>
        /// Multipliers of FontSize: average glyph width, wider bold glyph width, and line height.
        /// </summary>
        const float CharWidth = 0.55f, BoldCharWidth = 0.6f, LineHeight = 1.25f;

        protected string _Text;
        protected int _FontSize;
        protected string _FontColor;
        protected FontStyle _FontStyle;
        protected Align _TextAlign;
        protected int _maxLines;
        protected int _minLines;

        public string Text
        {
            // When TextFn is set it wins, and a value stored through the setter is kept but not
            // read. The same pattern applies to FontSize and FontColor.
            get => TextFn != null ? TextFn(this) : _Text;
            set => AssignAndSet(ref _Text, value);
        }

        public Func<VTextControl, string> TextFn { get; set; }

        public int FontSize
        {
            get => FontSizeFn != null ? FontSizeFn(this) : _FontSize;
            set => AssignAndSet(ref _FontSize, value);
        }

        public Func<VControl, int> FontSizeFn { get; set; }

        public string FontColor
        {
            get => FontColorFn != null ? FontColorFn(this) : _FontColor;
            set => AssignAndSet(ref _FontColor, value);
        }

        public Func<VControl, string> FontColorFn { get; set; }

        public FontStyle FontStyle
        {
            get => _FontStyle;
            set => AssignAndSet(ref _FontStyle, value);
        }

        public Align TextAlign
        {
            get => _TextAlign;
            set => AssignAndSet(ref _TextAlign, value);
        }

        /// <summary>
        /// 0 = no limit.
        /// </summary>
        public int MaxLines
        {
            get => _maxLines;
            set => AssignAndSet(ref _maxLines, value);
        }

        public int MinLines
        {
            get => _minLines;
            set => AssignAndSet(ref _minLines, value);
        }

        /// <summary>
        /// These properties change the measured size, so they need layout. FontColor and TextAlign
        /// only need a native update.
        /// </summary>
        protected override bool PropertyNeedsLayout(string propName)
        {
            return base.PropertyNeedsLayout(propName) ||
                   propName is nameof(Text) or nameof(FontSize) or nameof(FontStyle) or nameof(MaxLines) or nameof(MinLines);
        }

        public override bool SetNativeProperty([CallerMemberName] string propertyName = "")
        {
            if (base.SetNativeProperty(propertyName))
                return true;

            if (NativeView is not TextView view)
                return false;

            switch (propertyName)
            {
                case nameof(Text):
                    // Null is written as an empty string. The view is written only when its text
                    // differs.
                    if (view.Text != (Text ?? string.Empty))
                        view.Text = Text ?? string.Empty;
                    return true;
                case nameof(FontSize):
                    view.SetTextSize(ComplexUnitType.Dip, FontSize);
                    return true;
                case nameof(FontColor):
                    // A null colour leaves the view's current colour in place.
                    if (FontColor != null)
                        view.SetTextColor(FontColor.ToColor());
                    return true;
                case nameof(FontStyle):
                    // Any style other than Bold or Italic maps to Normal.
                    view.SetTypeface(null, FontStyle == FontStyle.Bold ? TypefaceStyle.Bold
                        : FontStyle == FontStyle.Italic ? TypefaceStyle.Italic : TypefaceStyle.Normal);
                    return true;
                case nameof(TextAlign):
                    // Horizontal alignment is combined with vertical centring. Any value other
                    // than Middle or Right aligns left.
                    view.Gravity = (TextAlign == Align.Middle ? GravityFlags.CenterHorizontal
                        : TextAlign == Align.Right ? GravityFlags.Right : GravityFlags.Left) | GravityFlags.CenterVertical;
                    return true;
                case nameof(MaxLines):
                    // A non-positive value sends nothing to the view, so any earlier native limit
                    // stays. MinLines below behaves the same way.
                    if (MaxLines > 0)
                        view.SetMaxLines(MaxLines);
                    return true;
                case nameof(MinLines):
                    if (MinLines > 0)
                        view.SetMinLines(MinLines);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// For example, FontSize 16 gives 16 × 0.55 = 8.8, or 9.6 when bold.
        /// </summary>
        float GlyphWidth => FontSize * (FontStyle == FontStyle.Bold ? BoldCharWidth : CharWidth);

        /// <summary>
        /// Width of the text's longest line, unwrapped.
        /// </summary>
        public float GetTextWidth()
        {
            var text = Text;
            if (string.IsNullOrEmpty(text))
                return 0;
            // Longest line length times glyph width. For example, "ab\ncdef" at size 16 gives 4 ×
            // 8.8 = 35.2.
            return text.Split('\n').Max(l => l.Length) * GlyphWidth;
        }

        /// <summary>
        /// Height of one line with no width given; otherwise of the text wrapped at that width,
        /// within MinLines and MaxLines.
        /// </summary>
        public float GetTextHeight(float? width = null)
        {
            // For example, FontSize 16 gives a 20-high line.
            float lineHeight = FontSize * LineHeight;
            if (width == null)
                return lineHeight;

            int lines = CountLines(Text, width.Value);
            if (MaxLines > 0)
                lines = Math.Min(lines, MaxLines);
            // MaxLines caps first and MinLines is applied last, so MinLines wins when it is
            // larger. The result is never below one line, even for empty text.
            lines = Math.Max(lines, Math.Max(MinLines, 1));
            return lines * lineHeight;
        }

        /// <summary>
        /// Greedy word wrap; a word longer than the width is broken.
        /// </summary>
        int CountLines(string text, float width)
        {
            if (string.IsNullOrEmpty(text))
                return 1;
            // Characters per line, floored but at least 1. The 0.01 tolerates float error when the
            // width is an exact multiple of the glyph width. For example, width 100 at 8.8 gives
            // 11.
            int perLine = Math.Max(1, (int)Math.Floor(width / GlyphWidth + 0.01f));
            int lines = 0;
            foreach (var para in text.Split('\n'))
            {
                int used = 0;
                lines++;
                // For example, "hello world again" with 11 per line: hello uses 5, world brings it
                // to 11, and again does not fit, so it starts a second line with 5 used. Empty
                // words from repeated spaces still count one space each.
                foreach (var word in para.Split(' '))
                {
                    int len = word.Length;
                    int need = used == 0 ? len : used + 1 + len;
                    if (need <= perLine)
                    {
                        used = need;
                        continue;
                    }
                    if (used > 0)
                        lines++;
                    // An over-long word fills whole lines. For example, length 10 with 4 per line
                    // adds 2 lines and leaves 2 used; length 8 adds 1 and leaves a full line of 4.
                    lines += (len - 1) / perLine;
                    used = len % perLine == 0 && len > 0 ? perLine : len % perLine;
                }
            }
            return lines;
        }

        /// <summary>
        /// Standard text measurement: an unset (or non-positive) width becomes the text's own
        /// width, an unset height the height of the text wrapped at the width; padding included.
        /// </summary>
        protected void SelfSizeTextControl(ref float w, ref float h)
        {
            var pad = Flex.Padding;
            // !(w > 0) also catches NaN. An explicit Width above 1 is used as given, otherwise the
            // text's own width plus horizontal padding.
            if (!(w > 0))
                w = FlexEngine.IsSet(Flex.Width) && Flex.Width > 1 ? Flex.Width : GetTextWidth() + pad.Horizontal();
            // The height wraps the text at the width minus horizontal padding, floored at 0, then
            // adds vertical padding.
            if (!(h > 0))
                h = FlexEngine.IsSet(Flex.Height) && Flex.Height > 1 ? Flex.Height : GetTextHeight(Math.Max(0, w - pad.Horizontal())) + pad.Vertical();
        }
    }
}

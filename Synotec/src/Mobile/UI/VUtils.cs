/*
 * Static helpers for the virtual UI layer. They provide a per-thread cached UI-thread check that
 * native-facing code calls before touching views, and extensions that configure Android text
 * fields, buttons, filters and fonts from the layer's own enums. They also scale sizes by device
 * class and render a flex layout tree into a standalone HTML page for inspection. HTML output
 * starts at the root overload, which wraps it in a device frame; the container overload recurses
 * through children, and leaves use the element overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Android.Animation;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Synotec.Common.Utils;
using Synotec.Droid.Utils;
using Color = Android.Graphics.Color;
using Object = Java.Lang.Object;

namespace Synotec.Mobile.UI
{
    public static class VUtils
    {
        /// <summary>
        /// ThreadStatic gives each thread its own cache, so one thread's answer is never reused on
        /// another.
        /// </summary>
        [ThreadStatic]
        private static bool? _currentThreadIsUi;

        /// <summary>
        ///     DO NOT SET - debugging/testing only
        /// </summary>
        public static Func<float, float> FxNative = null;

        /// <summary>
        ///     Checks if the current thread is the UI thread
        /// </summary>
        public static bool CurrentThreadIsUi
        {
            get
            {
                // The first query on a thread asks DroidUtils; later queries on that thread return
                // the stored result.
                if (!_currentThreadIsUi.HasValue)
                {
                    var isUi = DroidUtils.IsOnUiThread();
                    _currentThreadIsUi = isUi;
                    return isUi;
                }

                return _currentThreadIsUi.Value;
            }
        }

        /// <summary>
        /// Builds a one-line debug summary, e.g. "&lt;TextView(1234)&gt; {x:8 y:16 w:-1 h:-2
        /// v:Visible prnt:5678}", with prnt -1 when the view has no parent.
        /// </summary>
        public static string DumpNative(this View native)
        {
            if (native == null)
                return @"<No NativeView>";

            var nativeDetails = $"<{native.GetType().Name}({native.GetHashCode()})> {{";

            var parentFlex = native.LayoutParameters as ViewGroup.MarginLayoutParams;
            // Position is shown only when the layout parameters carry margins.
            if (parentFlex != null)
                nativeDetails += $"x:{parentFlex.LeftMargin:0.##} y:{parentFlex.TopMargin:0.##} ";

            nativeDetails += $"w:{native.LayoutParameters.Width:0.##} h:{native.LayoutParameters.Height:0.##} v:{native.Visibility} ";

            nativeDetails += $"prnt:{native.Parent?.GetHashCode() ?? -1}";

            return nativeDetails + "}";
        }

        public static void SetDefaultWidgetButtonLayout(this Button button, bool isSmall, int margins = -1)
        {
            // A negative margins value, the default -1, selects 10.Dps(); 0 is honoured as no
            // margin.
            var px = margins >= 0 ? margins : 10.Dps();
            var hPad = isSmall ? 5.Dps() : 10.Dps();
            var vPad = isSmall ? 2.Dps() : 10.Dps();

            // Layout parameters of any other type are replaced by fresh wrap-width, wrap-height
            // parameters.
            var flex = button.LayoutParameters as LinearLayout.LayoutParams ?? LayoutUtils.LayoutWrapWidthWrapHeight();
            flex.Gravity = GravityFlags.Center;
            flex.SetMargins(px, px, px, px);
            button.SetPadding(hPad, vPad, hPad, vPad);
            button.Gravity = GravityFlags.Center;
            button.LayoutParameters = flex;
            button.SetMinimumWidth(30.Dps());
            button.SetMinimumHeight(30.Dps());
            button.SetMaxLines(1);
            button.SetMinWidth(0);
        }

        /// <summary>
        /// A null typeface makes Android use its default family with the given style, so any custom
        /// font is replaced; every style other than Bold or Italic maps to Normal.
        /// </summary>
        public static void ApplyFontStyle(this TextView tv, FontStyle vstyle)
        {
            switch (vstyle)
            {
                case FontStyle.Bold:
                    tv.SetTypeface(null, TypefaceStyle.Bold);
                    break;
                case FontStyle.Italic:
                    tv.SetTypeface(null, TypefaceStyle.Italic);
                    break;
                default:
                    tv.SetTypeface(null, TypefaceStyle.Normal);
                    break;
            }
        }

        /// <summary>
        /// Integer and Decimal both allow a sign; formats not listed fall back to plain text.
        /// </summary>
        public static InputTypes ToInputType(this InputFormat format) => format switch
        {
            InputFormat.EmailAddress => InputTypes.ClassText | InputTypes.TextVariationEmailAddress,
            InputFormat.LocalPhone or InputFormat.InternationalPhone => InputTypes.ClassPhone,
            InputFormat.WebAddress => InputTypes.ClassText | InputTypes.TextVariationUri,
            InputFormat.PinNumber => InputTypes.ClassNumber | InputTypes.NumberVariationPassword,
            InputFormat.Integer => InputTypes.ClassNumber | InputTypes.NumberFlagSigned,
            InputFormat.Decimal => InputTypes.ClassNumber | InputTypes.NumberFlagDecimal | InputTypes.NumberFlagSigned,
            _ => InputTypes.ClassText
        };

        public static void SetKeyListenerForInputFormat(this EditText editText, InputFormat format)
        {
            switch (format)
            {
                // Email and web formats leave the existing key listener in place.
                case InputFormat.EmailAddress or InputFormat.WebAddress:
                    break;
                case InputFormat.LocalPhone or InputFormat.InternationalPhone or InputFormat.PinNumber or InputFormat.Integer:
                    // Phone and PIN formats also get a signed, non-decimal digits listener; the
                    // using block disposes only the managed wrapper, while the EditText keeps its
                    // own reference to the Java listener.
                    using (var numberKeyListener = new DigitsKeyListener(true, false))
                        editText.KeyListener = numberKeyListener;

                    break;
                case InputFormat.Decimal:
                    using (var decimalKeyListener = new GlobalisedDecimalKeyListener())
                        editText.KeyListener = decimalKeyListener;

                    break;
                default:
                    // Free text capitalises sentences and turns auto-text off.
                    using (var textKeyListener = new TextKeyListener(TextKeyListener.Capitalize.Sentences, false))
                        editText.KeyListener = textKeyListener;

                    break;
            }
        }

        public static void FiltersAddOrUpdate(this TextView textView, IInputFilter filter)
        {
            // Keeps at most one filter per exact runtime type; a replacement goes to the end of
            // the filter list.
            FiltersRemove(textView, filter.GetType());

            var filters = textView.GetFilters().ToList();
            filters.Add(filter);
            textView.SetFilters(filters.ToArray());
        }

        public static void FiltersRemove(this TextView textView, Type filterType)
        {
            var filters = textView.GetFilters();
            // Nothing to do when no filters are set.
            if (filters.Count() == 0) return;

            var filtersList = filters.ToList();

            // Matches the exact type only, so subclasses of filterType are kept.
            var removed = filtersList.RemoveAll(f => f.GetType() == filterType);

            // SetFilters runs only when something was actually removed.
            if (removed > 0) textView.SetFilters(filtersList.ToArray());
        }

        /// <summary>
        /// False maps to Gone rather than Invisible, so the view takes up no layout space.
        /// </summary>
        public static ViewStates Visibility(this bool isVisible) =>
            isVisible ? ViewStates.Visible : ViewStates.Gone;
        

        public static bool EnsureOnUiThread()
        {
            // Throws NotOnUiThreadException off the UI thread; the true result lets callers use it
            // inside expressions.
            if (CurrentThreadIsUi is false)
                throw new NotOnUiThreadException();

            return true;
        }

        /// <summary>
        /// Yields the nearest parent first, then each ancestor up to the root; a root yields
        /// nothing.
        /// </summary>
        public static IEnumerable<IFlexItem> Ancestors(this IFlexItem ele)
        {
            if (ele.Parent != null)
            {
                yield return ele.Parent;

                foreach (var ancestor in Ancestors(ele.Parent))
                    yield return ancestor;
            }
        }

        /// <summary>
        /// Tablets are checked first, so they scale by 1.25 in either orientation; e.g. 20 becomes
        /// 25 on a tablet, 12 on a landscape phone and 20 on a portrait phone.
        /// </summary>
        private static float FxDefault(float val)
        {
            // Tablet
            if (AppConfig.DeviceInfo.IsTablet)
                return val * 1.25f;

            // Phone and landscape
            if (AppConfig.DeviceInfo.IsLandscape)
                return val * 0.6f;

            // Phone and portrait
            return val;
        }

        /// <summary>
        /// When FxNative is set it replaces the device-based scaling entirely.
        /// </summary>
        public static float Fx(this int val)
            => FxNative?.Invoke(val) ?? FxDefault(val);

        public static float Fx(this float val)
            => FxNative?.Invoke(val) ?? FxDefault(val);

        /// <summary>
        /// Same mapping as Visibility above, but to the layer's own enum.
        /// </summary>
        public static Visibility ToVisibility(this bool visible) => visible ? UI.Visibility.Visible : UI.Visibility.Gone;
        
        public static string ToHtml(this IFlexRoot r, bool toFile = false)
        {
            // Renders the tree at indent 16, then replaces every textual occurrence of the root's
            // height and width figures with 100%, so the root fills the frame.
            var s = r.ToHtml(16);
            s = s.Replace(r.Flex.Height.ToString(), "100%")
                .Replace(r.Flex.Width.ToString(), "100%");

            var t = @"
<html>
    <head>
        <link rel=""stylesheet"" href=""http://marvelapp.github.io/devices.css/assets/devices.min.css"" type=""text/css"">
        <link rel=""preconnect"" href=""https://fonts.gstatic.com"">
        <link href=""https://fonts.googleapis.com/css2?family=Roboto:wght@300&display=swap"" rel=""stylesheet"">
        <style>* { font-family: 'Roboto', sans-serif; }</style>
    </head>
    <body>";

            // Phones are drawn inside a phone-shaped device frame and tablets inside a tablet
            // frame.
            if (!AppConfig.DeviceInfo.IsTablet)
            {
                t += @"
        <div class=""marvel-device iphone-x"">
            <div class=""notch"">
                <div class=""camera""></div>
                <div class=""speaker""></div>
            </div>
            <div class=""top-bar""></div>
            <div class=""sleep""></div>
            <div class=""bottom-bar""></div>
            <div class=""volume""></div>
            <div class=""overflow"">
                <div class=""shadow shadow--tr""></div>
                <div class=""shadow shadow--tl""></div>
                <div class=""shadow shadow--br""></div>
                <div class=""shadow shadow--bl""></div>
            </div>
            <div class=""inner-shadow""></div>
            <div class=""screen"">
                " + s + @"
            </div>
        </div>";
            }
            else
            {
                t += @"
        <div class=""marvel-device ipad silver"" style=""margin:0 0 0 100"">
            <div class=""camera""></div>
            <div class=""screen"">
                " + new Regex("44 0").Replace(s, "20 0", 1)
                    + @"
            </div>
            <div class=""home""></div>
        </div>";
            }

            t += @"
    </body>
</html>";

            return t;
        }

        public static string ToHtml(this IFlexContainer l, int indent = 0)
        {
            var space = new string(' ', indent);
            var maxHeight = l.Flex.MaxHeight;
            var maxWidth = l.Flex.MaxWidth;

            var overFlow = string.Empty;
            // Scroll containers cap their scroll axis at a Frame entry and add overflow auto on
            // it; any direction other than Column, including ColumnReverse, takes the horizontal
            // branch.
            if (l is IFlexScrollContainer)
            {
                if (l.Flex.Direction == FlexDirection.Column)
                {
                    maxHeight = l.Flex.Frame[3];
                    overFlow = "overflow-y: auto;";
                }
                else
                {
                    maxWidth = l.Flex.Frame[2];
                    overFlow = "overflow-x: auto;";
                }
            }

            // Sizes above 1 are written as-is, values in (0, 1] as percentages and anything else
            // as auto; e.g. 0.5 gives 50%, 1 gives 100% and 200 gives 200. Unset max sizes become
            // inherit.
            var s = $"\n{space}<div id=\"{l.Name}\"\n" +
                    $"{space}     style=\"display:{(l.Visible ? "flex" : "none")}; border: thin dashed grey; {overFlow}\n" +
                    $"{space}             height:{(l.Flex.Height > 1 ? $"{l.Flex.Height}" : l.Flex.Height > 0 ? $"{l.Flex.Height * 100}%" : "auto")};\n" +
                    $"{space}             width:{(l.Flex.Width > 1 ? $"{l.Flex.Width}" : l.Flex.Width > 0 ? $"{l.Flex.Width * 100}%" : "auto")};\n" +
                    $"{space}             min-height:{(l.Flex.MinHeight > 1 ? $"{l.Flex.MinHeight}" : l.Flex.MinHeight > 0 ? $"{l.Flex.MinHeight * 100}%" : "auto")};\n" +
                    $"{space}             min-width:{(l.Flex.MinWidth > 1 ? $"{l.Flex.MinWidth}" : l.Flex.MinWidth > 0 ? $"{l.Flex.MinWidth * 100}%" : "auto")};\n" +
                    $"{space}             max-height:{(maxHeight > 1 ? $"{maxHeight}" : maxHeight > 0 ? $"{maxHeight * 100}%" : "inherit")};\n" +
                    $"{space}             max-width:{(maxWidth > 1 ? $"{maxWidth}" : maxWidth > 0 ? $"{maxWidth * 100}%" : "inherit")};\n" +
                    $"{space}             margin:{l.Flex.Margin.Html()}; padding:{l.Flex.Padding.Html()};\n" +
                    $"{space}             flex-direction:{l.Flex.Direction.Html()}; flex-wrap:{l.Flex.Wrap.Html()}; justify-content:{l.Flex.Justify.Html()}; align-items:{l.Flex.AlignItems.Html()}; align-content:{l.Flex.AlignContent.Html()};\n" +
                    $"{space}             align-self:{l.Flex.AlignSelf.Html()}; flex-grow:{l.Flex.Grow}; flex-shrink:{l.Flex.Shrink}; order:{l.Flex.Order};\">";

            // Children are nested four spaces deeper; containers recurse through this overload and
            // other children use their own ToHtml.
            if (l.Children.Count > 0)
            {
                indent += 4;
                foreach (var fe in l.Children)
                    if (fe is IFlexContainer container)
                        s += container.ToHtml(indent);
                    else
                        s += fe.ToHtml(indent);
            }

            s += "\n" + space + "</div>";

            return s;
        }

        public static string ToHtml(this VVisualElement l, int indent = 0)
        {
            var space = new string(' ', indent);
            var tag = "div";

            // The first matching type picks the tag; unmatched elements stay a div.
            if (l is VButton)
                tag = "button";
            else if (l is VLabel)
                tag = "label";
            else if (l is VTextBox)
                tag = "input type='input'";
            else if (l is VPasswordBox)
                tag = "input type='password'";
            else if (l is VCheckBox)
                tag = "input type='checkbox'";
            else if (l is VImage)
                tag = "img";

            // Closing uses only the first word of the tag, e.g. "input type='password'" closes as
            // </input>; hidden elements add display:none, while visible ones add no display rule.
            return $"\n{space}<{tag} id=\"{l.Name}\" placeholder=\"{l.HtmlPh()}\"\n" +
                   $"{space}     style=\"height:{(l.Flex.Height > 1 ? $"{l.Flex.Height}" : l.Flex.Height > 0 ? $"{l.Flex.Height * 100}%" : "auto")};\n" +
                   $"{space}             width:{(l.Flex.Width > 1 ? $"{l.Flex.Width}" : l.Flex.Width > 0 ? $"{l.Flex.Width * 100}%" : "auto")};\n" +
                   $"{space}             min-height:{(l.Flex.MinHeight > 1 ? $"{l.Flex.MinHeight}" : l.Flex.MinHeight > 0 ? $"{l.Flex.MinHeight * 100}%" : "auto")};\n" +
                   $"{space}             min-width:{(l.Flex.MinWidth > 1 ? $"{l.Flex.MinWidth}" : l.Flex.MinWidth > 0 ? $"{l.Flex.MinWidth * 100}%" : "auto")};\n" +
                   $"{space}             margin:{l.Flex.Margin.Html()}; padding:{l.Flex.Padding.Html()}; border: thin dashed grey;\n" +
                   $"{space}             {(l.Visible ? "" : "display:none;")} align-self:{l.Flex.AlignSelf.Html()}; flex-grow:{l.Flex.Grow}; flex-shrink:{l.Flex.Shrink}; order:{l.Flex.Order};\">\n" +
                   $"{space}             {l.HtmlVal()}\n" +
                   $"{space}</{tag.Split(' ')[0]}>";
        }

        /// <summary>
        /// Only buttons and labels contribute inner text.
        /// </summary>
        public static string HtmlVal(this VVisualElement l)
        {
            if (l is VButton b)
                return b.Text;

            if (l is VLabel vl)
                return vl.Text;

            return string.Empty;
        }

        public static string HtmlPh(this VVisualElement l)
        {
            if (l is VTextBox tb)
                return tb.Placeholder;

            // A null placeholder renders as empty text in the tag either way, since interpolation
            // writes null as nothing.
            if (l is VPasswordBox pb)
                return pb.Placeholder ?? string.Empty;

            return string.Empty;
        }
        
        /// <summary>
        /// Follows CSS shorthand order: top, right, bottom, left.
        /// </summary>
        public static string Html(this FlexSpacing s) => $"{s.Top} {s.Right} {s.Bottom} {s.Left}";

        public static string Html<T>(this T f) where T : IConvertible
        {
            // The enum check happens at run time, since the IConvertible constraint also admits
            // types such as int.
            if (!typeof(T).IsEnum)
                throw new ArgumentException("T must be an enumerated type");

            var x = f.ToString();

            // Splits before every capital except the first, joins with hyphens and lowercases,
            // e.g. SpaceBetween becomes space-between and RowReverse becomes row-reverse.
            return string.Join("-", Regex.Split(x, @"(?<!^)(?=[A-Z])")).ToLower();
        }
    }
}

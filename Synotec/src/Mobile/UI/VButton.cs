/*
 * A label-derived button that builds a PressedAlphaButton, maps model properties onto it in
 * SetNativeProperty and measures itself in SelfSizeButton. BgColor is turned into a state-list
 * gradient background that uses CornerRadius. An Icon change loads a drawable, places it in the
 * compound-drawable slot that IconPosition names and sets the gap between icon and text. Sizing
 * starts from Size: an icon-only button is a square of IconSize, a top or bottom icon stacks text
 * height and icon, and other buttons use a fixed height for each size. Set applies several
 * properties at once, and each null argument keeps the current value.
 */
using System;
using System.Linq;
using Android.Graphics.Drawables;
using Android.Widget;
using Synotec.Droid.UI;
using Synotec.Droid.Utils;
using Synotec.Common.Utils;
using Android.Graphics;
using Java.Lang;
using ServiceStack.Common;
using FontStyle = Synotec.Mobile.UI.FontStyle;

namespace Synotec.Mobile.UI
{
    public class VButton : VLabel
    {
        public override Android.Views.View ToNative()
        {
            var btn = new PressedAlphaButton(GetContext());

            Attach(btn);

            return btn;
        }

        public override bool SetNativeProperty(string propertyName = "")
        {
            // Passes an empty name in place of BgColor so the base classes don't apply their own
            // background for it; the BgColor case below handles it instead.
            if (base.SetNativeProperty(propertyName == nameof(BgColor) ? string.Empty : propertyName))
                return true;

            Button native = NativeView as Button;

            if (native == null)
                return false;

            switch (propertyName)
            {
                // Size changes nothing natively here; it takes effect through layout and
                // FontSizeFn.
                case nameof(Size):
                    return true;
                case nameof(BgColor):
                    using (StateListDrawable drawable = LayoutUtils.GetGradientBtnBackground(BgColor.ToColor(), CornerRadius))
                    {
                        native.Background = drawable;
                    }
                    return true;
                case nameof(Icon):
                    // With an empty user root, the icon isn't rebuilt and the property counts as
                    // handled.
                    if (AppConfig.FileSystem.UserRoot.IsEmpty())
                        return true;
                    // Only Icon breaks out of the switch to reach the drawable code below; every
                    // other case has already returned.
                    break;
                default:
                    return false;
            }

            Drawable icon = null;

            if (Icon.HasValue())
                icon = DroidImageLoader.GetIconImage(Icon, false, IconTint.HasValue() ? IconTint.ToColor() : (Android.Graphics.Color?)null);

            // SetCompoundDrawables draws using the drawable's own bounds, so they are set to an
            // IconSize square in dp, for example 32 by 32 dp with the default size.
            icon?.SetBounds(0, 0, IconSize.Dps(), IconSize.Dps());

            // The slots are in SetCompoundDrawables order (left, top, right, bottom), and only the
            // slot that matches IconPosition holds the icon.
            Drawable[] drawables = {
                IconPosition == Position.Left
                    ? icon
                    : null,
                IconPosition == Position.Top
                    ? icon
                    : null,
                IconPosition == Position.Right
                    ? icon
                    : null,
                IconPosition == Position.Bottom
                    ? icon
                    : null
            };

            // Skips the native call when the current slots already equal the new ones.
            if (!native.GetCompoundDrawables().SequenceEqual(drawables))
                native.SetCompoundDrawables(drawables[0], drawables[1], drawables[2], drawables[3]);

            // With an icon and no text, both spaces stay 0. With text and an icon, horizontal is
            // the padding and vertical is 0. With no icon, both take the padding. They are only
            // compared below.
            int horizontalSpace = 0;
            int verticalSpace = 0;

            if (icon == null || Text.HasValue())
            {
                horizontalSpace = (int)Flex.Padding.Horizontal().Dps();
                // The vertical padding is cast to int before Dps is applied, while the horizontal
                // value is converted first and cast afterwards.
                verticalSpace = ((icon != null) ? 0 : (int)Flex.Padding.Vertical()).Dps();
            }

            if (native.PaddingTop != verticalSpace || native.PaddingLeft != horizontalSpace)
            {
                // The icon-to-text gap is 2 dp for Size.Small and 5 dp for every other size.
                if (icon != null)
                    native.CompoundDrawablePadding = (Size == Size.Small ? 2 : 5).Dps();
            }

            // The drawable has already been handed to the native view by this point.
            if (icon != null)
                icon.Dispose();

            return true;
        }

        public VButton()
        {
            // Defaults are written to the backing fields, so no setter logic runs during
            // construction.
            _FontColor = "#FFFFFF";
            _FontStyle = FontStyle.Bold;
            // Small maps to FontSize_S and Large to FontSize_L; NavBar and every other size use
            // FontSize_M.
            FontSizeFn = v => Size == Size.Small ? VirtualUI.S.FontSize_S :
                          Size == Size.Large ? VirtualUI.S.FontSize_L :
                          Size == Size.NavBar ? VirtualUI.S.FontSize_M :
                          VirtualUI.S.FontSize_M;

            _IconSize = 32;
            _CornerRadius = VirtualUI.S.CornersAll;

            // VBadgeButton replaces this delegate with its own sizer, which still ends in
            // SelfSizeButton.
            SelfSize = SelfSizeButton;

            TextAlign = Align.Middle;
            MaxLines = 1;
        }

        public VButton(string name)
            : this()
        {
            Name = name;
        }

        protected void SelfSizeButton(ref float w, ref float h)
        {
            // An icon-only button ignores padding and is a square of IconSize, for example 32 by
            // 32 by default.
            if (Icon.HasValue() && !Text.HasValue())
            {   
                h = w = IconSize;

                return;
            }

            if (Flex.Padding.Empty)
            {   
                // Empty padding gets a default by Size: NavBar gets zero, Small (6, 4), Large (12,
                // 6) and any other size (10, 5).
                Flex.Padding = Size == Size.NavBar
                    ? new FlexSpacing(0)
                    : (Size == Size.Small ? new FlexSpacing(6, 4) : Size == Size.Large ? new FlexSpacing(12, 6) : new FlexSpacing(10, 5));
            }

            // Stacked layout. The text is wrapped to the inner width and capped at MaxLines lines,
            // and the height then adds vertical padding, IconSize and 8. For example, one 17-high
            // line with 10 vertical padding and a 32 icon gives 17 + 10 + 32 + 8 = 67.
            if (Icon.HasValue() && IconPosition.In(Position.Top, Position.Bottom))
            {
                // An explicit Flex width or height is kept, and only the missing dimension is
                // measured.
                if (!FlexEngine.IsSet(Flex.Width))
                    w = GetTextWidth() + Flex.Padding.Horizontal();

                if (!FlexEngine.IsSet(Flex.Height))
                {   
                    h = GetTextHeight(w - Flex.Padding.Horizontal());

                    if (MaxLines > 0)
                        h = System.Math.Min(h, GetTextHeight() * MaxLines);

                    h += Flex.Padding.Vertical() + this.IconSize + 8;
                }

                return;
            }

            if (!FlexEngine.IsSet(Flex.Height))
                h = ((Size == default(Size) ? 33 : Size == Size.Large ? 38 : 28) + Flex.Padding.Vertical());

            if (!FlexEngine.IsSet(Flex.Width))
            {   
                w = GetTextWidth() + Flex.Padding.Horizontal();

                // A side icon widens the button by IconSize plus 10.
                if (Icon.HasValue())
                    w += IconSize + 10;
            }
        }

        string _Icon;

        public string Icon
        {
            get
            {
                if (IconFn != null)
                    return IconFn(this);

                return _Icon;
            }
            set { AssignAndSet(ref _Icon, value); }
        }

        public Func<VButton, string> IconFn { get; set; }

        /// <summary>
        /// Unlike the other properties here, it is a plain auto-property and doesn't go through
        /// AssignAndSet.
        /// </summary>
        public Position IconPosition { get; set; }

        string _IconTint;
        public string IconTint
        {
            get
            {
                if (IconTintFn != null)
                    return IconTintFn(this);

                return _IconTint;
            }
            set { AssignAndSet(ref _IconTint, value); }
        }

        public Func<VButton, string> IconTintFn { get; set; }

        int _IconSize;

        [IgnoreState]
        public int IconSize
        {
            get
            {
                if (IconSizeFn != null)
                    return IconSizeFn(this);

                return _IconSize;
            }
            set { AssignAndSet(ref _IconSize, value); }
        }

        public Func<VButton, int> IconSizeFn { get; set; }

        Size _Size;

        public Size Size
        {
            get
            {
                if (SizeFn != null)
                    return SizeFn(this);

                return _Size;
            }
            set { AssignAndSet(ref _Size, value); }
        }

        public Func<VButton, Size> SizeFn { get; set; }

        /// <summary>
        /// A null argument keeps the current value. Some fall back to backing fields (_Text,
        /// _BgColor, _Size), so a Fn result isn't copied into storage. Icon and IconSize fall back
        /// to their getters, so an active IconFn or IconSizeFn result gets stored.
        /// </summary>
        public VButton Set(string text = null,
                           string fontColor = null,
                           FontStyle? fontStyle = null,
                           int? fontSize = null,
                           Size? size = null,
                           string bgColor = null,
                           bool? visible = null,
                           Func<VVisualElement, bool> visibleFn = null,
                           Func<VControl, bool> enabledFn = null,
                           bool? excluded = null,
                           int? index = null,
                           Action tapped = null,
                           Func<VTextControl, string> textFn = null,
                           string icon = null,
                           int? iconSize = null)
        {
            Text = text ?? _Text;
            TextFn = textFn ?? TextFn;
            BgColor = bgColor ?? _BgColor;
            FontColor = fontColor ?? _FontColor;
             FontStyle = fontStyle ?? _FontStyle;
            FontSize = fontSize ?? _FontSize;
            Size = size ?? _Size;
            Visibility = Visibility = visible.HasValue
                           ? visible.Value.ToVisibility()
                           : _Visibility;
            VisibleFn = visibleFn ?? VisibleFn;
            EnabledFn = enabledFn ?? EnabledFn;
            Tapped = tapped ?? Tapped;
            Excluded = excluded ?? Excluded;
            Icon = icon ?? Icon;
            IconSize = iconSize ?? IconSize;
            Index = index ?? Index;

            return this;
        }

        protected override bool PropertyNeedsLayout(string propName)
        {
            // Any of these properties changes the measured size, so each one also requests layout.
            return base.PropertyNeedsLayout(propName) || propName.In(nameof(Size), nameof(IconPosition), nameof(Icon), nameof(IconSize));
        }
    }
}

/*
 * Adds a badge to a button: the native view is a PressedAlphaButton, and each change to BadgeText
 * either sets a badge on it or removes the badge. When badge text is present and the button's
 * parent is a FrameLayout with FendavexBadgeView.CONTAINERID, frame placement briefly points
 * NativeView at that container. The base layout then positions the container, and NativeView is
 * switched back to the button. Each badge property keeps a stored value, and a Fn delegate
 * overrides it when one is set. Default padding is filled in before the regular button sizing
 * runs.
 */
using System;
using Android.OS;
using Synotec.Droid.UI;
using Synotec.Droid.Utils;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Synotec.Common.Utils;
using Java.Lang;

namespace Synotec.Mobile.UI
{
    public class VBadgeButton : VButton
    {
        public override Android.Views.View ToNative()
        {
            var btn = new PressedAlphaButton(GetContext());

            Attach(btn);

            return btn;
        }

        public override void SetNativeFrame()
        {
            var nativeButton = NativeView as PressedAlphaButton;

            if (nativeButton == null)
                return;

            // Without badge text the button itself receives the frame, even if a container still
            // wraps it.
            if (BadgeText.HasValue())
            {
                var badgeContainer = NativeView?.Parent as FrameLayout;

                if (badgeContainer != null && badgeContainer.Id == FendavexBadgeView.CONTAINERID)
                    NativeView = badgeContainer;
            }

            // The base method works on NativeView, so here it positions whichever view was chosen
            // above.
            base.SetNativeFrame();

            // Restores the button so the PressedAlphaButton cast in SetNativeProperty still
            // succeeds; left as the container, badge updates would be skipped.
            NativeView = nativeButton;
        }

        public override bool SetNativeProperty(string propertyName = "")
        {
            if (base.SetNativeProperty(propertyName))
                return true;

            var nativeButton = NativeView as PressedAlphaButton;

            if (nativeButton != null && propertyName == nameof(BadgeText))
            {
                // An empty badge text takes any existing badge away.
                if (BadgeText.HasValue())
                    nativeButton.SetBadge(this);
                else
                    nativeButton.RemoveBadge();
            }

            // Reports the property as handled whether or not it was BadgeText.
            return true;
        }

        protected override bool PropertyNeedsLayout(string propName)
        {
            // Adds BadgeText to the base list of layout-affecting properties, so a badge change
            // also reruns layout and frame placement.
            return base.PropertyNeedsLayout(propName) || propName == nameof(BadgeText);
        }

        public VBadgeButton()
        {
            SelfSize = SelfSizeBadgeButton;
        }

        protected void SelfSizeBadgeButton(ref float w, ref float h)
        {
            // Only an empty padding is replaced, so explicit padding survives; because padding is
            // then non-empty, SelfSizeButton skips its own Size-based padding defaults.
            if (Flex.Padding.Empty)
                Flex.Padding = new FlexSpacing(4, 0, 5, 0);

            SelfSizeButton(ref w, ref h);
        }

        string _BadgeBgColor;

        public string BadgeBgColor
        {
            // While BadgeBgColorFn is set, the setter still stores into the field, but the getter
            // ignores that stored value.
            get { return BadgeBgColorFn != null ? BadgeBgColorFn(this) : _BadgeBgColor; }
            set { AssignAndSet(ref _BadgeBgColor, value); }
        }

        public Func<VBadgeButton, string> BadgeBgColorFn { get; set; }

        string _BadgeText;

        public string BadgeText
        {
            get { return BadgeTextFn != null ? BadgeTextFn(this) : _BadgeText; }
            set { AssignAndSet(ref _BadgeText, value); }
        }

        public Func<VBadgeButton, string> BadgeTextFn { get; set; }

        string _BadgeFontColor;

        public string BadgeFontColor
        {
            get { return BadgeFontColorFn != null ? BadgeFontColorFn(this) : _BadgeFontColor; }
            set { AssignAndSet(ref _BadgeFontColor, value); }
        }

        public Func<VBadgeButton, string> BadgeFontColorFn { get; set; }

        private FontStyle _BadgeFontStyle;

        public FontStyle BadgeFontStyle
        {
            get { return BadgeFontStyleFn != null ? BadgeFontStyleFn(this) : _BadgeFontStyle; }
            set { AssignAndSet(ref _BadgeFontStyle, value); }
        }

        public Func<VBadgeButton, FontStyle> BadgeFontStyleFn { get; set; }
    }
}

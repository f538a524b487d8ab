/*
 * Gives VLayout its Android view: a FrameLayout that holds the native views of its children. Its
 * background is rebuilt whenever the color, corner radius or border properties change. Attach runs
 * the base attach and then a non-forced UpdateUI, so a new or reused view picks up the current
 * children.
 */
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Synotec.Common.Utils;
using Synotec.Droid.Utils;
using System.Runtime.CompilerServices;

namespace Synotec.Mobile.UI
{
    public partial class VLayout
    {
        public override View ToNative()
        {
            var nativeView = new FrameLayout(GetContext());
            Attach(nativeView);
            return nativeView;
        }

        public override void Attach(View element, bool isReuse = false)
        {
            base.Attach(element, isReuse);
            UpdateUI(false);
        }

        protected virtual void AddNative(View childNative)
        {
            // Android rejects adding a view that still has a parent, so a reused child is first
            // removed from its old container.
            if (childNative.Parent != null)
            {
                ((childNative.Parent as ViewGroup))?.RemoveView(childNative);
            }

            ((NativeView as ViewGroup))?.AddView(childNative);
        }

        protected virtual void RemoveNative()
        {
            (NativeView as ViewGroup)?.RemoveAllViews();
        }

        public override bool SetNativeProperty(
            [CallerMemberName] string propertyName = "")
        {
            if (base.SetNativeProperty(propertyName))
            {
                return true;
            }

            switch (propertyName)
            {
                // Only a square, borderless layout gets a plain color fill. Any corner radius or
                // border width falls out of the switch to the GradientDrawable below.
                case nameof(BgColor):
                    if (this.CornerRadius == CornerRadius.None &&
                        BorderWidth == 0)
                    {
                        NativeView.SetBackgroundColor(BgColor.ToColor());
                        return true;
                    }

                    break;

                // Corner and border changes rebuild the background the same way BgColor does.
                case nameof(CornerRadius):
                case nameof(BorderWidth):
                case nameof(BorderColor):
                    return SetNativeProperty(nameof(BgColor));

                default:
                    return false;
            }

            // One drawable carries the fill, the corners and the border color and width together.
            using (GradientDrawable gg = LayoutUtils.GetCustomBackground(
                (int)BgColor.ToColor(),
                CornerRadius,
                BorderColor.ToColor(),
                this.BorderWidth))
            {
                NativeView.SetBackgroundDrawable(gg);
            }

            return true;
        }
    }
}

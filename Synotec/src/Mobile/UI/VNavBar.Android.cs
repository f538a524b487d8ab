/*
 * Paints the nav bar's Android background as a gradient across the BgColors entries.
 */
using Android.Graphics.Drawables;
using Synotec.Common.Utils;
using Synotec.Droid.Utils;
using ServiceStack.Common;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Synotec.Mobile.UI
{
    public partial class VNavBar
    {
        public override bool SetNativeProperty(
            [CallerMemberName] string propertyName = "")
        {
            // While BgColors holds values, a BgColor change is ignored, so a plain color never
            // replaces the gradient.
            if (propertyName == nameof(BgColor) && BgColors.HasValues())
            {
                return true;
            }

            if (base.SetNativeProperty(propertyName))
            {
                return true;
            }

            if (propertyName == nameof(BgColors))
            {
                // An empty list leaves the background as it is but still reports the property as
                // handled.
                if (BgColors.IsEmpty())
                {
                    return true;
                }

                int[] colors = (from c in BgColors select (int)c.ToColor()).ToArray();
                // Each color string becomes an int, and 0 fills the argument slot that VToast uses
                // for a corner radius.
                DrawableGradient gradientDrawable = new DrawableGradient(colors, 0);

                NativeView.Background = gradientDrawable;
                NativeView.SetBackgroundDrawable(gradientDrawable);

                return true;
            }

            return false;
        }
    }
}

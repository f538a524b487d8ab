/*
 * Wraps GradientDrawable as a top-to-bottom linear gradient on a rounded rectangle, with a fluent
 * setter that turns a transparency percentage into an alpha value.
 */
using Android.Graphics.Drawables;

namespace Synotec.Droid.Utils
{
    public class DrawableGradient : GradientDrawable
    {
        public DrawableGradient(int[] colors, int cornerRadius) : base(Orientation.TopBottom, colors)
        {
            SetShape(ShapeType.Rectangle);
            SetGradientType(GradientType.LinearGradient);
            SetCornerRadius(cornerRadius);
        }

        public DrawableGradient SetTransparency(int transparencyPercent)
        {
            // Integer arithmetic truncates, so 40 percent gives 255*40/100 = 102 and an alpha of
            // 153; 0 gives fully opaque 255, and 100 gives 0.
            SetAlpha(255 - (((255 * transparencyPercent) / 100)));
            return this;
        }
    }
}

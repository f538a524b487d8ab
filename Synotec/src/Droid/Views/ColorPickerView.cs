/*
 * Declares the colour-changed event delegate, taking a sender and ColorChangedEventArgs.
 */
using Android.Content;
using Android.Graphics;
using Synotec.Droid.UI;
using Android.Graphics.Drawables.Shapes;
using Android.Media;
using Android.Text.Style;

namespace Synotec.Droid.Views
{
    public delegate void ColorChangedEventHandler(object sender, ColorChangedEventArgs args);
}

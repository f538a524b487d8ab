/*
 * Declares only the handler signature for color changes: a sender plus ColorChangedEventArgs.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.OS;
using Android.Graphics;

namespace Synotec.Droid.UI
{
    public delegate void ColorChangedEventHandler(object sender, ColorChangedEventArgs args);
}

/*
 * Carries the colour chosen in ColorPickerDialog to its ColorChanged handlers.
 */
using System;

namespace Synotec.Droid.UI
{
    public class ColorChangedEventArgs : EventArgs
    {
        public ColorChangedEventArgs(Android.Graphics.Color color)
        {
            Color = color;
        }

        public Android.Graphics.Color Color { get; }
    }
}

/*
 * Holds a corner index and an offset point for a touch.
 */
using SkiaSharp;

namespace Synotec.Mobile.Utils
{
    public struct TouchPoint
    {
        public int CornerIndex { get; set; }
        public SKPoint Offset { get; set; }
    }
}

using SkiaSharp;
using System;

namespace Synotec.Mobile.Utils
{
    /// <summary>
    ///  Rectangle used in Crop validation
    /// </summary>
    public class CroppingRectangle
    {
        /// <summary>
        /// The smallest width and height the rectangle may be dragged to, in image pixels.
        /// </summary>
        private const float MINIMUM = 10;
        public const int CORNER_PX = 50; // How big the corners on our image are
        public const int RADIUS_PX = 100; // How much variance is permitted for touch before the corner is deemed unselected

        public SKRect Rect { get; private set; }
        /// <summary>
        /// Corners are ordered clockwise from the top-left: 0 is top-left, 1 top-right, 2
        /// bottom-right and 3 bottom-left. MoveCorner relies on this order.
        /// </summary>
        public SKPoint[] Corners
        {
            get
            {
                return new[] { new SKPoint(Rect.Left, Rect.Top),
                           new SKPoint(Rect.Right, Rect.Top),
                           new SKPoint(Rect.Right, Rect.Bottom),
                           new SKPoint(Rect.Left, Rect.Bottom)};
            }
        }

        private SKRect _maxRect;
        private float? _aspectRatio = null;
        public CroppingRectangle(SKRect maxRect, float? aspectRatio = null)
        {
            _maxRect = maxRect;
            _aspectRatio = aspectRatio;
            ResetRectangle();
        }
        public void ResetRectangle()
        {
            // Initial rectangle is the picture with a 10% cropping border
            Rect = new SKRect(
                left: 0.9f * _maxRect.Left + .1f * _maxRect.Right,
                top: 0.9f * _maxRect.Top + .1f * _maxRect.Bottom,
                right: .1f * _maxRect.Left + 0.9f * _maxRect.Right,
                bottom: .1f * _maxRect.Top + 0.9f * _maxRect.Bottom);

            if (_aspectRatio.HasValue)
            {
                var rect = Rect;
                var value = _aspectRatio.Value;
                if (rect.Width > value * rect.Height)
                {
                    // Width is too big with new height so height must be bigger and width smaller
                    var width = value * rect.Height;
                    // The new width is centred on _maxRect.Width, which assumes _maxRect starts at
                    // 0.
                    rect.Left = (_maxRect.Width - width) / 2;
                    rect.Right = rect.Left + width;
                }
                else
                {
                    // Width is too big with new height so must be smaller
                    var height = rect.Width / value;
                    rect.Top = (_maxRect.Height - height) / 2;
                    rect.Bottom = rect.Top + height;
                }
                Rect = rect;
            }
        }

        /// <summary>
        /// Ascertains which corner is being touched, if any of them 
        /// </summary>
        /// <param name="point">Touch point to check against</param>
        /// <param name="radius">Radius of corners</param>
        /// <returns>Index of cornder being touched, -1 is not within radius (RADIUS_PX) of any corners</returns>
        public int HitTest(SKPoint point, float radius)
        {
            // The first corner within the radius wins, so when corners overlap on a small
            // rectangle, the lower index is picked.
            for (int i = 0; i < Corners.Length; i++)
            {
                var delta = point - Corners[i];
                if (Math.Sqrt(delta.X * delta.X + delta.Y * delta.Y) < radius)
                    return i;
            }
            return -1;
        }

        /// <summary>
        ///  Given an index and a point, accommodates a touch being used to move the cropping rectangle
        /// </summary>
        /// <param name="index">Corner index</param>
        /// <param name="point">Point to use as new corner</param>
        public void MoveCorner(int index, SKPoint point)
        {
            var rect = Rect; // We're adjusting the rect so can't do it directly on the rectangle
            switch (index)
            {
                case 0:
                    // Each edge is clamped to maxRect and kept at least MINIMUM away from the
                    // opposite edge. For example, dragging Left to 950 when Right is 900 gives
                    // 890.
                    rect.Left = Math.Min(Math.Max(point.X, _maxRect.Left), rect.Right - MINIMUM);
                    rect.Top = Math.Min(Math.Max(point.Y, _maxRect.Top), rect.Bottom - MINIMUM);
                    break;
                case 1:
                    rect.Right = Math.Max(Math.Min(point.X, _maxRect.Right), rect.Left + MINIMUM);
                    rect.Top = Math.Min(Math.Max(point.Y, _maxRect.Top), rect.Bottom - MINIMUM);
                    break;
                case 2:
                    rect.Right = Math.Max(Math.Min(point.X, _maxRect.Right), rect.Left + MINIMUM);
                    rect.Bottom = Math.Max(Math.Min(point.Y, _maxRect.Bottom), rect.Top + MINIMUM);
                    break;
                case 3:
                    rect.Left = Math.Min(Math.Max(point.X, _maxRect.Left), rect.Right - MINIMUM);
                    rect.Bottom = Math.Max(Math.Min(point.Y, _maxRect.Bottom), rect.Top + MINIMUM);
                    break;
            }

            // Aspect correction changes only the edges the dragged corner owns, so the opposite
            // corner stays fixed.
            if (_aspectRatio.HasValue)
            {
                var value = _aspectRatio.Value;
                if (rect.Width > value * rect.Height)
                {
                    // Width is too big with new height so height must be bigger
                    var width = value * rect.Height;
                    // Corners 0 and 3 own Left, while 1 and 2 own Right.
                    switch (index)
                    {
                        case 0:
                        case 3:
                            rect.Left = rect.Right - width;
                            break;
                        case 1:
                        case 2:
                            rect.Right = rect.Left + width;
                            break;
                    }
                }
                else
                {
                    // Width is too big with new height so must be smaller
                    var height = rect.Width / value;
                    // Corners 0 and 1 own Top, while 2 and 3 own Bottom.
                    switch (index)
                    {
                        case 0:
                        case 1:
                            rect.Top = rect.Bottom - height;
                            break;
                        case 2:
                        case 3:
                            rect.Bottom = rect.Top + height;
                            break;
                    }

                }
            }
            Rect = rect;
        }

        /// <summary>
        /// These paints are shared by all instances and are never disposed.
        /// </summary>
        public static SKPaint CornerStroke = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.Black, StrokeWidth = 10 };
        public static SKPaint EdgeStroke = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.Black, StrokeWidth = 2 };
    }
}

/*
 * Holds a decoded image and a crop rectangle kept in image pixel coordinates. SetImage loads the
 * bitmap and resets the rectangle to the whole image. Touches are mapped from view to image pixels
 * through the same fit-and-centre scale, so a dragged corner moves the rectangle directly.
 * SaveCropImage cuts the rounded rectangle out, encodes it, loads the saved file as the new image
 * and raises CropSaveCompleted with success or the error message.
 */
using System;
using System.IO;
using Android.Content;
using Android.Views;
using SkiaSharp;
using Synotec.Common;
using Synotec.Droid.Utils;

namespace Synotec.Droid.UI
{
    /// <summary>
    /// Crop surface: shows an image fitted to the view with a crop rectangle whose corners the
    /// user drags; SaveCropImage writes the part inside the rectangle (decoded and encoded with
    /// SkiaSharp) and reports through CropSaveCompleted.
    /// </summary>
    public class SKDrawView : View
    {
        /// <summary>
        /// Smallest width and height of the crop rectangle, in image pixels, kept while a corner is
        /// dragged.
        /// </summary>
        const float MinCropSize = 20;
        SKBitmap _image;
        SKRect _crop;
        /// <summary>
        /// Dragged corner: 0 top-left, 1 top-right, 2 bottom-right, 3 bottom-left, -1 none.
        /// </summary>
        int _dragCorner = -1;

        public SKDrawView(Context context) : base(context)
        {
        }

        public event EventHandler<MethodResult> CropSaveCompleted;

        public void SetImage(string path)
        {
            _image?.Dispose();
            _image = SKBitmap.Decode(path);
            ResetCropArea();
        }

        /// <summary>
        /// The crop rectangle covers the whole image again.
        /// </summary>
        public void ResetCropArea()
        {
            // Without an image the rectangle is empty, and touches are then ignored.
            _crop = _image == null ? SKRect.Empty : new SKRect(0, 0, _image.Width, _image.Height);
            Invalidate();
        }

        public void SaveCropImage(string toPath)
        {
            try
            {
                if (_image == null)
                    throw new InvalidOperationException("No image to crop");
                // The float rectangle is rounded to whole pixels to give the area to extract.
                var area = SKRectI.Round(_crop);
                using var cropped = new SKBitmap(area.Width, area.Height);
                if (!_image.ExtractSubset(cropped, area))
                    throw new InvalidOperationException("Crop area outside the image");
                // Only a ".png" extension, in any letter case, gives PNG; every other extension is
                // written as JPEG at quality 95.
                var format = Path.GetExtension(toPath).ToLowerInvariant() == ".png" ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg;
                using (var data = cropped.Encode(format, 95))
                using (var file = File.Create(toPath))
                    data.SaveTo(file);
                // The saved crop becomes the shown image, which also resets the rectangle to cover
                // all of it.
                SetImage(toPath);
                CropSaveCompleted?.Invoke(this, new MethodResult());
            }
            catch (Exception e)
            {
                CropSaveCompleted?.Invoke(this, new MethodResult(e.Message) { Failed = true });
            }
        }

        /// <summary>
        /// Image pixels per view pixel, with the image fitted and centred in the view.
        /// </summary>
        float Scale => _image == null || Width == 0 || Height == 0 ? 1 : Math.Max((float)_image.Width / Width, (float)_image.Height / Height);

        SKPoint ToImage(float x, float y)
        {
            var scale = Scale;
            // Example: a 2000x1000 image in a 1000x1000 view gives scale 2, a shown size of
            // 1000x500 and a top offset of 250, so view point (500, 500) maps to image point
            // (1000, 500).
            return new SKPoint((x - (Width - _image.Width / scale) / 2) * scale, (y - (Height - _image.Height / scale) / 2) * scale);
        }

        /// <summary>
        /// Down picks the corner nearest the finger (within 48 dp), moves drag it inside the image.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (_image == null)
                return false;
            var p = ToImage(e.GetX(), e.GetY());
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    var corners = new[] { new SKPoint(_crop.Left, _crop.Top), new SKPoint(_crop.Right, _crop.Top), new SKPoint(_crop.Right, _crop.Bottom), new SKPoint(_crop.Left, _crop.Bottom) };
                    // The 48 dp reach is turned into image pixels, so the hit area keeps the same
                    // size on screen at any scale.
                    var reach = 48.Dps() * Scale;
                    _dragCorner = -1;
                    for (int i = 0; i < corners.Length; i++)
                        if (SKPoint.Distance(corners[i], p) < reach)
                        {
                            _dragCorner = i;
                            // Shrinking the reach to each hit's distance makes the corner kept at
                            // the end the nearest one.
                            reach = SKPoint.Distance(corners[i], p);
                        }
                    return _dragCorner >= 0;
                case MotionEventActions.Move:
                    if (_dragCorner < 0)
                        return false;
                    // The finger may leave the image, but the corner stays on its bounds.
                    var x = Math.Clamp(p.X, 0, _image.Width);
                    var y = Math.Clamp(p.Y, 0, _image.Height);
                    // Corners 0 and 3 move the left edge and 0 and 1 the top edge; each edge stops
                    // MinCropSize short of the opposite one, so the rectangle never turns inside
                    // out.
                    if (_dragCorner == 0 || _dragCorner == 3)
                        _crop.Left = Math.Min(x, _crop.Right - MinCropSize);
                    else
                        _crop.Right = Math.Max(x, _crop.Left + MinCropSize);
                    if (_dragCorner < 2)
                        _crop.Top = Math.Min(y, _crop.Bottom - MinCropSize);
                    else
                        _crop.Bottom = Math.Max(y, _crop.Top + MinCropSize);
                    Invalidate();
                    return true;
                // Up, Cancel and any other action end the drag.
                default:
                    _dragCorner = -1;
                    return true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _image?.Dispose();
                _image = null;
            }
            base.Dispose(disposing);
        }
    }
}

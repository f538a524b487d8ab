using Synotec.Common;
using ServiceStack.Common;
using SkiaSharp;
using System;
using System.IO;

namespace Synotec.Mobile.Utils
{
    public static class SKHelper
    {
        /// <summary>
        ///  Converts co-ordinates from a Canvas (which may be resized) to an image (which is not)
        /// </summary>
        /// <param name="x">Horizonal co-ordinate of a touch</param>
        /// <param name="y">Vertical co-ordinate of a touch</param>
        /// <param name="canvasSize">Size of Canvas used to translate touch</param>
        /// <param name="width">Horizontal size of image we wish to convert to</param>
        /// <param name="height">Vertical size of image we wish to convert to</param>
        /// <returns></returns>
        public static SKPoint ConvertToPixel(float x, float y, SKSize canvasSize, int width, int height)
        {
            // Scales a touch by image size divided by canvas size. For example, x=200 on a 400-wide
            // canvas over a 100-wide image gives 50.
            var converted = new SKPoint(
                             (float)(width * x / canvasSize.Width),
                             (float)(height * y / canvasSize.Height));
            return converted;
        }

        /// <summary>
        /// Applies a cropping rectangle to a bitmap
        /// </summary>
        /// <param name="croppingRect">Cropping rectangle with final size</param>
        /// <param name="bmp">Base Bitmap</param>
        /// <param name="filePath">Path to new image</param>
        public static MethodResult SaveCropImage(CroppingRectangle croppingRect, SKBitmap bmp, string filePath)
        {
            // A null or empty path, or a missing rectangle, returns an error result rather than
            // throwing.
            if (croppingRect == null || filePath.IsEmpty())
                return new MethodResult("Either croppingRect or filePath is null or empty.", true);

            var cropRect = croppingRect.Rect;
            // The size is cut to whole pixels, so 120.7 wide gives 120.
            using (var croppedBitmap = new SKBitmap((int)cropRect.Width, (int)cropRect.Height,false))
            {
                var source = new SKRect(cropRect.Left, cropRect.Top, cropRect.Right, cropRect.Bottom);
                // The target starts at the origin, so the chosen area fills the new bitmap at
                // scale 1.
                var target = new SKRect(0, 0, cropRect.Width, cropRect.Height);
                using (var canvas = new SKCanvas(croppedBitmap))
                    canvas.DrawBitmap(bmp, source, target, null);

                using (var stream = new MemoryStream())
                using (var wstream = new SKManagedWStream(stream))
                {
                    // PNG is lossless, so the quality value of 100 has no effect.
                    croppedBitmap.Encode(wstream, SKEncodedImageFormat.Png, 100);
                    AppConfig.FileSystem.FileWriteBytes(filePath, stream.ToArray(), false);
                }
            }
            return new MethodResult(string.Empty, false);
        }

        /// <summary>
        /// Paints Bitmap as Background
        /// </summary>
        /// <param name="info">Context to draw bitmap in</param>
        /// <param name="canvas">Canvas graphical context</param>
        /// <param name="bmp">Bitmap to draw, in this context: background picture</param>
        public static void PaintBitmapBackground(SKImageInfo info, SKCanvas canvas, SKBitmap bmp)
        {
            if (canvas == null || bmp == null)
                return;

            // The smaller ratio fits the whole image in view. For example, a 1000x500 image on an
            // 800x800 canvas gives scale 0.8, drawn at 800x400 with y=200.
            var scale = Math.Min((float)info.Width / bmp.Width, (float)info.Height / bmp.Height);
            var x = (info.Width - scale * bmp.Width) / 2;
            var y = (info.Height - scale * bmp.Height) / 2;
            var target = new SKRect(x, y, x + scale * bmp.Width, y + scale * bmp.Height);
            canvas.DrawBitmap(bmp, target);
        }

        /// <summary>
        /// Paints the Cropping Rectangle in an Info context
        /// </summary>
        /// <param name="info">Context to draw bitmap and rectangle in</param>
        /// <param name="canvas">Canvas graphical context</param>
        /// <param name="bgBmp">Bitmap to use as background</param>
        /// <param name="croppingRect">Rectangle to draw over image provided</param>
        /// <returns>Inverted Matrix of the resolution of the Canvas versus the resolution of the Bitmap, used to adjust user touch</returns>
        public static SKMatrix PaintCropRectangle(SKImageInfo info, SKCanvas canvas, SKBitmap bgBmp, CroppingRectangle croppingRect)
        {
            // SKMatrix.Empty is returned when there is nothing to draw, so callers get a matrix
            // they should not use to map touches.
            if (canvas == null || bgBmp == null || croppingRect == null)
                return SKMatrix.Empty;

            canvas.Clear(SKColors.White);

            // matrix from bitmap to canvas
            var scale = Math.Min(info.Width / (float)bgBmp.Width, info.Height / (float)bgBmp.Height);
            var x = (info.Width - scale * bgBmp.Width) / 2;
            var y = (info.Height - scale * bgBmp.Height) / 2;
            var target = new SKRect(x, y, x + scale * bgBmp.Width, y + scale * bgBmp.Height);
            canvas.DrawBitmap(bgBmp, target);

            // Maps image pixels to canvas points with the same scale and offset that were used to
            // draw the bitmap.
            var matrix = SKMatrix.CreateScaleTranslation(scale, scale, x, y);

            // Transform cropping rectangle from image to canvas space
            var maskRect = matrix.MapRect(croppingRect.Rect);

            // Draw rectangle
            canvas.DrawRect(maskRect, CroppingRectangle.EdgeStroke);

            // Draw corners
            using (var path = new SKPath())
            {
                // Each corner is an L shape with arms CORNER_PX long, measured in canvas space, so
                // their size does not depend on the image.
                path.MoveTo(maskRect.Left, maskRect.Top + CroppingRectangle.CORNER_PX);
                path.LineTo(maskRect.Left, maskRect.Top);
                path.LineTo(maskRect.Left + CroppingRectangle.CORNER_PX, maskRect.Top);

                path.MoveTo(maskRect.Right - CroppingRectangle.CORNER_PX, maskRect.Top);
                path.LineTo(maskRect.Right, maskRect.Top);
                path.LineTo(maskRect.Right, maskRect.Top + CroppingRectangle.CORNER_PX);

                path.MoveTo(maskRect.Right, maskRect.Bottom - CroppingRectangle.CORNER_PX);
                path.LineTo(maskRect.Right, maskRect.Bottom);
                path.LineTo(maskRect.Right - CroppingRectangle.CORNER_PX, maskRect.Bottom);

                path.MoveTo(maskRect.Left + CroppingRectangle.CORNER_PX, maskRect.Bottom);
                path.LineTo(maskRect.Left, maskRect.Bottom);
                path.LineTo(maskRect.Left, maskRect.Bottom - CroppingRectangle.CORNER_PX);

                canvas.DrawPath(path, CroppingRectangle.CornerStroke);
            }

            // Get inverted matrix to translate from screen to image
            matrix.TryInvert(out var inverted);
            return inverted;
        }

    }
}

/*
 * Draws multi-line watermark text onto a bitmap, placed by the inherited Alignment value: a "Top"
 * or "Bottom" prefix picks the vertical position, a "Left" or "Right" suffix picks the horizontal
 * one, and anything else centres. ApplyWatermark measures the lines, paints a background rectangle
 * in BgColor through SetBackground, then draws each line, with an optional black outline
 * underneath. ApplyToFile decodes an image file as a mutable bitmap, watermarks it and writes it
 * back to the same path as JPEG.
 */
using System;
using System.IO;
using Android.Graphics;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.ServiceModel.Security;
using Synotec.Common.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.UI;
using Synotec.Mobile.Utils;

namespace Synotec.Droid.Utils
{
    public class DroidImageWatermarker : ImageWatermarker
    {
        /// <summary>
        /// Static instance that ClearInstance resets to null.
        /// </summary>
        public static DroidImageWatermarker Instance { get; set; }

        /// <summary>
        /// Width of the widest line in pixels as measured by textPaint, which becomes the
        /// background rectangle's width; an empty array gives 0.
        /// </summary>
        private float GetMaxTextWidth(string[] textLines, Paint textPaint)
        {
            var maxWidth = 0f;
            foreach (var line in textLines)
            {
                var currWidth = textPaint.MeasureText(line);
                if (currWidth >= maxWidth)
                {
                    maxWidth = currWidth;
                };
            }
            return maxWidth;
        }

        /// <summary>
        /// y is the first line's baseline, so the rectangle starts one lineHeight above it and
        /// extends textHeight plus 10 px down. Horizontally it is centred on x, ends at x for
        /// Right, or starts at x for Left, matching the paint's text alignment.
        /// </summary>
        private void SetBackground(ref Canvas canvas, float y, float x, float textWidth, float textHeight, float lineHeight)
        {
            var top = y - lineHeight;
            var left = x - (textWidth / 2f);
            var right = x + (textWidth / 2f);
            var bottom = top + (textHeight) + 10;
            if (Alignment.ToString().EndsWith("Right", StringComparison.OrdinalIgnoreCase))
            {
                left = x - (textWidth);
                right = x;
            }
            if (Alignment.ToString().EndsWith("Left", StringComparison.OrdinalIgnoreCase))
            {
                left = x;
                right = x + (textWidth);
            }

            Paint paint = new Paint{ Color = BgColor.ToColor(), AntiAlias = true };
            canvas.DrawRect(left, top, right, bottom, paint);
        }

        public void ApplyWatermark(Bitmap bitmap)
        {
            var bkColor = BgColor.ToColor();
            var textSzPt = Style.ToTextSize(AppConfig.Styles.FontSize_L + 2, 2);
            var txtColor = Style.Color.ToColor();
            var align = Paint.Align.Center;
            if (Alignment.ToString().EndsWith("Right", StringComparison.OrdinalIgnoreCase))
                align = Paint.Align.Right;
            if (Alignment.ToString().EndsWith("Left", StringComparison.OrdinalIgnoreCase))
                align = Paint.Align.Left;
            // For example, a text size of 20 gives a 25 px line step.
            var lineHeight = textSzPt * 1.25;

            Paint paint = new Paint
            {
                TextAlign = align,
                Color = txtColor,
                Alpha = 255,
                TextSize = textSzPt,
                AntiAlias = true,
            };

            var canvas = new Canvas(bitmap);
            canvas.DrawBitmap(bitmap, 0, 0, null);

            // Environment here is System.Environment, so lines are split on its NewLine, and empty
            // lines are dropped.
            var textLines = TextFn().Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // For a centred watermark on a 1000 px tall bitmap with two lines of 25 px, the first
            // baseline is 500 + 25 = 525. Top gives 25 + 10 = 35, and Bottom gives 1000 - 50 - 10
            // = 940.
            var y = bitmap.Height / 2 + (lineHeight * textLines.Length / 2.0);
            if (Alignment.ToString().StartsWith("Top", StringComparison.OrdinalIgnoreCase))
                y = lineHeight + 10;
            if (Alignment.ToString().StartsWith("Bottom", StringComparison.OrdinalIgnoreCase))
                y = bitmap.Height - (lineHeight * textLines.Length) - 10;
            // The anchor matches Paint.Align: the middle, 10 px in from the right edge, or 10 px
            // in from the left.
            var x = bitmap.Width / 2;
            if (Alignment.ToString().EndsWith("Right", StringComparison.OrdinalIgnoreCase))
                x = bitmap.Width - 10;
            if (Alignment.ToString().EndsWith("Left", StringComparison.OrdinalIgnoreCase))
                x = 10;

            var height = textLines.Length * lineHeight;
            var width = GetMaxTextWidth(textLines, paint);
            SetBackground(ref canvas, (float)y, x, width, (float)height, (float)lineHeight);

            foreach (var item in textLines)
            {
                // The stroke is drawn before the fill so that the fill covers the inner half of
                // the outline.
                if (EnableWatermarkStrokeOutline)
                {
                    Paint stroke = new Paint
                    {
                        TextAlign = align,
                        Color = Android.Graphics.Color.Black,
                        Alpha = 255,
                        TextSize = textSzPt,
                        AntiAlias = true,
                        StrokeWidth = 5,
                    };
                    stroke.SetStyle(Paint.Style.Stroke);
                    canvas.DrawText(item, x, (float)y, stroke);
                }
                canvas.DrawText(item, x, (float)y, paint);
                // Each following line goes one lineHeight lower.
                y += lineHeight;
            }

        }


        /// <summary>
        /// InMutable is required because a Canvas can only draw on a mutable bitmap. The result is
        /// always re-encoded as JPEG at quality 100 over the original path, whatever the source
        /// format was.
        /// </summary>
        public override void ApplyToFile(string filePath)
        {
            if (!filePath.HasValue()) return;
            var fn = filePath;
            var options = new BitmapFactory.Options{ InMutable = true };
            using (var bitmap = BitmapFactory.DecodeFile(fn, options))
            {
                ApplyWatermark(bitmap);
                using (var stream = AppConfig.FileSystem.FileOpen(filePath, FileMode.Open))
                {
                    bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                    stream.Close();
                }
            }
        }
        public override void ClearInstance()
        {
            Instance = null;
        }
    }
}

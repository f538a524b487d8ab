/*
 * Renders text as a 1080x1080 QR code bitmap in the given colours, saves it as a JPEG under the
 * temporary files root and returns that file's path.
 */
using System.IO;
using Android.Graphics;
using Synotec.Common;
using Synotec.Mobile;
using Synotec.Mobile.Abstraction;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using ZXing.QrCode.Internal;
using ZXing.Rendering;
using Path = System.IO.Path;

namespace Synotec.Droid.Utils
{
    public class DroidQrCode : QrCode
    {
        /// <summary>
        /// Static instance for shared access.
        /// </summary>
        public static DroidQrCode Instance { get; set; }

        public override string GenerateQrCode(string qrText, string bgColor, string fgColor)
        {
            // UTF-8 lets non-ASCII text be encoded. Error correction level H is the highest level
            // the QR standard defines.
            var barcodeWriter = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions
                {
                    Width = 1080,
                    Height = 1080,
                    CharacterSet = "UTF-8",
                    ErrorCorrection = ErrorCorrectionLevel.H,
                },
                Renderer = new BitmapRenderer
                {
                    Foreground = fgColor.ToColor(),
                    Background = bgColor.ToColor()
                }
            };
            var bitmap = barcodeWriter.Write(qrText);
            // The file name is the current time as 18 digits down to millionths of a second, so
            // calls made in quick succession normally get distinct names.
            var filePath = Path.Combine(AppConfig.FileSystem.TempFilesRoot, CoreTime.Now.ToString("yyMMddHHmmssffffff") + ".jpeg");
            using (var stream = AppConfig.FileSystem.FileOpen(filePath, FileMode.OpenOrCreate))
            {
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                stream.Close();
            }
            return filePath;
        }
    }
}

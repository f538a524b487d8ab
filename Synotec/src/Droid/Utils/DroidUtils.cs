using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Gms.Common;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using NRosa.Core.Model.Condition;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Droid.Activities;
using Synotec.Droid.UI;
using Synotec.Mobile;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.UI;
using Color = Android.Graphics.Color;
using Orientation = Android.Content.Res.Orientation;

namespace Synotec.Droid.Utils
{
    /// <summary>
    /// Android helpers: dp conversion, colours, view ids, bitmaps, permissions, media capture
    /// results and the current activity.
    /// </summary>
    public static class DroidUtils
    {
        static float _density = 1;
        static Android.Net.Uri _lastCaptureUri;

        /// <summary>
        /// Called once at start-up with the first activity: reads the display density and the
        /// app's drawable resources.
        /// </summary>
        public static void Initialise(Activity activity)
        {
            ApplicationContext = activity.ApplicationContext;
            _density = activity.Resources.DisplayMetrics.Density;
            ResourceDrawableIds = typeof(Resource.Drawable)
                .GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(int))
                .ToDictionary(f => f.Name, f => (int)f.GetValue(null));
        }

        public static Activity CurrentActivity => (AppConfig.Navigation as Abstraction.Navigation)?.CurrentActivity;

        public static Context ApplicationContext { get; private set; }

        /// <summary>
        /// Drawable resource id by resource name.
        /// </summary>
        public static Dictionary<string, int> ResourceDrawableIds { get; private set; } = new Dictionary<string, int>();

        #region Units, colours, ids

        public static int Dps(this int dp) => (int)Math.Round(dp * _density);

        public static float Dps(this float dp) => dp * _density;

        public static int ToDps(this int px) => (int)Math.Round(px / _density);

        /// <summary>
        /// "#RGB", "#RRGGBB" or "#AARRGGBB" (the '#' may be missing); empty means transparent.
        /// </summary>
        public static Color ToColor(this string hex)
        {
            if (string.IsNullOrWhiteSpace(hex))
                return Color.Transparent;
            hex = hex.Trim().TrimStart('#');
            if (hex.Length == 3)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            return Color.ParseColor("#" + hex);
        }

        public static bool IsOnUiThread() => Looper.MyLooper() == Looper.MainLooper;

        /// <summary>
        /// Stable view id for an element name, clear of the aapt resource id range.
        /// </summary>
        public static int GetIdFromString(string name)
        {
            uint hash = 2166136261;
            foreach (var c in name)
                hash = (hash ^ c) * 16777619;
            return (int)(hash & 0x00FFFFFF) | 0x01000000;
        }

        /// <summary>
        /// Every view below the group that has an id.
        /// </summary>
        public static List<View> CollectNamedViews(ViewGroup group)
        {
            var views = new List<View>();
            if (group == null)
                return views;
            for (int i = 0; i < group.ChildCount; i++)
            {
                var child = group.GetChildAt(i);
                if (child.Id != View.NoId)
                    views.Add(child);
                if (child is ViewGroup childGroup)
                    views.AddRange(CollectNamedViews(childGroup));
            }
            return views;
        }

        #endregion

        #region Activities and device

        /// <summary>
        /// Starts the app again from the startup activity on a fresh task; clearCache also
        /// empties the icon cache.
        /// </summary>
        public static void RestartApp(this Activity activity, bool clearCache)
        {
            if (clearCache)
                DroidImageLoader.Purge();
            var intent = new Intent(activity, typeof(StartupActivity));
            intent.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
            activity.StartActivity(intent);
            activity.Finish();
        }

        public static void ShowToast(Activity activity, string message, bool longDuration)
        {
            activity?.RunOnUiThread(() =>
                Toast.MakeText(activity, message, longDuration ? ToastLength.Long : ToastLength.Short).Show());
        }

        /// <summary>
        /// Asks for the permissions not granted yet; result(true) when all are granted.
        /// </summary>
        public static void EnsurePermissionsAsync(Activity activity, List<string> permissions, Action<bool> result)
        {
            var missing = permissions.Where(p => activity.CheckSelfPermission(p) != Permission.Granted).ToList();
            if (missing.Count == 0)
            {
                result(true);
                return;
            }
            if (activity is ShelledActivityBase shell)
                shell.PrepareAndRequestPermissionsAsync(missing, result);
            else
                result(false);
        }

        public static bool IsGooglePlayServicesInstalled(Activity activity)
        {
            return GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(activity) == ConnectionResult.Success;
        }

        /// <summary>
        /// The device's Android id as a Guid.
        /// </summary>
        public static Guid GetDeviceId(this Activity activity)
        {
            var androidId = Settings.Secure.GetString(activity.ContentResolver, Settings.Secure.AndroidId) ?? string.Empty;
            using var md5 = MD5.Create();
            return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(androidId)));
        }

        public static Orientation GetScreenOrientation(this Activity activity)
        {
            return activity.Resources.Configuration.Orientation;
        }

        #endregion

        #region Views

        /// <summary>
        /// The minute field of the picker counts in steps of interval (its value is then an index).
        /// </summary>
        public static void SetMinuteIntervals(this TimePicker picker, int interval)
        {
            if (interval <= 1)
                return;
            var id = Resources.System.GetIdentifier("minute", "id", "android");
            if (picker.FindViewById(id) is not NumberPicker minutes)
                return;
            var values = Enumerable.Range(0, 60 / interval).Select(i => (i * interval).ToString("00")).ToArray();
            minutes.MinValue = 0;
            minutes.MaxValue = values.Length - 1;
            minutes.SetDisplayedValues(values);
        }

        /// <summary>
        /// A button showing the element's text (or icon) in its style and colours.
        /// </summary>
        public static Button ToButton(this UIElementConfig config, Context context)
        {
            var button = new PressedAlphaButton(context)
            {
                Text = config.Label_Text,
                Visibility = config.IsHidden ? ViewStates.Gone : ViewStates.Visible,
            };
            button.ApplyStyling(config.Label_Style, 0, 0);
            if (config.BgColor.HasValue())
                button.Background = LayoutUtils.GetGradientBtnBackground(config.BgColor.ToColor(), VirtualUI.S.CornersAll);
            if (config.Thumb_Icon.HasValue())
            {
                var icon = DroidImageLoader.GetIconImage(config.Thumb_Icon, false, null);
                icon?.SetBounds(0, 0, AppConfig.Styles.IconSize.Dps(), AppConfig.Styles.IconSize.Dps());
                button.SetCompoundDrawables(icon, null, null, null);
            }
            return button;
        }

        public static IEnumerable<Java.Lang.Object> ToEnumerable(this Java.Lang.IIterable iterable)
        {
            var iterator = iterable.Iterator();
            while (iterator.HasNext)
                yield return iterator.Next();
        }

        #endregion

        #region Bitmaps

        public static void SafeRecycle(this Bitmap bitmap)
        {
            if (bitmap != null && !bitmap.IsRecycled)
                bitmap.Recycle();
        }

        /// <summary>
        /// Takes the bitmap out of the view and frees it.
        /// </summary>
        public static void RecycleBitmap(this ImageView view)
        {
            var bitmap = (view?.Drawable as BitmapDrawable)?.Bitmap;
            view?.SetImageDrawable(null);
            bitmap.SafeRecycle();
        }

        /// <summary>
        /// Size whose longer side is max, in proportion; without maintainAspectRatio the max square.
        /// </summary>
        public static SizeF ScaleToMaxSizeWithAspect(SizeF size, int max, bool maintainAspectRatio = true)
        {
            if (!maintainAspectRatio || size.Width <= 0 || size.Height <= 0)
                return new SizeF(max, max);
            var scale = max / Math.Max(size.Width, size.Height);
            return new SizeF(size.Width * scale, size.Height * scale);
        }

        /// <summary>
        /// Decodes the image at most maxSize on its longer side (scaleToContainer: also enlarged
        /// to it), turned upright from its EXIF orientation when rotateIfPortrait. sampleOnly
        /// stops at the power-of-two decode step. Null when the file cannot be decoded.
        /// </summary>
        public static Bitmap LoadAndResizeBitmap(this string path, int maxSize, bool scaleToContainer = false, bool rotateIfPortrait = true, bool sampleOnly = false)
        {
            if (!File.Exists(path))
                return null;

            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeFile(path, options);
            var longer = Math.Max(options.OutWidth, options.OutHeight);
            if (longer <= 0)
                return null;

            int sample = 1;
            while (maxSize > 0 && longer / (sample * 2) >= maxSize)
                sample *= 2;
            var bitmap = BitmapFactory.DecodeFile(path, new BitmapFactory.Options { InSampleSize = sample });
            if (bitmap == null)
                return null;

            if (rotateIfPortrait)
                bitmap = Rotate(bitmap, ExifRotation(path));
            if (sampleOnly || maxSize <= 0)
                return bitmap;

            longer = Math.Max(bitmap.Width, bitmap.Height);
            if (longer <= maxSize && !scaleToContainer)
                return bitmap;
            var size = ScaleToMaxSizeWithAspect(new SizeF(bitmap.Width, bitmap.Height), maxSize);
            var scaled = Bitmap.CreateScaledBitmap(bitmap, Math.Max(1, (int)size.Width), Math.Max(1, (int)size.Height), true);
            if (scaled != bitmap)
                bitmap.SafeRecycle();
            return scaled;
        }

        static int ExifRotation(string path)
        {
            try
            {
                switch (new ExifInterface(path).GetAttribute(ExifInterface.TagOrientation))
                {
                    case "6": return 90;
                    case "3": return 180;
                    case "8": return 270;
                }
            }
            catch (Exception)
            {
                // not a JPEG with EXIF
            }
            return 0;
        }

        static Bitmap Rotate(Bitmap bitmap, int degrees)
        {
            if (degrees == 0)
                return bitmap;
            var matrix = new Matrix();
            matrix.PostRotate(degrees);
            var rotated = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, true);
            if (rotated != bitmap)
                bitmap.SafeRecycle();
            return rotated;
        }

        /// <summary>
        /// Cuts the white or transparent border off, leaving margin pixels; null when nothing else
        /// is drawn.
        /// </summary>
        public static Bitmap CropWhiteSpace(Bitmap bitmap, int margin)
        {
            if (bitmap == null)
                return null;
            int w = bitmap.Width, h = bitmap.Height;
            var pixels = new int[w * h];
            bitmap.GetPixels(pixels, 0, w, 0, 0, w, h);
            int left = w, top = h, right = -1, bottom = -1;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var p = pixels[y * w + x];
                    if ((p >> 24 & 0xFF) == 0 || (p & 0xFFFFFF) == 0xFFFFFF)
                        continue;
                    left = Math.Min(left, x);
                    right = Math.Max(right, x);
                    top = Math.Min(top, y);
                    bottom = Math.Max(bottom, y);
                }
            if (right < 0)
                return null;
            left = Math.Max(0, left - margin);
            top = Math.Max(0, top - margin);
            right = Math.Min(w - 1, right + margin);
            bottom = Math.Min(h - 1, bottom + margin);
            return Bitmap.CreateBitmap(bitmap, left, top, right - left + 1, bottom - top + 1);
        }

        #endregion

        #region Media capture results

        /// <summary>
        /// Id of the newest image in the media store, or -1.
        /// </summary>
        public static long GetLastMediaId(Activity activity)
        {
            using var cursor = activity.ContentResolver.Query(MediaStore.Images.Media.ExternalContentUri,
                new[] { "_id" }, null, null, "_id DESC");
            return cursor != null && cursor.MoveToFirst() ? cursor.GetLong(0) : -1;
        }

        /// <summary>
        /// A new media store entry the camera writes its photo to; kept for the capture result.
        /// </summary>
        public static Android.Net.Uri InsertMediaCapturePath(Context context, string extension)
        {
            var values = new ContentValues();
            values.Put("_display_name", "Synotec_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmssfff") + extension);
            values.Put("mime_type", extension == ".jpg" ? "image/jpeg" : "application/octet-stream");
            _lastCaptureUri = context.ContentResolver.Insert(MediaStore.Images.Media.ExternalContentUri, values);
            return _lastCaptureUri;
        }

        /// <summary>
        /// Turns what an external app returned into files of the app: the photo just taken, the
        /// picked file (a path string to onResult), or several picked images (a tuple of the paths
        /// and the number left out). Images are resized to imgResizeTo and, with captureGeo, get
        /// the last known position in their EXIF data; their position is kept as gallery
        /// hot data by file. Failures go to onError.
        /// </summary>
        public static void ProcessActivityResult(AppView fromView, Intent data, Activity host,
            Action<AppView, object> onResult, Action<string> onError, int imgResizeTo, bool captureGeo)
        {
            try
            {
                switch (fromView)
                {
                    case AppView.ExtImageCapture:
                        var source = data?.Data ?? _lastCaptureUri;
                        _lastCaptureUri = null;
                        onResult(fromView, PrepareImage(CopyToTempFile(host, source, ".jpg"), imgResizeTo, captureGeo));
                        break;
                    case AppView.ExtImageMultiSelect:
                        var uris = new List<Android.Net.Uri>();
                        if (data?.ClipData != null)
                            for (int i = 0; i < data.ClipData.ItemCount; i++)
                                uris.Add(data.ClipData.GetItemAt(i).Uri);
                        else if (data?.Data != null)
                            uris.Add(data.Data);
                        var files = new List<string>();
                        int excluded = 0;
                        foreach (var uri in uris)
                        {
                            var file = CopyToTempFile(host, uri, ".jpg");
                            if (file == null)
                                excluded++;
                            else
                                files.Add(PrepareImage(file, imgResizeTo, captureGeo));
                        }
                        onResult(fromView, new Tuple<List<string>, int>(files, excluded));
                        break;
                    case AppView.ExtImageSelect:
                        onResult(fromView, PrepareImage(CopyToTempFile(host, data?.Data, ".jpg"), imgResizeTo, captureGeo));
                        break;
                    default:
                        onResult(fromView, CopyToTempFile(host, data?.Data, ExtensionFor(fromView)));
                        break;
                }
            }
            catch (Exception e)
            {
                AppConfig.Logger.Error(nameof(ProcessActivityResult), e);
                onError(e.Message);
            }
        }

        static string ExtensionFor(AppView view)
        {
            switch (view)
            {
                case AppView.ExtVideoCapture:
                case AppView.ExtVideoSelect:
                    return ".mp4";
                case AppView.ExtAudioCapture:
                case AppView.ExtAudioSelect:
                    return ".m4a";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Copies the content behind the uri into a new temporary file; the uri's own extension
        /// wins over the default one. Null when there is nothing to copy.
        /// </summary>
        static string CopyToTempFile(Context context, Android.Net.Uri uri, string defaultExtension)
        {
            if (uri == null)
                return null;
            var ext = System.IO.Path.GetExtension(uri.LastPathSegment ?? string.Empty);
            var dir = AppConfig.FileSystem.TempFilesRoot;
            AppConfig.FileSystem.DirectoryCreate(dir);
            var path = System.IO.Path.Combine(dir, Guid.NewGuid().ToString("N") + (ext.HasValue() ? ext : defaultExtension));
            using (var input = uri.Scheme == "file" ? File.OpenRead(uri.Path) : context.ContentResolver.OpenInputStream(uri))
            {
                if (input == null)
                    return null;
                using var output = File.Create(path);
                input.CopyTo(output);
            }
            return path;
        }

        static string PrepareImage(string path, int resizeTo, bool captureGeo)
        {
            if (path == null)
                return null;
            if (resizeTo > 0)
                VirtualUI.D.ResizeImageFile(path, resizeTo);
            var position = AppConfig.Geo?.LastPosition;
            if (captureGeo && position != null)
            {
                var exif = new ExifInterface(path);
                exif.SetAttribute(ExifInterface.TagGpsLatitude, ToExifDegrees(position.Latitude));
                exif.SetAttribute(ExifInterface.TagGpsLatitudeRef, position.Latitude < 0 ? "S" : "N");
                exif.SetAttribute(ExifInterface.TagGpsLongitude, ToExifDegrees(position.Longitude));
                exif.SetAttribute(ExifInterface.TagGpsLongitudeRef, position.Longitude < 0 ? "W" : "E");
                exif.SaveAttributes();
            }
            if (!(EvaluationContext.GetHotData(HotDataType.GalleryMeta) is Dictionary<string, Synotec.Common.GalleryImageData> meta))
                EvaluationContext.SetHotData(HotDataType.GalleryMeta, meta = new Dictionary<string, Synotec.Common.GalleryImageData>());
            var gps = AppConfig.Geo?.GetGpsDataFromImage(path);
            meta[path] = new Synotec.Common.GalleryImageData { GeoData = gps == null || double.IsNaN(gps.Latitude) ? null : gps.ToDataString() };
            return path;
        }

        /// <summary>
        /// Degrees as EXIF rationals, e.g. 51.5 gives "51/1,30/1,0/1000".
        /// </summary>
        static string ToExifDegrees(double value)
        {
            value = Math.Abs(value);
            var deg = (int)value;
            value = (value - deg) * 60;
            var min = (int)value;
            var sec = (int)Math.Round((value - min) * 60 * 1000);
            return $"{deg}/1,{min}/1,{sec}/1000";
        }

        #endregion
    }
}

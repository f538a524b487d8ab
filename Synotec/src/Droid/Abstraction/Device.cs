/*
 * Android implementation of the shared device abstraction. The constructor gathers the device id,
 * the tablet flag, the usable screen size in dps, the app version, a KeyStoreManager and a
 * "Manufacturer: Model" label. The other members do three kinds of work: they answer queries such
 * as connectivity, storage and orientation; they perform platform actions such as local
 * notifications, image resizing, gallery copies and sounds; and they pass NFC reads and writes to
 * one shared NFCManager. Several members depend on AppConfig.Navigation.CurrentView being an
 * Activity, and they return early or fall back to a default when it is not.
 */
using System;
using System.IO;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Droid.Utils;
using Synotec.Mobile.UI;
using Firebase.Iid;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.App;
using Android.Net;
using Android.Net.Wifi;
using Android.Provider;
using AndroidX.Core.App;
using Android.Runtime;
using Android.Telephony;
using Android.Content.Res;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile;
using Android.Util;
using Android.Views;

namespace Synotec.Droid.Abstraction
{
    public class Device : DeviceBase
    {
        /// <summary>
        /// Static, so every Device instance shares the id assigned by the most recent constructor
        /// call; GetDeviceId uses it when the base class has no id.
        /// </summary>
        private static Guid _deviceId;

        /// <summary>
        /// If the KeyStoreManager cannot be opened, the error is written to the console and the
        /// property stays null; SavedPassword then fails inside its own try blocks, and the getter
        /// returns null.
        /// </summary>
        public Device(Activity ctx)
        {
            _deviceId = ctx.GetDeviceId();
            this.IsTablet = CalcIsTablet(ctx);
            this.SetDisplayInfo(ctx);

            this.AppBuildVersion = ctx.PackageManager.GetPackageInfo(ctx.PackageName, 0).VersionName;

            try
            {
                this.KeyStoreManager = new KeyStoreManager(ctx);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to open KeyStoreManager: {ex.Message}");
            }

            // Only the first character of the manufacturer is upper-cased and the rest is kept, so
            // "samsung" becomes "Samsung". A null or empty manufacturer or model becomes
            // "Unknown". The model text is used as it is.
            var capitalizedManufacturer = string.IsNullOrEmpty(Build.Manufacturer) ? "Unknown" : Build.Manufacturer[0].ToUpperSafe() + Build.Manufacturer.Substring(1);
            var capitalizedModel = string.IsNullOrEmpty(Build.Model) ? "Unknown" : Build.Model;
            this.Hardware = $"{capitalizedManufacturer}: {capitalizedModel}";
        }

        /// <summary>
        /// GetRealMetrics includes the system bars, so the stable insets are converted to dps and
        /// subtracted from each side. When no insets are available, for example before the decor
        /// view is attached, the full real size is kept. ScreenInsets is always reset to zero here.
        /// </summary>
        public void SetDisplayInfo(Activity ctx)
        {
            var metrics = new DisplayMetrics();
            ctx.WindowManager.DefaultDisplay.GetRealMetrics(metrics);

            this.ScreenWidth = metrics.WidthPixels.ToDps();
            this.ScreenHeight = metrics.HeightPixels.ToDps();

            var windowInsets = ctx.Window?.DecorView?.RootWindowInsets;
            if (windowInsets != null && windowInsets.HasInsets)
            {
                this.ScreenHeight -= (windowInsets.StableInsetTop + windowInsets.StableInsetBottom).ToDps();
                this.ScreenWidth -= (windowInsets.StableInsetLeft + windowInsets.StableInsetRight).ToDps();
            }
            this.ScreenInsets = new FlexSpacing(0, 0, 0, 0);
        }

        public override string Hardware { get; protected set; }

        /// <summary>
        /// True only when the state is exactly "mounted"; a read-only mount counts as no SD card.
        /// </summary>
        public override bool HasSDCard => Android.OS.Environment.ExternalStorageState.Equals(Android.OS.Environment.MediaMounted);

        public override DeviceOS OS => DeviceOS.Android;

        /// <summary>
        /// Reports the numeric API level, for example "33", rather than the release name.
        /// </summary>
        public override string OSVersion => ((int)Build.VERSION.SdkInt).ToString();

        /// <summary>
        /// If no Firebase token is cached yet, this runs the refresh handler directly, and it
        /// stores whatever token is then available. Otherwise the cached token is stored on the
        /// current user, if there is one. Both paths return true.
        /// </summary>
        protected override bool OnEnsurePns()
        {
            if (string.IsNullOrEmpty("YOUR_FIREBASE_SENDER_ID"))
            {
                return false;
            }

            var token = FirebaseInstanceId.Instance.Token;
            if (string.IsNullOrEmpty(token))
            {
                new FirebaseIIDService().OnTokenRefresh();
            }
            else
            {
                AppConfig.User?.SetPnsId(token);
            }

            return true;
        }

        /// <summary>
        /// Reports only whether an active network exists, not whether it reaches the internet. A
        /// null context or a missing service gives false.
        /// </summary>
        public override bool HasInternetConn(IContext context)
        {
            var nativeContext = context?.Context as Context;
            var cm = (ConnectivityManager)nativeContext?.GetSystemService(Context.ConnectivityService);
            return cm?.ActiveNetworkInfo != null;
        }

        /// <summary>
        /// Nothing is shown unless the current view is an Activity. Every notification uses id 333,
        /// so a new one replaces the one currently shown. On API 26 and above, the "EDATA" channel
        /// is created on first use and is then looked up by id.
        /// </summary>
        public override void ShowNotification(string title, string body, bool playSound = false, string url = null, int expirySecs = 5)
        {
            var currentView = AppConfig.Navigation.CurrentView as Activity;
            if (currentView == null)
            {
                return;
            }

            var notificationManager = currentView.GetSystemService(Context.NotificationService) as NotificationManager;
            NotificationChannel channel;
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                channel = notificationManager.GetNotificationChannel("EDATA");
                if (channel == null)
                {
                    channel = new NotificationChannel("EDATA", "e-Data", NotificationImportance.Low);
                    notificationManager.CreateNotificationChannel(channel);
                }

                channel.Importance = url.HasValue() ? NotificationImportance.Default : NotificationImportance.Low;
            }

            var builder = new NotificationCompat.Builder(currentView)
                .SetContentTitle(title)
                .SetSmallIcon(Resource.Drawable.ic_notification)
                .SetLargeIcon(BitmapFactory.DecodeResource(currentView.Resources, Resource.Drawable.notification_icon))
                .SetContentText(body)
                .SetTicker(body);

            // Build the notification:
            var intent = new Intent();
            // With a url, tapping the notification opens the RawUrl returned by
            // GetUrlAndCredentials through ACTION_VIEW in a new task. Without a url, the intent
            // stays empty.
            if (url.HasValue())
            {
                intent = new Intent(Intent.ActionView);
                intent.AddFlags(ActivityFlags.NewTask);
                var cleanedUrlComponents = url.GetUrlAndCredentials();
                intent.SetData(Android.Net.Uri.Parse(cleanedUrlComponents.RawUrl));
            }
            // On recent Android versions a PendingIntent must declare its mutability, so Immutable
            // is passed.
            builder.SetContentIntent(PendingIntent.GetActivity(currentView.ApplicationContext, 0, intent, PendingIntentFlags.Immutable));

            if (playSound)
            {
                builder.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));
            }

            if ((int)Build.VERSION.SdkInt >= 26)
            {
                builder.SetChannelId("EDATA");
            }

            notificationManager.Notify(333, builder.Build());

            // With zero or a negative expiry, the notification stays until the user dismisses it.
            if (expirySecs <= 0)
            {
                return;
            }

            // The interval is in milliseconds, so the default of 5 gives 5000. The timer fires on
            // a pool thread and stops itself in the handler so it runs only once. It cancels
            // whatever notification holds id 333 at that moment.
            var t = new System.Timers.Timer(expirySecs * 1000);
            t.Elapsed += (sender, e) =>
            {
                t.Stop();
                notificationManager.Cancel(333);
            };
            t.Start();
        }

        /// <summary>
        /// A base id is preferred when HasValue reports one; otherwise the id read in the
        /// constructor is returned.
        /// </summary>
        public override Guid GetDeviceId()
        {
            var baseId = base.GetDeviceId();
            if (baseId.HasValue())
            {
                return baseId;
            }

            return _deviceId;
        }

        /// <summary>
        /// Computes the screen diagonal in inches and treats 7 or more as a tablet. For example,
        /// 1200x1920 px at 240 dpi on both axes gives 5 and 8 inches, and sqrt(25 + 64) ≈ 9.43, so
        /// it is a tablet.
        /// </summary>
        private static bool CalcIsTablet(Context context)
        {
            var pxWidth = context.Resources.DisplayMetrics.WidthPixels;
            var pxHeight = context.Resources.DisplayMetrics.HeightPixels;
            var dpiX = context.Resources.DisplayMetrics.Xdpi;
            var dpiY = context.Resources.DisplayMetrics.Ydpi;

            var areaInches = Math.Sqrt(Math.Pow(pxWidth / dpiX, 2) + Math.Pow(pxHeight / dpiY, 2));

            return areaInches >= 7d;
        }

        /// <summary>
        /// Evaluated on each read from the current Activity. It is false when navigation or the
        /// Activity is missing, and the setter discards its value.
        /// </summary>
        public override bool IsLandscape
        {
            get
            {
                if (AppConfig.Navigation == null)
                {
                    return false;
                }

                var activity = AppConfig.Navigation.CurrentView as Activity;
                if (activity == null)
                {
                    return false;
                }

                return activity.GetScreenOrientation() == Orientation.Landscape;
            }
            protected set
            {
            }
        }

        /// <summary>
        /// Overwrites the source file in place at quality 100. Only an exact ".png" extension keeps
        /// PNG; anything else, ".PNG" included, is written as JPEG. If the bitmap cannot be loaded,
        /// the file is left untouched.
        /// </summary>
        public override void ResizeImageFile(string filePath, int maxSize)
        {
            using (var resizedBitmap = filePath.LoadAndResizeBitmap(maxSize, false))
            {
                if (resizedBitmap == null)
                {
                    return;
                }

                AppConfig.Logger.Debug("ResizeImageFile", $"Image resized to {resizedBitmap.Width}x{resizedBitmap.Height}");

                var compressMethod = System.IO.Path.GetExtension(filePath) == ".png"
                    ? Bitmap.CompressFormat.Png
                    : Bitmap.CompressFormat.Jpeg;
                using (var fos = AppConfig.FileSystem.FileOpen(filePath, FileMode.Create))
                {
                    resizedBitmap.Compress(compressMethod, 100, fos);
                    fos.Close();
                }

                resizedBitmap.SafeRecycle();
            }
        }

        /// <summary>
        /// Copies the file into a folder named by "e-Data".ToValidFileName() under the public
        /// Pictures directory and creates the folder if it is missing. It then broadcasts a media
        /// scan so gallery apps pick the file up. Any failure, including a context that is not an
        /// Activity, is logged and swallowed.
        /// </summary>
        public override void CopyToGallery(IContext context, string filePath)
        {
            try
            {
                var photoDirName = "e-Data".ToValidFileName();
                var directory = new Java.IO.File(
                    Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures),
                    photoDirName);
                if (!directory.Exists())
                {
                    directory.Mkdirs();
                }

                var destination = (AppConfig.FileSystem as FileSystem).CopyToPublicDir(filePath, directory.Path);

                var mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                var contentUri = Android.Net.Uri.FromFile(destination);
                mediaScanIntent.SetData(contentUri);
                (context.Context as Activity).SendBroadcast(mediaScanIntent);
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error("CopyToGallery", ex);
            }
        }

        public override string AppBuildVersion { get; protected set; }

        public override void RemoveFromIconCache(string iconName)
        {

            DroidImageLoader.RemoveFromIconCache(iconName);
        }


        public override void PurgeIconCache()
        {
            DroidImageLoader.Purge();
        }

        /// <summary>
        /// Created on the first read or write and reused afterwards. ReadNFC sets only the MIME
        /// type, so WriteValue and LockOnWrite from an earlier write remain set on the instance.
        /// </summary>
        public NFCManager NFCManager { get; set; }

        public override void ReadNFC(IContext context, string mimeType, Action onTimeout, int timeoutSeconds)
        {
            if (this.NFCManager == null)
            {
                this.NFCManager = new NFCManager();
            }
            this.NFCManager.CustomMimeType = mimeType;
            // Tag discovery is queued onto the UI thread of the given context's Activity.
            context.QueueOnUiThread(() => this.NFCManager.DiscoverTag(context.Context as Activity, onTimeout, timeoutSeconds));
        }

        public override void WriteNFC(
            IContext context,
            string mimeType,
            string value,
            bool lockOnWrite,
            Action onTimeout,
            int timeoutSeconds)
        {
            if (this.NFCManager == null)
            {
                this.NFCManager = new NFCManager();
            }
            this.NFCManager.CustomMimeType = mimeType;
            this.NFCManager.WriteValue = value;
            this.NFCManager.LockOnWrite = lockOnWrite;
            context.QueueOnUiThread(() => this.NFCManager.DiscoverTag(context.Context as Activity, onTimeout, timeoutSeconds));
        }

        /// <summary>
        /// Only DeviceSound.Error maps to a resource. Any other value leaves id at -1, and the
        /// method returns without playing.
        /// </summary>
        public override void PlaySound(DeviceSound sound)
        {
            var id = -1;
            if (sound == DeviceSound.Error)
            {
                id = Resource.Raw.censorbeep;
            }

            try
            {
                var context = AppConfig.Navigation?.CurrentPresenter?.Context?.Context as Context;
                if (id <= 0 || context == null)
                {
                    return;
                }

                using (var player = MediaPlayer.Create(context, id))
                {
                    player.Start();
                }
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error("Device.PlaySound", ex);
            }
        }

        /// <summary>
        /// Returns true only when a manager exists and its CancelTimeout succeeds. In that case the
        /// capture is reported as null to the base class.
        /// </summary>
        public override bool TryCancelNFC()
        {
            if (this.NFCManager != null && this.NFCManager.CancelTimeout())
            {
                SetNFCCaptured(null);
                return true;
            }

            return false;
        }

        public KeyStoreManager KeyStoreManager { get; set; }

        /// <summary>
        /// The password is held under the alias "saved". A failure, including a null
        /// KeyStoreManager, is written to the console, and the getter then returns null. The setter
        /// needs CurrentView to be a Context so the key store file can be written.
        /// </summary>
        public override string SavedPassword
        {
            get
            {
                try
                {
                    return this.KeyStoreManager.GetSecretForName("saved");
                }
                catch (Exception ex)
                {

                    Console.WriteLine($"Failed to get SavedPassword: {ex.Message}");
                }

                return null;
            }
            set
            {
                try
                {
                    var context = AppConfig.Navigation.CurrentView as Context;
                    this.KeyStoreManager.SetSecretForName("saved", value, context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Failed to save SavedPassword: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Each call creates a new watermarker and replaces the shared Instance with it.
        /// </summary>
        public override ImageWatermarker GetWatermarker()
        {
            DroidImageWatermarker.Instance = new DroidImageWatermarker();
            return DroidImageWatermarker.Instance;
        }

        /// <summary>
        /// Has no effect on Android.
        /// </summary>
        public override void RestartNotificationPolling()
        {
        }

        /// <summary>
        /// Each call creates a new QR generator and replaces the shared Instance with it.
        /// </summary>
        public override QrCode GetQrGenerator()
        {
            DroidQrCode.Instance = new DroidQrCode();
            return DroidQrCode.Instance;
        }
    }
}

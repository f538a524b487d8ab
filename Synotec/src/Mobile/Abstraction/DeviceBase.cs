/*
 * Defines the platform contract that each device implementation fills in (screen, OS, NFC,
 * notifications, images, QR codes), plus shared logic that sits on top of it. NFC callbacks are
 * kept in private slots set and cleared by callers; the Raise methods fire the slots held by
 * AppConfig.DeviceInfo rather than by this instance. EnsurePns limits the platform
 * push-registration check to once every five minutes per user. PollingNotificationManager fetches
 * notifications on a timer, records unseen ones in the user's NoticeLog, shows them through the
 * device, and doubles its interval while nothing new arrives.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Synotec.Mobile.Abstraction
{
    public abstract class DeviceBase
    {
        /// <summary>
        /// The bool argument is true when the callback is being displaced (called with a null
        /// dictionary) and false when it carries captured data.
        /// </summary>
        private Action<Dictionary<string,string>, bool> NFCCaptured;
        private Action NFCTimedOut;
        private Action NFCCancelled;

        public abstract bool IsLandscape { get; protected set; }
        public abstract bool HasSDCard { get; }
        public abstract DeviceOS OS { get; }
        public abstract string OSVersion { get; }
        public abstract string Hardware { get; protected set; }

        public abstract bool HasInternetConn(IContext context);
        public abstract void ReadNFC(IContext context, string mimeType, Action onTimeout, int timeoutSeconds);
        public abstract void WriteNFC(IContext context, string mimeType, string value, bool lockOnWrite, Action onTimeout, int timeoutSeconds);
        public abstract bool TryCancelNFC();
        public abstract void RestartNotificationPolling();
        public abstract void ShowNotification(string title, string body, bool playSound = false, string url = null, int expirySecs = 5);
        public abstract void ResizeImageFile(string filePath, int maxSize);
        public abstract void CopyToGallery(IContext context, string filePath);
        protected abstract bool OnEnsurePns();
        public abstract string AppBuildVersion { get; protected set; }
        public abstract string SavedPassword { get; set; }
        public abstract void RemoveFromIconCache(string iconName);
        public abstract void PurgeIconCache();
        public abstract void PlaySound(DeviceSound sound);
        public abstract ImageWatermarker GetWatermarker();
        public bool IsTablet { get; protected set; }
        public bool IsTouchEnabled { get; protected set; } = true;
        public bool MouseOnly { get; set; }
        public bool LastConnectionOk { get; set; } = true;
        public string LastConnectionIcon => LastConnectionOk ? SystemIcon.SyncTick.ToString() : SystemIcon.SyncCross.ToString();
        public bool HasCamera { get; set; } = true;
        public bool IsWide => IsLandscape || IsTablet || OS == DeviceOS.Windows;
        public int ScreenHeight { get; protected set; }
        public int ScreenWidth { get; protected set; }
        public int VerticalScrollBarWidth { get; protected set; }
        public int HorizontalScrollBarHeight { get; protected set; }
        public Synotec.Mobile.UI.FlexSpacing ScreenInsets { get; protected set; }
        public Action NFCNotEnabled { get; set; }

        /// <summary>
        /// The previous listener, if any, is called with null data and true before being replaced,
        /// so it learns its read will get no result.
        /// </summary>
        public void SetNFCCaptured(Action<Dictionary<string, string>, bool> nfcCaptured)
        {
            NFCCaptured?.Invoke(null, true);
            NFCCaptured = nfcCaptured; 
        }

        public void SetNFCTimedOut(Action nfcTimedOut) => NFCTimedOut = nfcTimedOut;
        public void SetNFCCancelled(Action nfcCancelled) => NFCCancelled = nfcCancelled;
        public void ClearNFCCaptured() => NFCCaptured = null;
        public void ClearNFCTimedOut() => NFCTimedOut = null;
        public void ClearNFCCancelled() => NFCCancelled = null;
        /// <summary>
        /// These fire the callbacks stored on AppConfig.DeviceInfo, not necessarily this
        /// instance's; nothing happens when no callback is set.
        /// </summary>
        public void RaiseNFCCaptured(Dictionary<string, string> value) => AppConfig.DeviceInfo.NFCCaptured?.Invoke(value, false);
        public void RaiseNFCTimedOut() => AppConfig.DeviceInfo.NFCTimedOut?.Invoke();
        public void RaiseNFCCancelled() => AppConfig.DeviceInfo.NFCCancelled?.Invoke();

        /// <summary>
        /// Best effort: the message is appended only while the current presenter is busy, and any
        /// exception is swallowed so callers never fail because of it.
        /// </summary>
        public void TryUpdateBusyMessage(string message)
        {
            try
            {
                var presenter = AppConfig.Navigation.CurrentPresenter;
                if (presenter != null && presenter.IsBusy)
                    presenter.AppendBusy(message);
            }
            catch 
            {
            }
        }

        public abstract QrCode GetQrGenerator();
        /// <summary>
        /// Falls back to Guid.Empty when there is no support login or its DeviceId fails the
        /// HasValue check.
        /// </summary>
        public virtual Guid GetDeviceId() => AppConfig.SupportLogin?.DeviceId.HasValue() == true
        ? AppConfig.SupportLogin.DeviceId
        : Guid.Empty;

        /// <summary>
        /// Returns false without calling the platform when there is no user or the last check was
        /// under five minutes ago. The time is stamped before OnEnsurePns runs, so a failed attempt
        /// is not retried early. Example: last check 10:02, now 10:05 gives a cutoff of 10:00, so
        /// false; at 10:08 the cutoff is 10:03 and the check runs.
        /// </summary>
        public bool EnsurePns()
        {
            if (AppConfig.User == null)
                return false;

            if (AppConfig.User.LastPnsCheck > CoreTime.Now.AddMinutes(-5))
                return false;

            AppConfig.User.LastPnsCheck = CoreTime.Now;
            return OnEnsurePns();
        }
    }

    public abstract class ImageWatermarker
    {
        public const int EDGEOFFSET = 10;
        public const int PADDING = 10;
        /// <summary>
        /// A function rather than a string, so the watermark text is computed when it is applied.
        /// </summary>
        public Func<string> TextFn { get; set; }
        public string BgColor { get; set; }
        public ScreenDesignFontStyle Style { get; set; }
        public ScreenDesignAlignment Alignment { get; set; }
        public bool EnableWatermarkStrokeOutline { get; set; }
        public abstract void ApplyToFile(string filePath);
        public abstract void ClearInstance();
    }


    public abstract class QrCode
    {
        public const int HEIGHT = 1080;
        public const int WIDTH = 1080;

        public abstract string GenerateQrCode(string qrText, string bgColor, string fgColor);
    }

    public class PollingNotificationManager
    {
        /// <summary>
        /// Doubling stops once the interval exceeds this value, but because the test runs before
        /// doubling, the interval can end up above it. With the 15000 ms default: 15000, 30000,
        /// ..., 480000, then 960000, after which it stays fixed.
        /// </summary>
        private const int MAX_POLLING_INTERVAL_MS = 640000;
        private int _minPollInterval;
        private System.Timers.Timer _notificationTimer;

        public PollingNotificationManager() : this(15000) { }

        public PollingNotificationManager(int minPoll)
        {
            _minPollInterval = minPoll;
            _notificationTimer = new System.Timers.Timer();
            // System.Timers.Timer repeats by default, so the handler keeps firing until the timer
            // is disabled; it is attached only here, so it is attached exactly once.
            _notificationTimer.Elapsed += HandleTimeElapsed;
        }

        /// <summary>
        /// Always resets to the minimum interval, which undoes any backoff; if setting the timer
        /// fails, the error is logged and polling is switched off.
        /// </summary>
        public void RestartPolling()
        {
            try
            {
                _notificationTimer.Interval = _minPollInterval;
                _notificationTimer.Enabled = true;
            }
            catch(Exception exc)
            {
                AppConfig.Logger.Error(exc, location: "RestartPolling");
                _notificationTimer.Enabled = false;
            }
        }

        public void StopPolling()
        {
            _notificationTimer?.Stop();
        }

        /// <summary>
        /// The adjustment runs in finally, so a failed check is treated as "nothing received" and
        /// still backs off.
        /// </summary>
        private void HandleTimeElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            bool notificationReceived = false;
            try
            {
                notificationReceived = CheckNotifications();
            }
            catch(Exception exc)
            {
                AppConfig.Logger.Error(exc, location: "HandleTimeElapsed");
            }
            finally
            {
                if (_notificationTimer != null)
                {
                    if (notificationReceived)
                    {
                        // A new notification restores the fastest polling rate.
                        RestartPolling();
                    }
                    else
                    {
                        if (_notificationTimer.Interval <= MAX_POLLING_INTERVAL_MS)
                            _notificationTimer.Interval *= 2.0;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only if at least one fetched notification has a key that is not already in
        /// the user's NoticeLog.
        /// </summary>
        private bool CheckNotifications()
        {
            var results = Synotec.Mobile.Workers.WebServiceCaller.GetNotifications();
            // A missing result or list leaves LastNoticeCheck and the log untouched.
            if (results?.Notifications == null)
                return false;

            // An Unspecified time is taken to be UTC as it stands, instead of being shifted as
            // local time, which ToUniversalTime would do.
            if (results.LastChecked.Kind == DateTimeKind.Unspecified)
                AppConfig.User.LastNoticeCheck = DateTime.SpecifyKind(results.LastChecked, DateTimeKind.Utc);
            else
                AppConfig.User.LastNoticeCheck = results.LastChecked.ToUniversalTime();

            if (AppConfig.User.NoticeLog == null)
                AppConfig.User.NoticeLog = new List<Common.PushMessageDto>();
            else
            {
                // Entries older than one day are pruned, so a notification with the same key can
                // be shown again after that.
                AppConfig.User.NoticeLog.RemoveAll(n => n.Received < CoreTime.UtcNow.AddDays(-1));
            }

            var notificationReceived = false;
            foreach (var notification in results.Notifications)
            {
                if (!AppConfig.User.NoticeLog.Any(n => n.GetKey() == notification.GetKey()))
                {
                    notificationReceived = true;
                    notification.Received = CoreTime.UtcNow;
                    AppConfig.User.NoticeLog.Add(notification);
                    // The user is saved after each new entry, so entries added before a later
                    // failure are kept.
                    AppConfig.User.Upsert();
                    AppConfig.DeviceInfo.ShowNotification(notification.Title, notification.Body);
                }
            }
            return notificationReceived;
        }
    }
}

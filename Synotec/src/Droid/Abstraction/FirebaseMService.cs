/*
 * Handles incoming Firebase data messages. It parses the first data value as a PushMessageDto and
 * shows it through Device.ShowNotification, using no sound and a 5-second expiry when the message
 * omits them. Empty or unparsable messages, and a DeviceInfo that is not the Android Device, are
 * dropped silently. TinyIoC resolution errors are ignored; all other errors are logged and always
 * uploaded.
 */
using System;
using System.Linq;
using Android.App;
using Android.Media;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Mobile;
using Firebase.Messaging;

namespace Synotec.Droid.Abstraction
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseMService : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                // Only the first value of the data map is read, and its key is ignored.
                var json = message.Data.Values.FirstOrDefault();
                if (!json.HasValue())
                {
                    return;
                }

                var pushMsg = json.FromJson<PushMessageDto>();
                if (pushMsg == null)
                {
                    return;
                }
                    
                if(AppConfig.DeviceInfo is not Device d){ return; }

                // Hard coded 5 secs for now
                d.ShowNotification(pushMsg.Title, pushMsg.Body, pushMsg.Sound ?? false, pushMsg.Url,
                    pushMsg.ExpirySecs ?? 5);
            }
            catch (TinyIoC.TinyIoCResolutionException)
            {
                // Do nothing - symptom of app closure
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error("FirebaseMService.OnMessageReceived", ex, alwaysUploadError: true);
            }
        }

        // Logs only the message id; the Java exception is not passed on.
        public override void OnSendError(string msgId, Java.Lang.Exception exception)
        {
            AppConfig.Logger.Error($"OnError {msgId}", location: "OnSendError");
        }
    }
}

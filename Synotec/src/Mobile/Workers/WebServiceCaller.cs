/*
 * Wraps the mobile app's calls to the API service using ServiceStack JSON clients. Each client is
 * built against AppConfig.Settings.ApiServiceUrl with its own timeout and an access key from
 * ServiceAccess.MakeAccessKey. The asynchronous calls report back through the caller's success and
 * fail delegates. Login and app-settings replies pass through private handlers: the login handler
 * sorts a reply into success, failure or a multiple-provider case, and the settings handler writes
 * values into AppConfig before calling back. Event upload turns the crash log into queued device
 * events, posts them in pages and deletes each page once it is accepted, while notifications and
 * map routing block and return the parsed reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Collections.Specialized;
using ServiceStack.Text;
using ServiceStack.Common.Web;
using ServiceStack.ServiceModel;
using ServiceStack.ServiceClient.Web;

using Synotec.Mobile.Utils;
using Synotec.Common;
using Synotec.Common.Extensions;
using Synotec.Common.Utils;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.ServiceModel.Mobile.v2;
using Synotec.Mobile.Models;

namespace Synotec.Mobile.Workers
{
	/// <summary>
	/// Carries only a flag saying whether the failure was a lost connection; base() is called with
	/// no message.
	/// </summary>
	public class QuitTransfersException : Exception
	{
		public QuitTransfersException(bool isConnectionFailure)
			: base()
		{
			IsConnectionFailure = isConnectionFailure;
		}

		public bool IsConnectionFailure { get; set; }
	}
    public static class WebServiceCaller
	{
        /// <summary>
        /// Number of device events per POST in SendEventLogsAsync; 25 queued events go out as three
        /// requests of 10, 10 and 5.
        /// </summary>
        const int PAGE_SIZE = 10;
        /// <summary>
        /// Stops SendEventLogsAsync from starting a second run while one is in progress; it is set
        /// at entry and cleared when the method returns.
        /// </summary>
        static bool _isSendingLogs = false;
      

        #region GetLoginMethodAsync
        /// <summary>
        /// A support login string gets a local Direct answer with no network call. Otherwise the
        /// GET uses a device-based access key built with zero ids, and sends the URL-encoded
        /// loginId as both the loginId and the email parameter.
        /// </summary>
        public static void GetLoginMethodAsync(string loginId, Action<LoginMethodTxResponse> successCallback, Action<LoginMethodTxResponse, Exception> failCallback)
        {
            if (SupportLogin.IsSupportLoginString(loginId))
            {
                SupportOverride_GetLoginMethodAsync(successCallback, failCallback);
                return;
            }
            JsonServiceClient client = new JsonServiceClient();
            client.BaseUri = AppConfig.Settings.ApiServiceUrl;
            client.Timeout = new TimeSpan(0, 0, 10);

            string accessKey = ServiceAccess.MakeAccessKey(AppConfig.DeviceInfo.GetDeviceId().ToString(), "0", "0", ServiceAccess.AppVersionSafe, "EDATA");
            client.GetAsync<LoginMethodTxResponse>("loginmethod?accesskey=" + accessKey + "&loginId=" + loginId.UrlEncode() + "&email=" + loginId.UrlEncode(), r =>
            {
                successCallback(r);
            }, failCallback);
        }

        #endregion

		#region UpdateUserAsync

        /// <summary>
        /// Uses the current AppConfig.User, and adapts the one-argument success callback by
        /// dropping the SupportLogin that the full overload passes back.
        /// </summary>
        public static void UpdateUserAsync(string password, string newPassword, Action<LoginTxResponse> successCallback, Action<LoginTxResponse, Exception> failCallback, Action<LoginTxResponse> multipleContextCallback, int selectedProvider = 0, bool isDemo = false, string oidcSession = null, SupportLogin supportLogin = null, string totp = null)
            => UpdateUserAsync(AppConfig.User, password, newPassword, (r, s) => successCallback(r), failCallback, multipleContextCallback, selectedProvider, isDemo, oidcSession, supportLogin, totp);

        /// <summary>
        /// The access key uses the current provider's Id, or 0 when no provider is set. Identity
        /// and device fields come from user and AppConfig.DeviceInfo, and the reply is routed
        /// through HandleUserResponse.
        /// </summary>
        public static void UpdateUserAsync(Models.AppUser user, string password, string newPassword, Action<LoginTxResponse, SupportLogin> successCallback, Action<LoginTxResponse, Exception> failCallback, Action<LoginTxResponse> multipleContextCallback, int selectedProvider = 0, bool isDemo = false, string oidcSession = null, SupportLogin supportLogin = null, string totp = null)
		{
            int id = 0;
            if(AppConfig.Provider != null)
            {
                id = AppConfig.Provider.Id;
            }
            var login = new LoginTx
            {
                AccessKey = ServiceAccess.MakeAccessKey(id),
                Email = user.EmailAddress,
                LoginId = user.LoginId,
                Password = password,
                NewPassword = newPassword,
                DeviceId = user.DeviceIdPlain,
                OS = AppConfig.DeviceInfo.OS,
                OSVersion = AppConfig.DeviceInfo.OSVersion,
                Hardware = AppConfig.DeviceInfo.Hardware,
                AppVersion = AppConfig.FullAppVersion,
                SelectedProviderId = selectedProvider,
                IsDemo = isDemo,
                OidcSession = oidcSession,
                TotpCode = totp
            };

            JsonServiceClient client = new JsonServiceClient();
			client.BaseUri = AppConfig.Settings.ApiServiceUrl;
			client.Timeout = new TimeSpan(0, 0, 15);

            // If support login commandeering another user
            if(supportLogin != null)
            {
                login.LoginId = "supportlogin@support.example";
                // The target provider, user and device all come from the support session,
                // replacing the values taken from user above.
                login.SelectedProviderId = supportLogin.ProviderId;
                login.UserId = supportLogin.UserId;
                login.DeviceId = supportLogin.DeviceId;
            }

            // Transport errors reach failCallback directly; HandleUserResponse can also call it
            // for a reply that arrived.
            client.PutAsync<LoginTxResponse>("login", login, r =>
			{
                HandleUserResponse(r, successCallback, failCallback, multipleContextCallback, supportLogin);
			}, failCallback);

		}
        /// <summary>
        /// Checks run in this order: no user and no providers fails; more than one provider goes to
        /// multipleContextCallback even when a user is present; a remaining null user fails;
        /// anything else succeeds with supportLogin passed back. For example, a null User with one
        /// provider fails at the third check.
        /// </summary>
        static void HandleUserResponse(LoginTxResponse r, Action<LoginTxResponse, SupportLogin> successCallback, Action<LoginTxResponse, Exception> failCallback, Action<LoginTxResponse> multipleContextCallback, SupportLogin supportLogin = null)
        {
            if (r.User == null && !r.Providers.HasValues())
            {
                failCallback(r, new Exception("No user found"));
                return;
            }

            // When Providers is null, the lifted comparison against a null int? is false, so
            // control falls through.
            if (r.Providers?.Count > 1)
            {
                multipleContextCallback(r);
                return;
            }


            if (r.User == null)
            {
                failCallback(r, new Exception("No user found"));
                return;
            }

            successCallback(r, supportLogin);
        }


        /// <summary>
        /// Calls successCallback synchronously with a Direct method and never calls failCallback.
        /// </summary>
        static void SupportOverride_GetLoginMethodAsync(Action<LoginMethodTxResponse> successCallback, Action<LoginMethodTxResponse, Exception> failCallback)
        {
            LoginMethodTxResponse result = new LoginMethodTxResponse
            {
                Method = LoginAuthMethod.Direct
            };
            successCallback(result);
        }
		#endregion

		#region SendEventLogsAsync
		public static void SendEventLogsAsync()
        {
            if (_isSendingLogs)
            {
                return;
            }
            else
            {
                _isSendingLogs = true;
            }

            try
            {
                // Read in any queued-up crash logs and process them into the event queue to send
                string log = CrashLog.Read();
                if(!string.IsNullOrEmpty(log))
                {
                    DeviceEvent.AppCrash(log);
                }
                // Cleared even when empty, so a crash log already turned into an event is not
                // queued again on the next run.
                CrashLog.Clear();

                List<DeviceEvent> events = DeviceEvent.GetEvents();

                // Do not upload some logs if user is set to log level 0
                if(AppConfig.User == null || AppConfig.User.LogLevel < 1)
                {
                    // Events that are filtered out are only dropped from this list; this method
                    // does not delete them from the stored queue.
                    events.RemoveAll(e => e.EventType != DeviceEventType.AppCrash);
                }

                if (!events.HasValues())
                {
                    // The finally block still clears the guard on this early return.
                    return;
                }

                JsonServiceClient client = new JsonServiceClient(AppConfig.Settings.ApiServiceUrl);
                client.Timeout = new TimeSpan(0, 0, 30);

                // Each page is posted on its own; 23 events give pages at i = 0, 10 and 20 of 10,
                // 10 and 3 events.
                for (int i = 0; i < events.Count; i += PAGE_SIZE)
                {
                    // A new list for each iteration, so each success callback deletes exactly the
                    // events that its request carried.
                    var pageEvents = events.Skip(i).Take(PAGE_SIZE).ToList();
                    List<DeviceEventData> items = new List<DeviceEventData>();
                    foreach (var ev in pageEvents)
                    {
                        // A missing app version or app code falls back to the current app version
                        // and EDATA.
                        DeviceEventData data = new DeviceEventData
                        {
                            EventType = ev.EventType,
                            EventDate = ev.EventDate,
                            ProviderId = ev.ProviderId,
                            RelatedId = ev.RelatedId,
                            EventData = ev.EventData,
                            DeviceId = ev.DeviceId,
                            AppVersion = ev.AppVersion ?? AppConfig.AppVersion,
                            AppCode = ev.AppCode ?? "EDATA",
                            UserFirstName = ev.UserFirstName,
                            UserLastName = ev.UserLastName,
                            UserEmail = ev.UserEmail,
                            OS = ev.OS,
                            OSVersion = ev.OSVersion,
                            Longitude = ev.Longitude,
                            Latitude = ev.Latitude
                        };
                        // If we have a user set, we ensure these fields are fresh
                        if(AppConfig.User != null)
                        {
                            // Only null name and email fields are filled from the current user, so
                            // stored values win; an empty Guid device id takes the user's device
                            // id.
                            data.UserFirstName = data.UserFirstName ?? AppConfig.User.FirstName;
                            data.UserLastName = data.UserLastName ?? AppConfig.User.LastName;
                            data.UserEmail = data.UserEmail ?? AppConfig.User.EmailAddress;
                            data.DeviceId = data.DeviceId != Guid.Empty ? data.DeviceId : AppConfig.User.DeviceIdPlain;
                        }
                        
                        if(AppConfig.DeviceInfo != null)
                        {
                            // OS is always overwritten with the current device's OS, while
                            // OSVersion only fills a null.
                            data.OS = AppConfig.DeviceInfo.OS;
                            data.OSVersion = data.OSVersion ?? AppConfig.DeviceInfo.OSVersion;
                        }


                        items.Add(data);
                    }
                    var item = new DeviceEventTx
                    {
                        AccessKey = ServiceAccess.MakeAccessKey(0),
                        Data = items
                    };

                    // A failed page is only logged, so its events stay queued for a later call.
                    client.PostAsync<DeviceEventTxResponse>("events", item,
                        r =>
                        {
                            DeviceEvent.DeleteCollection(pageEvents);
                        },
                        (r, e) =>
                        {
                            AppConfig.Logger.Error("WebServiceCaller.SendEventLogsAsync", e);
                        });
                }

            }
            catch (Exception e)
            {
                _isSendingLogs = false;
                // Logged and not rethrown, so the caller sees no exception.
                AppConfig.Logger.Error("WebServiceCaller.SendEventLogsAsync", e);
                return;
            }
            finally
            {
                // Runs on every exit, including the early return when there is nothing to send.
                _isSendingLogs = false;
            }

        }
		#endregion

		#region UpdateAppSettingsAsync

        public static void UpdateAppSettingsAsync(Action<AppSettingsTxResponse> successCallback, Action<AppSettingsTxResponse, Exception> failCallback)
        {
            int id = 0;
            if (AppConfig.Provider != null)
            {
                id = AppConfig.Provider.Id;
            }
            // The stored translation ETag is sent, or an empty string when none is stored; the
            // reply may carry NewTranslationJsv, which the handler stores.
            var login = new AppSettingsTx
            {
                AccessKey = ServiceAccess.MakeAccessKey(id),
                TranslationsTag = string.IsNullOrEmpty(AppConfig.Settings.TranslationETag) ? string.Empty : AppConfig.Settings.TranslationETag

            };

            JsonServiceClient client = new JsonServiceClient();
            client.BaseUri = AppConfig.Settings.ApiServiceUrl;
            client.Timeout = new TimeSpan(0, 0, 15);
            client.PutAsync<AppSettingsTxResponse>("appsettings", login, r =>
            {
                HandleAppSettingsResponse(r, successCallback, failCallback);
            }, failCallback);
        }


        #endregion

        #region GetNotifications
        /// <summary>
        /// Returns null without a request unless both user and provider exist with positive ids.
        /// The JSON reply is parsed into NotificationTxResponse.
        /// </summary>
        public static NotificationTxResponse GetNotifications()
        {
            if (AppConfig.User == null || AppConfig.Provider == null || AppConfig.User.Id <= 0 || AppConfig.Provider.Id <= 0)
            {
                return null;
            }

            string accessKey = ServiceAccess.MakeAccessKey(AppConfig.Provider.Id);
            string requestUri = AppConfig.Settings.ApiServiceUrl + "notifications";

            UriBuilder builder = new UriBuilder(new Uri(requestUri));
            // ParseQueryString keeps any query already in the configured URL, and Set replaces
            // those keys rather than adding duplicates; the collection's ToString URL-encodes the
            // values.
            NameValueCollection collection = System.Web.HttpUtility.ParseQueryString(builder.Query);
            collection.Set("accesskey", accessKey);
            collection.Set("userid", AppConfig.User.Id.ToString());
            // SpecifyKind only marks the stored time as UTC; it does not convert it.
            collection.Set("lastchecked", DateUtils.ToISO8601DateTime(DateTime.SpecifyKind(AppConfig.User.LastNoticeCheck, DateTimeKind.Utc)));
            builder.Query = collection.ToString();

            string json = builder.Uri.ToString().GetJsonFromUrl();
            return json.FromJson<NotificationTxResponse>();
        }
        #endregion

        #region Supporting Methods
        /// <summary>
        /// Any exception here, including one thrown by successCallback, is logged and swallowed,
        /// and failCallback is not called.
        /// </summary>
        static void HandleAppSettingsResponse(AppSettingsTxResponse r, Action<AppSettingsTxResponse> successCallback, Action<AppSettingsTxResponse, Exception> failCallback)
        {
            try
            {
                AppConfig.Settings.DemoEnabled = r.DemoEnabled;
                AppConfig.Settings.ForgotPasswordEnabled = r.ForgotPasswordEnabled;
                AppConfig.Settings.TranslationETag = r.TranslationETag;
                AppConfig.Settings.MapSettings = new MappingSettings()
                {
                    TileProvider = r.MapTileProvider,
                    TileUrl = r.MapTileUrl,
                    TileAttribution = r.MapTileAttribution
                };

                // Translations are stored only when the reply includes them; the new ETag is
                // already copied above and is saved with the settings.
                if (r.NewTranslationJsv != null)
			{
				AppStrings.Current.StoreTranslationJsv(r.NewTranslationJsv);
			}

			AppConfig.Settings.Save();
			successCallback(r);
            }
            catch(Exception e)
            {
                AppConfig.Logger.Error("WebServiceCaller.HandleAppSettingsResponse", e);
            }
		}
        #endregion

        /// <summary>
        /// Builds the query from an access key (current provider or 0), both points as lat/lon
        /// strings and the route type by enum name. The client is disposed after the call, and
        /// exceptions from Get reach the caller.
        /// </summary>
        public static MapRoutingResponse GetMapRoute(GeoPoint source, GeoPoint destination, MapRouteType routeType)
        {
            int id = 0;
            if (AppConfig.Provider != null)
            {
                id = AppConfig.Provider.Id;
            }
            var accessKey = ServiceAccess.MakeAccessKey(id);
            var sourceString = source.ToLatLonString();
            var destinationString = destination.ToLatLonString();
            using (var client = new JsonServiceClient(AppConfig.Settings.ApiServiceUrl))
            {
                client.Timeout = new TimeSpan(0, 0, 15);
                return client.Get<MapRoutingResponse>("maprouting?accessKey=" + accessKey + "&sourceGeoString=" + sourceString + "&destinationGeoString=" + destinationString + "&routeType=" + routeType.ToString());
            }
        }
    }
}

using System;
using System.Globalization;
using Synotec.Mobile;

namespace Synotec.Common.Utils
{
    /// <summary>
    /// The access key sent with every server call: device id (32 hex digits), provider id, user
    /// id, app version and app code joined by "_", so it needs no URL encoding.
    /// </summary>
    public static class ServiceAccess
    {
        public const string APP_CODE = "EDATA";

        /// <summary>
        /// The app version as the server parses it (a number such as 23.09).
        /// </summary>
        public static string AppVersionSafe => AppConfig.AppVersion.ToDoubleOrNull()?.ToString("0.00", CultureInfo.InvariantCulture) ?? "0";

        public static string MakeAccessKey(string deviceId, string providerId, string userId, string appVersion, string appCode)
        {
            var device = Guid.TryParse(deviceId, out var id) ? id.ToString("N") : deviceId;
            return string.Join("_", device, providerId, userId, appVersion, appCode);
        }

        /// <summary>
        /// The key of the signed-in user (or of the device alone before sign-in) for a provider.
        /// </summary>
        public static string MakeAccessKey(int providerId = 0)
        {
            var user = AppConfig.User;
            var deviceId = user != null && user.DeviceIdPlain.HasValue() ? user.DeviceIdPlain : AppConfig.DeviceInfo.GetDeviceId();
            return MakeAccessKey(deviceId.ToString(), providerId.ToString(CultureInfo.InvariantCulture), (user?.Id ?? 0).ToString(CultureInfo.InvariantCulture), AppVersionSafe, APP_CODE);
        }
    }
}

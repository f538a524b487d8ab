using System;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Log = Android.Util.Log;

namespace Synotec.Droid.Abstraction
{
    /// <summary>
    /// Writes debug and error messages to the Android log as well as to the app's own log
    /// (which is uploaded).
    /// </summary>
    public class Logger : LoggerBase
    {
        const string Tag = "Synotec";

        public override void Debug(string message, string location = "")
        {
            Log.Debug(Tag, location + ": " + message);
            base.Debug(message, location);
        }

        public override void Error(object errorLocation, Exception e, AppUser userOverride = null, bool alwaysUploadError = false)
        {
            Log.Error(Tag, (errorLocation as string ?? errorLocation?.GetType().Name) + ": " + e);
            base.Error(errorLocation, e, userOverride, alwaysUploadError);
        }
    }
}

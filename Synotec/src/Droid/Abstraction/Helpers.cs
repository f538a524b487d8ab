/*
 * Extension that starts service T with optional extras. On API 26 and above it uses
 * StartForegroundService, which requires the service to call StartForeground shortly after
 * starting, as AndroidUploadService does straight away.
 */
using Android.Content;
using Android.OS;
using Android.App;

namespace Synotec.Droid.Abstraction
{
    using Service = Android.App.Service;
    public static class Helpers
    {
        public static void StartForegroundServiceCompat<T>(this Context context, Bundle args = null)
            where T : Service
        {
            var intent = new Intent(context, typeof(T));
            if (args != null)
            {
                intent.PutExtras(args);
            }
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                context.StartForegroundService(intent);
            }
            else
            {
                // Pre-O behaviour.
                context.StartService(intent);
            }
        }
    }
}

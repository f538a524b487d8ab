/*
 * On a token refresh, reads the current Firebase token and stores it on the current user, if there
 * is one; Device.OnEnsurePns also calls it directly when no token is cached.
 */
using Android.App;
using Firebase.Iid;
using Synotec.Mobile;

namespace Synotec.Droid.Abstraction
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseIIDService : FirebaseInstanceIdService
    {
        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            AppConfig.User?.SetPnsId(refreshedToken);
        }
    }
}

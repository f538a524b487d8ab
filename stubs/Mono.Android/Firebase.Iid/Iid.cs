// Stand-in for Firebase: the Firebase.Iid surface the app calls, running headless.
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Headless;
using Android.OS;

namespace Firebase.Iid
{
	public class FirebaseInstanceId : Java.Lang.Object
	{
		FirebaseInstanceId () { }
		public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId ();
		/// <summary>The phone's token (HeadlessAndroid.FirebaseToken), issued on its first start.</summary>
		public virtual string Token => HeadlessAndroid.FirebaseToken;
	}

	public class FirebaseInstanceIdService : Android.App.Service
	{
		public FirebaseInstanceIdService () { }
		public virtual void OnTokenRefresh () { }
		public override IBinder OnBind (Intent intent) => null;

		/// <summary>Runs the app's OnTokenRefresh, as the Firebase client does once it has issued the token.</summary>
		internal static void Refresh (System.Reflection.Assembly app)
		{
			var type = app.GetTypes ().First (t => typeof (FirebaseInstanceIdService).IsAssignableFrom (t) && t != typeof (FirebaseInstanceIdService) && !t.IsAbstract);
			var s = (FirebaseInstanceIdService) Activator.CreateInstance (type);
			s.Attach (Application.Context);
			s.OnTokenRefresh ();
		}
	}
}

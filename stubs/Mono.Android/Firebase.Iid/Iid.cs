// Stand-in for Firebase: the Firebase.Iid surface the app calls, running headless.
using System;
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
		/// <summary>The device program's token (HeadlessAndroid.FirebaseToken); null until it sets one.</summary>
		public virtual string Token => HeadlessAndroid.FirebaseToken;
	}

	public class FirebaseInstanceIdService : Android.App.Service
	{
		public FirebaseInstanceIdService () { }
		public virtual void OnTokenRefresh () { }
		public override IBinder OnBind (Intent intent) => null;
	}
}

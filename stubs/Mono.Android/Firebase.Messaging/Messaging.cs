// Stand-in for Firebase: the Firebase.Messaging surface the app calls, running headless.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Messaging
{
	public class FirebaseMessagingService : Android.App.Service
	{
		public FirebaseMessagingService () { }
		public virtual void OnMessageReceived (RemoteMessage message) { }
		public virtual void OnSendError (string msgId, Java.Lang.Exception exception) { }
		public override IBinder OnBind (Intent intent) => null;

		/// <summary>Delivers a push message to the app's messaging service, as the Firebase client does.</summary>
		internal static void Deliver (RemoteMessage message)
		{
			var type = AppDomain.CurrentDomain.GetAssemblies ().Where (a => !a.IsDynamic).SelectMany (a => a.GetTypes ())
				.First (t => typeof (FirebaseMessagingService).IsAssignableFrom (t) && t != typeof (FirebaseMessagingService) && !t.IsAbstract);
			var s = (FirebaseMessagingService) Activator.CreateInstance (type);
			s.Attach (Application.Context);
			s.OnMessageReceived (message);
		}
	}

	public sealed class RemoteMessage : Java.Lang.Object
	{
		internal RemoteMessage (IDictionary<string, string> data)
		{
			Data = data;
		}

		public IDictionary<string, string> Data { get; }
	}
}

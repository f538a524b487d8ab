// Stand-in for Google Play services: the Android.Gms.Common.Apis surface the app calls, running headless.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.Gms.Common.Apis
{
	/// <summary>Connecting succeeds at once (posted): the connection callbacks then run on the UI thread.</summary>
	public abstract class GoogleApiClient : Java.Lang.Object
	{
		public abstract bool IsConnected { get; }
		public abstract void Connect ();
		public abstract void Disconnect ();

		sealed class Client : GoogleApiClient
		{
			internal readonly List<IConnectionCallbacks> Callbacks = new List<IConnectionCallbacks> ();
			internal readonly List<IOnConnectionFailedListener> Failed = new List<IOnConnectionFailedListener> ();
			bool _connected;

			public override bool IsConnected => _connected;

			/// <summary>
			/// Connecting always succeeds here, with a null hint passed to each callback after a
			/// post. The failure listeners are kept but never called, whereas Play services can
			/// report a failed connection.
			/// </summary>
			public override void Connect ()
			{
				Looper.MainLooper.Post (() => {
					if (_connected)
						return;
					_connected = true;
					foreach (var c in Callbacks.ToArray ())
						c.OnConnected (null);
				}, 0);
			}

			public override void Disconnect () => _connected = false;
		}

		public sealed class Builder : Java.Lang.Object
		{
			readonly Client _client = new Client ();

			public Builder (Context context) { }
			public Builder AddApi (Api api) => this;

			public Builder AddConnectionCallbacks (IConnectionCallbacks listener)
			{
				_client.Callbacks.Add (listener);
				return this;
			}

			public Builder AddOnConnectionFailedListener (IOnConnectionFailedListener listener)
			{
				_client.Failed.Add (listener);
				return this;
			}

			public GoogleApiClient Build () => _client;
		}

		public interface IConnectionCallbacks
		{
			void OnConnected (Bundle connectionHint);
			void OnConnectionSuspended (int cause);
		}

		public interface IOnConnectionFailedListener
		{
			void OnConnectionFailed (Android.Gms.Common.ConnectionResult result);
		}
	}

	public class Api : Java.Lang.Object
	{
		internal Api () { }
	}

	public class PendingResult : Java.Lang.Object
	{
		internal PendingResult () { }
	}
}

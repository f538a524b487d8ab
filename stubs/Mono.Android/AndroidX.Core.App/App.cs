// Stand-in for AndroidX: the AndroidX.Core.App surface the app calls, running headless.
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Headless;

namespace AndroidX.Core.App
{
	public class NotificationCompat : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			readonly Notification _n = new Notification ();

			public Builder (Context context) { }
			public virtual Notification Build () => _n;

			public virtual Builder SetChannelId (string channelId)
			{
				_n.ChannelId = channelId;
				return this;
			}

			public virtual Builder SetContentIntent (PendingIntent intent)
			{
				_n.ContentIntent = intent;
				return this;
			}

			public Builder SetContentText (string text)
			{
				_n.Text = text;
				return this;
			}

			public Builder SetContentTitle (string title)
			{
				_n.Title = title;
				return this;
			}

			/// <summary>
			/// This method, SetProgress, SetSmallIcon, SetSound and SetTicker drop their arguments
			/// here, while AndroidX records them on the notification.
			/// </summary>
			public virtual Builder SetLargeIcon (Bitmap icon) => this;

			public virtual Builder SetOngoing (bool ongoing)
			{
				_n.Ongoing = ongoing;
				return this;
			}

			public virtual Builder SetProgress (int max, int progress, bool indeterminate) => this;
			public virtual Builder SetSmallIcon (int icon) => this;
			public virtual Builder SetSound (Android.Net.Uri sound) => this;
			public Builder SetTicker (string tickerText) => this;
		}
	}

	public sealed class NotificationManagerCompat : Java.Lang.Object
	{
		NotificationManagerCompat () { }
		public static NotificationManagerCompat From (Context context) => new NotificationManagerCompat ();
		public void CancelAll () => HeadlessAndroid.Notifications.Clear ();
		public void Notify (int id, Notification notification) => HeadlessAndroid.Notifications [id] = notification;
	}
}

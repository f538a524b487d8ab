// Stand-in for AndroidX: the AndroidX.Browser.CustomTabs surface the app calls, running headless.
using System;
using Android.Content;

namespace AndroidX.Browser.CustomTabs
{
	public class CustomTabsActivityManager
	{
		public CustomTabsActivityManager (global::Android.App.Activity parentActivity)
		{
			ParentActivity = parentActivity;
		}

		internal global::Android.App.Activity ParentActivity { get; }
		public CustomTabsSession Session { get; } = new CustomTabsSession ();
	}

	/// <summary>A browser tab is another app: launching one goes to the external-launch log as a VIEW intent.</summary>
	public class CustomTabsIntent : Java.Lang.Object
	{
		CustomTabsIntent () { }
		public Intent Intent { get; } = new Intent (Intent.ActionView);
		internal int ToolbarColor;
		internal bool ShowTitle, UrlBarHiding;

		public virtual void LaunchUrl (Context context, Android.Net.Uri url) => context.StartActivity (Intent.SetData (url));

		public sealed class Builder : Java.Lang.Object
		{
			readonly CustomTabsIntent _intent = new CustomTabsIntent ();

			/// <summary>
			/// The session is ignored here, while AndroidX attaches it to the intent it builds.
			/// </summary>
			public Builder (CustomTabsSession session) { }
			public CustomTabsIntent Build () => _intent;

			public Builder EnableUrlBarHiding ()
			{
				_intent.UrlBarHiding = true;
				return this;
			}

			public Builder SetShowTitle (bool showTitle)
			{
				_intent.ShowTitle = showTitle;
				return this;
			}

			public Builder SetToolbarColor (int color)
			{
				_intent.ToolbarColor = color;
				return this;
			}
		}
	}

	public sealed class CustomTabsSession : Java.Lang.Object
	{
		internal CustomTabsSession () { }
	}
}

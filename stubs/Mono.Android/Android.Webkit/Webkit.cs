// Stand-in for Android (Mono.Android): the Android.Webkit surface the app calls, running headless.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.Webkit
{
	public enum ClientError
	{
		Unknown = -1,
	}

	public interface IWebResourceRequest : Android.Runtime.IJavaObject
	{
		Android.Net.Uri? Url { get; }
	}

	public class WebChromeClient : Java.Lang.Object
	{
		public WebChromeClient () { }
		public virtual void OnProgressChanged (Android.Webkit.WebView? view, int newProgress) { }
		public virtual void OnReceivedTitle (Android.Webkit.WebView? view, string? title) { }
	}

	public abstract class WebResourceError : Java.Lang.Object
	{
		public abstract string? Description { get; }
	}

	public abstract class WebSettings : Java.Lang.Object
	{
		public abstract bool DomStorageEnabled { get; set; }
		public abstract bool JavaScriptEnabled { get; set; }

		internal sealed class Settings : WebSettings
		{
			public override bool DomStorageEnabled { get; set; }
			public override bool JavaScriptEnabled { get; set; }
		}
	}

	/// <summary>Renders nothing: it keeps what was loaded and tells its clients that the page started and finished (posted).</summary>
	public class WebView : Android.Widget.AbsoluteLayout
	{
		WebViewClient _client;
		WebChromeClient _chrome;
		internal readonly List<string> Loaded = new List<string> ();
		internal string Data;

		protected WebView (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		public WebView (Android.Content.Context context) : base (context) { }
		public WebView (Android.Content.Context context, Android.Util.IAttributeSet? attrs) : base (context) { }
		public WebView (Android.Content.Context context, Android.Util.IAttributeSet? attrs, int defStyleAttr) : base (context) { }
		public WebView (Android.Content.Context context, Android.Util.IAttributeSet? attrs, int defStyleAttr, bool privateBrowsing) : base (context) { }
		public WebView (Android.Content.Context context, Android.Util.IAttributeSet? attrs, int defStyleAttr, int defStyleRes) : base (context) { }
		public virtual Android.Webkit.WebSettings Settings { get; } = new WebSettings.Settings ();
		public virtual string? Title { get; private set; }
		public virtual string? Url => Loaded.LastOrDefault ();
		public virtual bool CanGoBack () => Loaded.Count > 1;

		public virtual void GoBack ()
		{
			if (Loaded.Count > 1) {
				Loaded.RemoveAt (Loaded.Count - 1);
				Load (Loaded [Loaded.Count - 1], false);
			}
		}

		/// <summary>
		/// The adapter only holds the view and produces no pages, unlike a WebView's print adapter
		/// on a device, which lays out and writes the printed document.
		/// </summary>
		public virtual Android.Print.PrintDocumentAdapter? CreatePrintDocumentAdapter () => new PrintAdapter (this);

		public virtual void LoadDataWithBaseURL (string? baseUrl, string data, string? mimeType, string? encoding, string? historyUrl)
		{
			Data = data;
			Load (baseUrl ?? "about:blank", true);
		}

		public virtual void LoadUrl (string url)
		{
			if (_client != null && _client.ShouldOverrideUrlLoading (this, url))
				return;
			Load (url, true);
		}

		void Load (string url, bool record)
		{
			if (record)
				Loaded.Add (url);
			Title = url;
			// a page takes a moment to load: its events come apart, as on a device
			Looper.MainLooper.Post (() => _client?.OnPageStarted (this, url, null), 0);
			Looper.MainLooper.Post (() => {
				// Progress is reported once, at 100, and the title is the URL itself; a device
				// gives intermediate progress values and the page's own title when it has one.
				_chrome?.OnProgressChanged (this, 100);
				_chrome?.OnReceivedTitle (this, Title);
			}, 50);
			Looper.MainLooper.Post (() => _client?.OnPageFinished (this, url), 100);
		}

		public virtual void SetWebChromeClient (Android.Webkit.WebChromeClient? client) => _chrome = client;
		public virtual void SetWebViewClient (Android.Webkit.WebViewClient client) => _client = client;

		sealed class PrintAdapter : Android.Print.PrintDocumentAdapter
		{
			internal PrintAdapter (WebView view)
			{
				View = view;
			}

			internal WebView View { get; }
		}
	}

	public class WebViewClient : Java.Lang.Object
	{
		public WebViewClient () { }
		public virtual void OnPageFinished (Android.Webkit.WebView? view, string? url) { }
		public virtual void OnPageStarted (Android.Webkit.WebView? view, string? url, Android.Graphics.Bitmap? favicon) { }
		public virtual void OnReceivedError (Android.Webkit.WebView? view, Android.Webkit.ClientError errorCode, string? description, string? failingUrl) { }
		public virtual void OnReceivedError (Android.Webkit.WebView? view, Android.Webkit.IWebResourceRequest? request, Android.Webkit.WebResourceError? error) { }
		public virtual bool ShouldOverrideUrlLoading (Android.Webkit.WebView? view, Android.Webkit.IWebResourceRequest? request) => false;
		public virtual bool ShouldOverrideUrlLoading (Android.Webkit.WebView? view, string? url) => false;
	}
}

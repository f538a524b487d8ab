/*
 * A WebView subclass that turns Android client callbacks into plain Action properties for the
 * element layer. Every constructor calls Init, which enables JavaScript and DOM storage and
 * installs one instance of each client per view. The clients cast the calling WebView to
 * WebViewWrapper and invoke the matching Action when it is set, so a plain WebView using these
 * clients gets no callbacks.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Webkit;
using Android.Graphics;

namespace Synotec.Mobile.UI {
    public class WebViewWrapper : Android.Webkit.WebView {
        public Action OnPageLoadFinished { set; get; }
        public Action OnPageLoadStarted { set; get; }
        public Action<string> OnPageLoadFailed { set; get; }
        public Action<string> OnTitleChanged { set; get; }
        public Action<int> OnLoadingProgressChanged { set; get; }

        readonly InAppWebViewClient _webViewClient = new InAppWebViewClient();
        readonly InAppWebChromeClient _webChromeClient = new InAppWebChromeClient();

        public WebViewWrapper(Context context) : base(context) { Init(); }
        /// <summary>
        /// Runtime-created instances from a JNI handle also get Init, so they have the same
        /// settings and clients.
        /// </summary>
        protected WebViewWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Init(); }
        public WebViewWrapper(Context context, IAttributeSet attrs) : base(context, attrs) { Init(); }
        public WebViewWrapper(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Init(); }
        public WebViewWrapper(Context context, IAttributeSet attrs, int defStyleAttr, bool privateBrowsing) : base(context, attrs, defStyleAttr, privateBrowsing) { Init(); }
        public WebViewWrapper(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { Init(); }

        void Init()
        {
            Settings.JavaScriptEnabled = true;
            Settings.DomStorageEnabled = true;
            SetWebViewClient(_webViewClient);
            SetWebChromeClient(_webChromeClient);
        }

    }


    public class InAppWebViewClient : WebViewClient
    {
        public InAppWebViewClient() { }

        /// <summary>
        /// Loads the requested URL in this same view so links stay in the app; returning false also
        /// lets the WebView handle the request itself.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            view.LoadUrl(request.Url.ToString());
            return false;
        }

        public override void OnPageStarted(WebView view, string? url, Bitmap? favicon)
        {
            base.OnPageStarted(view, url, favicon);
            (view as WebViewWrapper)?.OnPageLoadStarted?.Invoke();

        }
        public override void OnPageFinished(WebView view, string? url)
        {
            base.OnPageFinished(view, url);
            (view as WebViewWrapper)?.OnPageLoadFinished?.Invoke();
        }
        /// <summary>
        /// Only the error's Description text is passed on, so the request and error code are lost
        /// here.
        /// </summary>
        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);
            (view as WebViewWrapper)?.OnPageLoadFailed?.Invoke(error.Description);
        }
    }


    public class InAppWebChromeClient : WebChromeClient {

        /// <summary>
        /// Android reports progress as a whole number from 0 to 100.
        /// </summary>
        public override void OnProgressChanged(WebView view, int newProgress)
        {
            base.OnProgressChanged(view, newProgress);

            (view as WebViewWrapper)?.OnLoadingProgressChanged?.Invoke(newProgress);
        }

        /// <summary>
        /// Forwards the view's current Title property instead of the title argument.
        /// </summary>
        public override void OnReceivedTitle(WebView? view, string? title)
        {
            base.OnReceivedTitle(view, title);
            (view as WebViewWrapper)?.OnTitleChanged?.Invoke(view?.Title);
        }
    }

}

/*
 * Connects Android WebView callbacks to app code. PrintWebViewClient only signals that a page has
 * finished loading, through an optional callback. CustomWebChromeClient passes page title and load
 * progress to a WebDisplayVM. InAppWebViewClient passes load start, finish and error to a
 * WebDisplayVM and keeps link navigation inside the view. Every override except
 * ShouldOverrideUrlLoading calls the base method before forwarding.
 */
using NRosa.Utilities.IO;
using Synotec.Mobile.ViewModels;

namespace Synotec.Droid.Activities
{
    public class PrintWebViewClient : Android.Webkit.WebViewClient
    {
        /// <summary>
        /// The null-conditional invoke means no handler is needed; if this is left unset, page
        /// completion does nothing.
        /// </summary>
        public System.Action OnFinishedLoading { get; set; }

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);

            //Invoke the callback to say the page has loaded
            OnFinishedLoading?.Invoke();
        }
    }

    public class CustomWebChromeClient : Android.Webkit.WebChromeClient
    {
        protected WebDisplayVM ViewModel { get; set; }

        /// <summary>
        /// The view model is required, because both overrides dereference it without a null check.
        /// </summary>
        public CustomWebChromeClient(WebDisplayVM ViewModel)
        {
            this.ViewModel = ViewModel;
        }

        public override void OnReceivedTitle(Android.Webkit.WebView view, string title)
        {
            base.OnReceivedTitle(view, title);
            ViewModel.OnTitleChanged(title);
        }

        public override void OnProgressChanged(Android.Webkit.WebView view, int newProgress)
        {
            base.OnProgressChanged(view, newProgress);
            ViewModel.OnLoadingProgressChanged(newProgress);
        }
    }

    public class InAppWebViewClient : Android.Webkit.WebViewClient
    {
        protected WebDisplayVM ViewModel { get; set; }

        public InAppWebViewClient(WebDisplayVM ViewModel)
        {
            this.ViewModel = ViewModel;
        }

        /// <summary>
        /// Each requested URL is loaded again into this same WebView through LoadUrl, and the
        /// method then returns false.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
        {
            view.LoadUrl(url);
            return false;
        }

        public override void OnPageStarted(Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            ViewModel.OnPageLoadStarted();
        }

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);
            ViewModel.OnPageLoadFinished();
        }

        public override void OnReceivedError(Android.Webkit.WebView view, [Android.Runtime.GeneratedEnum] Android.Webkit.ClientError errorCode, string description, string failingUrl)
        {
            base.OnReceivedError(view, errorCode, description, failingUrl);
            // Only the description text reaches the view model; the error code and the failing URL
            // are dropped.
            ViewModel.OnPageLoadFailed(description);
        }
    }
}

/*
 * Prints generated HTML through the Android print framework, using a WebViewWrapper to render it.
 * Print queues a native call that loads GeneratedTemplate into the web view. When the page
 * finishes loading, the handler set in Attach builds a print adapter from the page and submits it
 * to the system PrintManager under JobName, keeping the resulting PrintJob. Load failures go to
 * OnErrorOccurred, which schedules the ErrorOccurred callback with the message.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Print;
using Android.Content.Res;
using Synotec.Droid.Utils;

namespace Synotec.Mobile.UI
{
    public class VHtmlPrinter : VVisualElement
    {
        public PrintJob PrintJob { get; private set; }

        protected string _GeneratedTemplate;



        public override Android.Views.View ToNative()
        {
            var webView = new WebViewWrapper(GetContext());
            Attach(webView);
            return webView;
        }

        public override void Attach(Android.Views.View element, bool isReuse = false)
        {
            base.Attach(element, isReuse);

            var androidControl = NativeView;

            var wv = androidControl as WebViewWrapper;
            if (wv == null)
                return;

            // Every load failure is reported, including failures on later prints.
            wv.OnPageLoadFailed = (string error) =>
            {
                OnErrorOccurred(error);
            };

            // Runs on each finished load, so each Print that loads the page starts a new print
            // job.
            wv.OnPageLoadFinished = () =>
            {
                var printAdapter = wv.CreatePrintDocumentAdapter();
                var printManager = wv.Context.GetSystemService(Context.PrintService) as PrintManager;
                // PrintJob stays null when the print service is unavailable, and it is replaced by
                // each new job.
                PrintJob = printManager?.Print(JobName, printAdapter, new PrintAttributes.Builder().Build());
            };

            UpdateUI();
        }

        public override bool InvokeNative(object[] parameters, string methodName)
        {
            if (base.InvokeNative(parameters, methodName))
                return true;

            var androidControl = NativeView as Android.Webkit.WebView;
            if (androidControl == null)
                return false;

            if (methodName == "Print")
            {
                // Loaded with an empty base URL as UTF-8 text. Printing then follows from the
                // page-finished handler, not from this call.
                androidControl.LoadDataWithBaseURL(string.Empty, GeneratedTemplate, "text/html", "UTF-8", null);
                return true;
            }

            return false;
        }

        public override void OnDetachNative()
        {
            if (NativeView is WebViewWrapper)
            {
                // The native web view is disposed when detached.
                NativeView.Dispose();
            }

            base.OnDetachNative();
        }

        public string GeneratedTemplatePath { get; set; }

        private bool IsPrintPending { get; set; }

        public string GeneratedTemplate
        {
            // When GeneratedTemplateFn is set, it overrides the stored template on every read. It
            // is evaluated when the queued Print call is dispatched.
            get { return GeneratedTemplateFn != null ? GeneratedTemplateFn(this) : _GeneratedTemplate; }
            set { this.AssignAndSet(ref _GeneratedTemplate, value); }
        }
        public Func<VVisualElement, string> GeneratedTemplateFn { get; set; }

        public string JobName { get; set; }

        public Action CancelOccurred { get; set; }
        public void OnCancelOccurred()
        {
            RecordUIEvent(NO_PARAM);
            if (CancelOccurred != null)
                ScheduleInput(() => CancelOccurred?.Invoke());
        }

        public Action PrintOccurred { get; set; }
        public void OnPrintOccurred()
        {
            RecordUIEvent(NO_PARAM);
            if (PrintOccurred != null)
                ScheduleInput(() => PrintOccurred?.Invoke());
        }

        public Action<string> ErrorOccurred { get; set; }
        public void OnErrorOccurred(string message)
        {
            RecordUIEvent(NO_PARAM);
            if (ErrorOccurred != null)
                ScheduleInput(() => ErrorOccurred?.Invoke(message));
        }

        public void Print()
        {
            IsPrintPending = true;
            QueueNativeCall("Print");
        }

        /// <summary>
        /// Any argument left null keeps the current value, so only the settings passed are changed.
        /// </summary>
        public VHtmlPrinter Set(
            string jobName = null,
            Func<VVisualElement, string> generatedTemplateFn = null,
            string generatedTemplatePath = null,
            Action printOccured = null,
            Action cancelOccured = null,
            Action<string> errorOccurred = null)
        {
            JobName = jobName ?? JobName;
            GeneratedTemplateFn = generatedTemplateFn ?? GeneratedTemplateFn;
            GeneratedTemplatePath = generatedTemplatePath ?? GeneratedTemplatePath;
            PrintOccurred = printOccured ?? PrintOccurred;
            CancelOccurred = cancelOccured ?? CancelOccurred;
            ErrorOccurred = errorOccurred ?? ErrorOccurred;
            return this;
        }
    }
}

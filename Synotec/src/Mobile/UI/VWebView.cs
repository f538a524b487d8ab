/*
 * An element that shows web pages in an in-app WebViewWrapper and reports page events to optional
 * callbacks. Attach connects the wrapper's load, title and progress callbacks to the On* methods.
 * Each On* method records a UI event and, when a handler is set, schedules that handler.
 * Navigation either follows WebAddress changes through SetNativeProperty or runs the queued
 * LoadUrl and GoBack calls through InvokeNative. Detaching disposes the wrapper.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Synotec.Services.Interfaces;
using ServiceStack;
using AlertDialog = Android.App.AlertDialog;
using Android;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.UI
{
    public class VWebView: VVisualElement
    {
        public override View ToNative()
        {
            var view = new WebViewWrapper(GetContext());
            Attach(view);
            return view;
        }

        /// <summary>
        /// The lambdas forward into the virtual On* methods, so subclasses overriding them see
        /// native events. The native int progress widens to the double handler.
        /// </summary>
        public override void Attach(View element, bool isReuse = false)
        {
            base.Attach(element, isReuse);
            if(NativeView is not WebViewWrapper view) return;

            view.OnPageLoadFinished = () => {
                OnPageLoadFinished();
            };
            view.OnPageLoadStarted = () => {
                OnPageLoadStarted();
            };
            view.OnPageLoadFailed = (error) => {
                OnPageLoadFailed(error);
            };
            view.OnTitleChanged = (title) => {
                OnTitleChanged(title);
            };
            view.OnLoadingProgressChanged = (newProgress) => {
                OnLoadingProgressChanged(newProgress);
            };

            UpdateUI(false);
            
        }

        /// <summary>
        /// An exception thrown by LoadUrl is turned into a page-load failure with its message, so
        /// callers see one error path.
        /// </summary>
        protected void NavigateTo(string url)
        {
            if(NativeView is not WebViewWrapper view) return;
            try {
                view.LoadUrl(url);
            }
            catch (Exception e) {
                OnPageLoadFailed(e.Message);
            }
        }

        /// <summary>
        /// The native WebView is disposed here rather than kept, so this element owns its wrapper.
        /// </summary>
        public override void OnDetachNative()
        {
            if (NativeView is WebViewWrapper view) {
                view.Dispose();
            }
            base.OnDetachNative();
        }

        public override bool SetNativeProperty([CallerMemberName] string propertyName = "")
        {
            if (base.SetNativeProperty(propertyName)) return true;
            if (NativeView is not WebViewWrapper view) return false;
            if (propertyName == nameof(WebAddress)) {
                NavigateTo(WebAddress);
                return true;
            }
            return false;
        }

        public override bool InvokeNative(object[] parameters, string methodName)
        {
            if (base.InvokeNative(parameters, methodName)) return true;
            if (NativeView is not WebViewWrapper view) return false;

            // GoBack first steps back in the page history. When there is none it falls through to
            // the app's navigation stack below, so a back press at the first page leaves the
            // screen.
            switch (methodName) {
                case nameof(LoadUrl):
                    NavigateTo((parameters[0] as string)!);
                    return true;
                case nameof(GoBack):
                    if (view.CanGoBack()) {
                        view.GoBack();
                        return true;
                    }
                    break;
                case nameof(CanGoBack):
                    // Returns the native answer directly, which lets CanGoBack report false both
                    // for an empty history and for an unattached view.
                    return view.CanGoBack();
                default: return false;
            }
            AppConfig.Navigation.QueueGoBack();
            return true;
        }

        public string? WebAddress { set; get; }
        public bool CanShowBusyOverlay { get; private set; } = true;

        #region Events handlers

        public Action<string>? PageLoadFailed { set; get; }

        /// <summary>
        /// Each On* method records the event even when no handler is set. The invoke inside the
        /// scheduled lambda uses ?. because the handler may be cleared before the scheduled input
        /// runs.
        /// </summary>
        public virtual void OnPageLoadFailed(string error)
        {
            this.RecordUIEvent(NO_PARAM, nameof(OnPageLoadFailed));
            if(PageLoadFailed != null)
                ScheduleInput(() => PageLoadFailed?.Invoke(error));
        }

        public Action? PageLoadStarted { set; get; }

        public virtual void OnPageLoadStarted()
        {
            this.RecordUIEvent(NO_PARAM, nameof(OnPageLoadStarted));
            if (PageLoadStarted != null)
                ScheduleInput(() => PageLoadStarted?.Invoke());
        }

        public Action? PageLoadFinished { set; get; }

        public virtual void OnPageLoadFinished()
        {
            this.RecordUIEvent(NO_PARAM, nameof(OnPageLoadFinished));
            if (PageLoadFinished != null)
                ScheduleInput(() => PageLoadFinished?.Invoke());
        }

        public Action<string>? TitleChanged { set; get; }

        public virtual void OnTitleChanged(string pageTitle)
        {
            this.RecordUIEvent(NO_PARAM, nameof(OnTitleChanged));
            if (TitleChanged != null)
                ScheduleInput(() => TitleChanged?.Invoke(pageTitle));
        }

        public Action<double>? LoadingProgressChanged { set; get; }
        public virtual void OnLoadingProgressChanged(double percentage)
        {
            this.RecordUIEvent(NO_PARAM, nameof(OnLoadingProgressChanged));
            if (LoadingProgressChanged != null)
                ScheduleInput(() => LoadingProgressChanged?.Invoke(percentage));
        }


        /// <summary>
        /// Queues the URL for the LoadUrl case of InvokeNative, which navigates through NavigateTo.
        /// </summary>
        public void LoadUrl(string url) {
            object[] param = [url];
            QueueNativeCall(param);
        }

        /// <summary>
        /// Runs synchronously rather than being queued, because the caller needs the answer at
        /// once.
        /// </summary>
        public bool CanGoBack()
        {
            return InvokeNative(null, nameof(CanGoBack));
        }

        public void GoBack()
        {
            QueueNativeCall();
        }

        #endregion

        /// <summary>
        /// Null arguments keep the current values; a new webAddress is stored here and navigated to
        /// through SetNativeProperty.
        /// </summary>
        public VWebView Set(string? webAddress = null,
            Action<double>? loadingProgressChanged = null,
            Action<string>? titleChanged = null,
            Action? pageLoadStarted = null,
            Action? pageLoadFinished = null,
            Action<string>? pageLoadFailed = null
            )
        {
            this.WebAddress = webAddress ?? this.WebAddress;
            this.LoadingProgressChanged = loadingProgressChanged ?? this.LoadingProgressChanged;
            this.TitleChanged = titleChanged ?? this.TitleChanged;
            this.PageLoadStarted = pageLoadStarted ?? this.PageLoadStarted;
            this.PageLoadFinished = pageLoadFinished ?? this.PageLoadFinished;
            this.PageLoadFailed = pageLoadFailed ?? this.PageLoadFailed;
            return this;
        }
    }
}

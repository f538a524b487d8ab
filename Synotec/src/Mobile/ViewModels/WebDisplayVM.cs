/*
 * Shows a web page from either a WebDisplayParams object or a plain address string. Initialise
 * checks that the address is absolute and can show a busy indicator at 0%. Page host callbacks
 * then update the title and progress, clear the busy state when loading finishes, or report a
 * failed navigation.
 */
using System;
using Synotec.Common;

namespace Synotec.Mobile.ViewModels
{
    public class WebDisplayVM : ViewModelBase<object>
    {
        public string WebAddress { get; set; }
        protected bool IsPageLoading { get; set; }
        protected bool ShowLoadingIndicator { get; set; }

        public bool ExitOnBack { get; set; }

        public override void Initialise(object[] parameters)
        {
            // A plain string parameter gives null here and takes the else branch, which always
            // shows the loading indicator and leaves ExitOnBack false.
            var displayParam = parameters[0] as WebDisplayParams;
            if (displayParam != null)
            {
                WebAddress = displayParam.WebAddress;
                ExitOnBack = displayParam.ExitOnBack;
                ShowLoadingIndicator = displayParam.ShowLoadingIndicator;
            }
            else
            {
                WebAddress = parameters[0] as string;
                ShowLoadingIndicator = true;
            }
            
            
            Uri uri;
            // Null, relative or malformed addresses fail here and stop initialisation, so no title
            // or busy state is set.
            if (!Uri.TryCreate(WebAddress, UriKind.Absolute, out uri))
            {
                SetCriticalError(AppStrings.Current.WebDisplayInvalidUrl);
                return;
            }
            Title = AppStrings.Current.Loading;
            if (ShowLoadingIndicator)
            {
                SetBusy(true, string.Format(AppStrings.Current.LoadingPercentage, "0"));
            }
        }

        public void OnPageLoadFailed(string error)
        {
            
            SetCriticalError(string.Format(AppStrings.Current.WebNavigationFailed, error));
        }

        public void OnPageLoadStarted()
        {
            IsPageLoading = true;
        }

        public void OnPageLoadFinished()
        {
            IsPageLoading = false;
            SetBusy(false);
        }

        public void OnTitleChanged(string pageTitle)
        {
            Title=pageTitle;
            RaisePropertyChanged(nameof(Title));
        }

        public void OnLoadingProgressChanged(double percentage)
        {
            // Progress reports are ignored before OnPageLoadStarted and after a report of 100 or
            // more.
            if (!IsPageLoading || !ShowLoadingIndicator)
                return;
            // The "##" format rounds to a whole number, so 42.6 shows as "43".
            SetBusy(true, string.Format(AppStrings.Current.LoadingPercentage, percentage.ToString("##")));
            // After 100% further reports are ignored, but the busy state is cleared only by
            // OnPageLoadFinished.
            IsPageLoading = percentage < 100;
        }
    }

    /// <summary>
    /// Passed as parameters[0] to WebDisplayVM.Initialise.
    /// </summary>
    public class WebDisplayParams
    {
        public string WebAddress { get; set; }
        public bool ShowLoadingIndicator { get; set; }

        public bool ExitOnBack { get; set; }
    }
}

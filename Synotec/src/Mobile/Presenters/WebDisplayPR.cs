using System.ComponentModel;
using Synotec.Mobile.Pages;
using Synotec.Mobile.ViewModels;

namespace Synotec.Mobile.Presenters
{
    /// <summary>
    /// Shows one web address full screen. The address checks, loading progress and title are
    /// WebDisplayVM's; the page's web view reports its events to it.
    /// </summary>
    public class WebDisplayPR : PagePresenterBase<object, WebDisplayVPage>
    {
        readonly WebDisplayVM _vm = new WebDisplayVM();

        /// <summary>
        /// parameters[0] = WebDisplayParams or the address string.
        /// </summary>
        protected override void InitialiseModel(object[] parameters)
        {
            _vm.PropertyChanged += HandleVMPropertyChanged;
            _vm.Initialise(parameters);
            Title = _vm.Title;
        }

        protected override bool CanShowForceSync => false;

        protected override void InitialisePage()
        {
            base.InitialisePage();
            // Shown before the view starts loading, so the page's own progress events come after it.
            if (_vm.IsBusy)
                ViewModelState.Show(_vm, this, nameof(_vm.IsBusy));
            Page.WebView.Set(
                _vm.HasCriticalError ? null : _vm.WebAddress,
                _vm.OnLoadingProgressChanged,
                _vm.OnTitleChanged,
                _vm.OnPageLoadStarted,
                _vm.OnPageLoadFinished,
                _vm.OnPageLoadFailed);
        }

        public override void OnResume()
        {
            base.OnResume();
            if (_vm.HasCriticalError)
                ViewModelState.Show(_vm, this, nameof(_vm.CriticalError));
        }

        void HandleVMPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Page == null)
                return;
            if (e.PropertyName == nameof(WebDisplayVM.Title))
            {
                Title = _vm.Title;
                Page.NavBar.Title.Text = Title;
                return;
            }
            ViewModelState.Show(_vm, this, e.PropertyName);
        }

        public override void Dispose()
        {
            _vm.PropertyChanged -= HandleVMPropertyChanged;
            _vm.Dispose();
            base.Dispose();
        }
    }
}

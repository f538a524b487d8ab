/*
 * Turns a view model's property-change name into the matching presenter call, and replays current
 * state once a page exists. Show returns true only when a page is attached and the name is one of
 * the four it handles, so callers can treat any other name themselves. ShowCurrent goes through
 * Show and gives a critical error priority over busy.
 */
using Synotec.Common.Utils;
using Synotec.Mobile.ViewModels;

namespace Synotec.Mobile.Presenters
{
    /// <summary>
    /// Shows a view model's busy, alert, info and error state, as raised by name, on a presenter.
    /// </summary>
    internal static class ViewModelState
    {
        public static bool Show(IViewModel vm, IPagePresenter presenter, string propertyName)
        {
            // Without a page nothing can be shown, so the name is reported as unhandled.
            if (presenter.VPage == null)
                return false;
            switch (propertyName)
            {
                case nameof(IViewModel.IsBusy):
                    presenter.SetBusy(vm.IsBusy, vm.IsBusyMessage);
                    return true;
                case nameof(IViewModel.AlertMessage):
                    // A message without a value is still reported as handled but shows nothing.
                    if (vm.AlertMessage.HasValue())
                        presenter.ShowAlert(vm.AlertMessage);
                    return true;
                case nameof(IViewModel.InfoMessage):
                    if (vm.InfoMessage.HasValue())
                        presenter.ShowInfoMessage(vm.InfoMessage);
                    return true;
                case nameof(IViewModel.CriticalError):
                    if (vm.HasCriticalError)
                        presenter.ShowCriticalError(vm.CriticalError, null);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Repeats what the view model set before the page existed.
        /// </summary>
        public static void ShowCurrent(IViewModel vm, IPagePresenter presenter)
        {
            if (vm.HasCriticalError)
                Show(vm, presenter, nameof(IViewModel.CriticalError));
            else if (vm.IsBusy)
                Show(vm, presenter, nameof(IViewModel.IsBusy));
        }
    }
}

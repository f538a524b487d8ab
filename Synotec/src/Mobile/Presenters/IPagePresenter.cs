/*
 * Page presenter contract: set up through Initialise, then resize, resume, alert, busy-state and
 * navigation hooks; disposable.
 */
using System;

namespace Synotec.Mobile.Presenters
{
    public interface IPagePresenter : IDisposable
    {
        UI.VPage VPage { get; }
        UI.BackgroundWorker BgWorker { get; }
        bool IsReady { get; }
        /// <summary>
        /// reload defaults to false; the parameters array is untyped, so its contents depend on
        /// each implementer.
        /// </summary>
        void Initialise(object[] parameters, bool reload = false);
        void OnPageSizeChanged();
        void SetPageDimensions();
        void OnResume();

        void ShowAlert(string alertMessage);
        void ShowInfoMessage(string message, int duration = 3000);
        void ShowCriticalError(string message, Exception e);

        bool IsBusy { get; }
        /// <summary>
        /// Only isBusy is required; the message, force, cancel and lock arguments are optional,
        /// with lockId defaulting to 0.
        /// </summary>
        void SetBusy(bool isBusy, string busyMessage = null, bool forceUpdate = false, bool canBeUserCancelled = false, int lockId = 0);
        void AppendBusy(string appendMessage);

        Abstraction.IContext Context { get; set; }
        bool OnIncomingAppLink(string url);
        void OnBackPressed();
    }
}

/*
 * Base for page presenters that pairs a model of type M with a page view of type V and drives the
 * page's lifecycle. Initialise starts a fresh background worker, builds the model unless
 * reloading, then builds the page and resets the nav bar. OnResume later fills the nav bar and
 * reapplies the screen dimensions. SetBusy and its parallel overload share busy state (a lock id,
 * a counter and the original message), and that state decides when the loading indicator shows or
 * hides. Critical errors, including those raised on the background worker, are logged, shown in a
 * dialog and lead back to the previous page.
 */
#region

using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Common.Utils.Extensions;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Utils;
using Synotec.Mobile.UI;
using Synotec.Mobile.Models;
using Synotec.Mobile.Workers;
using ServiceStack.Text;
using Debug = Synotec.Mobile.Utils.Debug;
using Synotec.Common.ServiceModel;
using Synotec.Common.ServiceModel.Mobile;

#endregion

namespace Synotec.Mobile.Presenters
{
    public abstract class PagePresenterBase<M, V> : VirtualUI, IPagePresenter where M : class, new() where V : VPage, new()
    {
        #region UTILITY FUNCTIONS

        protected ScreenDesignButton _navLeft0;
        protected ScreenDesignButton _navLeft1;
        protected ScreenDesignButton _navRight0;
        protected ScreenDesignButton _navRight1;

        #endregion

        #region PRESENTER PROPERTIES AND METHODS

        #region INITIALISATION

        private bool _isReady;

        private bool _isBusy;
        /// <summary>
        /// Message from the last accepted SetBusy call. AppendBusy builds on this rather than on
        /// the current indicator text, so repeated appends replace each other instead of piling up.
        /// </summary>
        private string _busyOriginalMessage;
        /// <summary>
        /// Non-zero while a caller holds the spinner with a lock id; calls with any other id can't
        /// change it unless forced. It is reset to 0 whenever busy is cleared.
        /// </summary>
        private int _busyLockId;
        public M Model { get; protected set; } //core model - base on arguments in Open() and from services

        public V Page { get; protected set; } //UI target

        public VPage VPage => Page; //post casting of page
        
        /// <summary>
        /// Order matters: the page must exist before InitialiseNavBar touches VPage.NavBar. With
        /// reload set, the current Model is kept and parameters are ignored; only the worker, page
        /// and nav bar are rebuilt.
        /// </summary>
        public void Initialise(object[] parameters, bool reload = false)
        {
            InitialiseBgWorker();

            if (!reload)
            {
                InitialiseModel(parameters);
            }

            InitialisePage();
            InitialiseNavBar();
            VPage.UpdatePath(VPage);
        }

        protected abstract void InitialiseModel(object[] parameters);
        
        protected virtual void InitialisePage()
        {
            Page = new V();
            Page.SetBatcher();
            SetPageDimensions();
        }

        public void SetPageDimensions()
        {
            Page.Flex.SetBounds(D.ScreenWidth, D.ScreenHeight);
            Page.Flex.Padding = D.ScreenInsets;
        }

        public void OnPageSizeChanged()
        {
            AppConfig.Recorder?.RecordDeviceInfo();
            SetPageDimensions();
        }

        /// <summary>
        /// All four buttons start hidden, and each tap reaches NavBtnTapped with index 0 for
        /// LeftBtn0, 1 for LeftBtn1, 2 for RightBtn0 and 3 for RightBtn1. SetNavBar later replaces
        /// LeftBtn0's handler every time, and LeftBtn1's when CanShowForceSync is true.
        /// </summary>
        protected virtual void InitialiseNavBar()
        {
            VPage.NavBar.LeftBtn0.Visible = false;
            VPage.NavBar.LeftBtn1.Visible = false;
            VPage.NavBar.RightBtn0.Visible = false;
            VPage.NavBar.RightBtn1.Visible = false;

            VPage.NavBar.LeftBtn0.Tapped = () => NavBtnTapped(0);
            VPage.NavBar.LeftBtn1.Tapped = () => NavBtnTapped(1);
            VPage.NavBar.RightBtn0.Tapped = () => NavBtnTapped(2);
            VPage.NavBar.RightBtn1.Tapped = () => NavBtnTapped(3);

            VPage.NavBar.SyncStatusBanner.Tapped = SyncStatusBarTapped;
        }

        /// <summary>
        /// Overrides return false to keep LeftBtn1 out of the force-sync role in SetNavBar.
        /// </summary>
        protected virtual bool CanShowForceSync => true;
        
        /// <summary>
        /// Runs on every OnResume, so the visibility, icons and handlers set here are reapplied
        /// each time the page comes back. LeftBtn0 always becomes the back button.
        /// </summary>
        protected virtual void SetNavBar()
        {
            VPage.NavBar.LeftBtn0.Visible = true;
            VPage.NavBar.LeftBtn0.Icon = SystemIcon.Back.ToString();
            VPage.NavBar.LeftBtn0.Tapped = NavBackBtnTapped;

            if (CanShowForceSync)
            {
                VPage.NavBar.LeftBtn1.Visible = true;
                VPage.NavBar.LeftBtn1.Icon = AppConfig.DeviceInfo.LastConnectionIcon;
                VPage.NavBar.LeftBtn1.Tapped = () =>
                {
                    // The callback shows its result on whichever presenter is current when it
                    // runs, because navigation may have moved on by then. An empty result shows
                    // nothing.
                    AppConfig.Navigation.NavigateInteractionAsync(new ScreenDesignInteraction
                    {
                        InteractionType = InteractionType.ForceSync
                    }, string.Empty, r =>
                    {
                        if (r.HasValue()) AppConfig.Navigation?.CurrentPresenter?.ShowAlert(r);
                    });
                };
            }

            VPage.NavBar.Title.Text = Title;

            // When both buttons on one side show text or an icon, each gets a MaxWidth of .45. A
            // lone button keeps whatever MaxWidth it already had.
            if ((VPage.NavBar.LeftBtn0.Text.HasValue() || VPage.NavBar.LeftBtn0.Icon.HasValue())
                && (VPage.NavBar.LeftBtn1.Text.HasValue() || VPage.NavBar.LeftBtn1.Icon.HasValue()))
            {
                Page.NavBar.LeftBtn0.Flex.MaxWidth = .45f;
                Page.NavBar.LeftBtn1.Flex.MaxWidth = .45f;
            }

            if ((VPage.NavBar.RightBtn0.Text.HasValue() || VPage.NavBar.RightBtn0.Icon.HasValue())
                && (VPage.NavBar.RightBtn1.Text.HasValue() || VPage.NavBar.RightBtn1.Icon.HasValue()))
            {
                Page.NavBar.RightBtn0.Flex.MaxWidth = .45f;
                Page.NavBar.RightBtn1.Flex.MaxWidth = .45f;
            }

            SetSyncStatusBanner();
        }

        /// <summary>
        /// Setting Excluded hides the banner by default; overrides can show it instead.
        /// </summary>
        protected virtual void SetSyncStatusBanner()
        {
            VPage.NavBar.SyncStatusBanner.Excluded = true;
        }

        /// <summary>
        /// An expired session ends the resume before the page is touched. Otherwise the batcher and
        /// dimensions are reapplied and the nav bar is rebuilt.
        /// </summary>
        public virtual void OnResume()
        {
            if (AppConfig.Navigation.CheckSessionExpired())
            {
                return;
            }

            Page.SetBatcher();
            SetPageDimensions();
            SetNavBar();
        }

        #endregion

        public IContext Context { get; set; }

        public string Title { get; set; }


        #region Nav bar button actions

        protected virtual void NavBackBtnTapped()
        {
            AppConfig.Navigation.QueueGoBack();
        }

        protected virtual void NavBtnTapped(int btnIndex)
        {
            //NOTHING
        }

        /// <summary>
        /// Shows the spinner while updates are checked, then refreshes the banner text from
        /// GetSyncStatusMessage. Dispose sets Page to null, so a presenter closed during the check
        /// returns early and leaves its page alone.
        /// </summary>
        protected virtual void SyncStatusBarTapped()
        {
            SetBusy(true, T.CheckingForUpdates);
            TransferWorker.CheckForUpdates(
                () =>
                {
                    if (Page == null)
                    {
                        return;
                    }

                    SetBusy(false, null);
                    VPage.NavBar.SyncMessage.Text = GetSyncStatusMessage();
                    AppConfig.Recorder?.RecordAppState(true);
                    VPage.NavBar.UpdateUI();
                });
        }

        #endregion

        #region Busy handling

        /// <summary>
        /// Only the false-to-true change records a Ready wait event; setting true again records
        /// nothing.
        /// </summary>
        public bool IsReady
        {
            get => _isReady;
            protected set
            {
                //we are starting the presenter, see spinner
                if (!_isReady && value)
                {
                    AppConfig.Recorder?.RecordWaitForPresenterEvent(new WaitForPREventInfo(
                        WaitForPREventInfo.WaitType.Ready,
                        GetType()));
                }
                _isReady = value;

            }
        }

        /// <summary>
        /// Only a true-to-false change records a Busy wait event, the reverse of IsReady.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (_isBusy && !value)
                {
                    AppConfig.Recorder?.RecordWaitForPresenterEvent(new WaitForPREventInfo(
                        WaitForPREventInfo.WaitType.Busy,
                        GetType()));
                }
                _isBusy = value;
            }
        }

        private readonly object _busyLock = new object();

        /// <summary>
        /// Number of outstanding parallel busy calls, changed only under _busyLock.
        /// </summary>
        private int _busyCounter = 0;

        /// <summary>
        /// Acts only when the busy state or the message changes, or when forced. A critical error
        /// forces every call. A held lock id blocks other ids: after SetBusy(true, "Saving",
        /// lockId: 5), a plain SetBusy(false) leaves the spinner up, while SetBusy(false, null,
        /// lockId: 5) dismisses it and frees the lock. Calls with lockId 0 never take a lock.
        /// </summary>
        public void SetBusy(bool isBusy, string busyMessage = null, bool forceUpdate = false, bool canBeUserCancelled = false, int lockId = 0)
        {
            var doForceUpdate = forceUpdate || HasCriticalError;

            // We have to update busy if first time calling
            if ((IsBusy != isBusy ||
                 VPage?.LoadingIndicator.Message != busyMessage)
                || doForceUpdate)
            {
                // Without a page nothing is recorded, not even IsBusy or the lock id.
                if (VPage == null)
                    return;

                if(!doForceUpdate)
                {
                    if (_busyLockId > 0 && (_busyLockId != lockId))
                    {
                        return;
                    }
                }
                _busyLockId = lockId;
                _busyOriginalMessage = busyMessage;

                IsBusy = isBusy;
                if (!IsBusy)
                {
                    _busyLockId = 0;
                    VPage.LoadingIndicator.Dismiss();
                    return;
                }

                // During a critical error IsBusy is still set, but the spinner and dialog handling
                // below are skipped, so the error dialog stays up.
                if(HasCriticalError)
                {
                    return;
                }

                // An open dialog is closed before the spinner appears.
                if (VPage.Dialog.IsShowing)
                {
                    VPage.Dialog.Dismiss();
                }

                VPage.LoadingIndicator.Message = busyMessage;
                VPage.LoadingIndicator.Show();
            }

        }

        /// <summary>
        /// Parallel callers share _busyCounter. Two busy calls raise it to 2. The first idle call
        /// drops it to 1 and leaves the spinner alone, and the second drops it to 0 and dismisses
        /// the spinner.
        /// </summary>
        public void SetBusy(bool isBusy, string busyMessage, bool isParallel)
        {
            if (!isParallel)
            {
                SetBusy(isBusy, busyMessage);
            }

            lock(_busyLock)
            {
                if(isBusy)
                {
                    _busyCounter++;
                }
                else
                {
                    _busyCounter--;
                }
            }

            // Read outside the lock. A busy call always updates the spinner; an idle call does so
            // only once the count drops to zero.
            if (isBusy || _busyCounter <= 0)
                SetBusy(isBusy, busyMessage);
        }

        /// <summary>
        /// Does nothing while not busy. The text is always the last accepted busy message plus the
        /// new suffix.
        /// </summary>
        public void AppendBusy(string appendMessage)
        {
            if (!IsBusy) return;
            VPage.LoadingIndicator.Message = _busyOriginalMessage + appendMessage;
            VPage.LoadingIndicator.UpdateUI();
        }

        #endregion

        #region Alert Toasts

        /// <summary>
        /// Any toast already showing is dismissed first. Error alerts use a duration of 4000,
        /// against the 3000 default of ShowInfoMessage.
        /// </summary>
        public void ShowAlert(string alertMessage)
        {
            if (VPage.Toast.IsShowing)
                VPage.Toast.Dismiss();

            VPage.Toast.Message = alertMessage;
            VPage.Toast.BgColor = S.Color_TextValidation; //red
            VPage.Toast.FontColor = "#FFFFFF";
            VPage.Toast.Duration = 4000;
            VPage.Toast.Show();
        }

        public void ShowInfoMessage(string message, int duration = 3000)
        {
            if (VPage.Toast.IsShowing)
                VPage.Toast.Dismiss();

            VPage.Toast.Message = message;
            VPage.Toast.BgColor = S.Color_TextDark;
            VPage.Toast.FontColor = "#FFFFFF";
            VPage.Toast.Duration = duration;
            VPage.Toast.Show();
        }

        #endregion

        #region Error and Exit handling

        public IPagePresenter PrevPresenter { get; set; }

        public bool IsExiting { get; set; }

        protected void SetExit()
        {
            IsExiting = true;
            AppConfig.Navigation.QueueGoBack();
        }

        public bool HasCriticalError { get; set; }

        /// <summary>
        /// Logs the exception when there is one, otherwise the message. It then passes the text
        /// through the mention-stripping extension and cuts it to at most 120 characters, so a
        /// 300-character message keeps its first 120. Busy is cleared before the dialog opens.
        /// </summary>
        public void ShowCriticalError(string message, Exception e)
        {
            if(e != null)
                AppConfig.Logger.Error(e);
            else
                AppConfig.Logger.Error(message);

            message = message.StripSynotecMentions();
            message = message.SubstringSafe(0, Math.Min(message.Length, 120));
            
            SetBusy(false, null);
            ShowCriticalError(message);
        }

        /// <summary>
        /// The error dialog replaces any open dialog. Its single OK option queues a back
        /// navigation.
        /// </summary>
        private void ShowCriticalError(string message)
        {
            if (VPage.Dialog.IsShowing)
            {
                VPage.Dialog.Dismiss();
            }

            VPage.Dialog.Title = T.ErrorOccurred;
            VPage.Dialog.Message = message;
            VPage.Dialog.Option1 = T.Ok;

            VPage.Dialog.OptionSelected = o =>
            {
                AppConfig.Navigation.QueueGoBack();
            };

            VPage.Dialog.Show();
        }

        #endregion

        public virtual bool OnIncomingAppLink(string url)
        {
            return false;
        }

        public void OnBackPressed()
        {
            NavBackBtnTapped();
        }

        /// <summary>
        /// Returns a count only when at least one pending item is more than 1 hour and less than
        /// 168 hours (7 days) old. Form entries, task updates and file-upload transfers are checked
        /// first, then the next upload files by creation time. On a match the result is the full
        /// total from GetPendingUploadsCountInner, including items outside that window. For
        /// example, a lone entry made 10 minutes ago gives 0, and once it is an hour old it gives
        /// the total.
        /// </summary>
        protected int GetPendingUploadsCount()
        {
            var from = CoreTime.UtcNow.AddHours(-168);
            var to = CoreTime.UtcNow.AddHours(-1);

            if (Transfer.Get(TransferType.FormEntry).Any(t =>
                t.TransferCreated > from && t.TransferCreated < to))
            {
                return GetPendingUploadsCountInner();
            }

            if (Transfer.Get(TransferType.TaskUpdate).Any(t =>
                t.TransferCreated > from && t.TransferCreated < to))
            {
                return GetPendingUploadsCountInner();
            }

            if (Transfer.Get(TransferType.FormEntryFileUp).Any(t =>
                t.TransferCreated > from && t.TransferCreated < to))
            {
                return GetPendingUploadsCountInner();
            }

            var paths = FileUploader.GetNextUploadFilePaths();
            if (paths != null && paths.Any(p =>
            {
                var dateTime = File.GetCreationTimeUtc(p);
                if (dateTime.Year == 1601) return false; //no value
                return dateTime > from && dateTime < to;
            }))
            {
                return GetPendingUploadsCountInner();
            }

            return 0;
        }

        /// <summary>
        /// Sum of the four pending sources; a null list counts as 0.
        /// </summary>
        private int GetPendingUploadsCountInner()
        {
            var entriesCount = Transfer.Get(TransferType.FormEntry)?.Count ?? 0;
            var tasksCount = Transfer.Get(TransferType.TaskUpdate)?.Count ?? 0;
            var filesCount = FileUploader.GetPendingUploadFiles()?.Count ?? 0;
            var filesCsCount = Transfer.Get(TransferType.FormEntryFileUp)?.Count ?? 0;

            return entriesCount + tasksCount + filesCount + filesCsCount;
        }

        /// <summary>
        /// Returns empty when nothing counts as pending or when anything throws. The resource text
        /// may contain a "[singular|plural]" block: with "[item|items]" and 1 pending it becomes
        /// "item", and with 3 pending it becomes "items". The count is then inserted with
        /// FormatWith, and the result is wrapped in ⓘ marks.
        /// </summary>
        public string GetSyncStatusMessage()
        {
            try
            {
                var pendingUploads = GetPendingUploadsCount();

                if (pendingUploads == 0)
                {
                    return string.Empty;
                }

                var syncMessage = AppStrings.Current.PendingUploadsTap;

                // The lazy groups pick the first bracket pair that contains a bar. Replace then
                // swaps every identical copy of that block.
                var quantityRegex = new Regex(@"\[(.+?\|.+?)\]");
                var match = quantityRegex.Match(syncMessage);
                if (match.Value.HasValue())
                {
                    var singlePlurals = match.Groups[1]?.Value?.Split('|');
                    syncMessage = syncMessage.Replace(match?.Value, pendingUploads == 1 ? singlePlurals[0] : singlePlurals[1]);
                }

                syncMessage = "ⓘ " + syncMessage.FormatWith(pendingUploads) + " ⓘ";
                return syncMessage;
            }
            catch(Exception e)
            {
                AppConfig.Logger.Error("ScreenViewModelBase.GetSyncStatusMessage", e);
                return string.Empty;
            }
        }

        #endregion

        #region BACKGROUND WORKER

        public BackgroundWorker BgWorker { get; private set; }

        /// <summary>
        /// Each Initialise disposes any previous worker and starts a new one named after the
        /// concrete presenter type. Worker exceptions become critical errors. The finish hook is
        /// attached only if a recorder exists at this moment.
        /// </summary>
        private void InitialiseBgWorker()
        {
            BgWorker?.Dispose();
            BgWorker = new BackgroundWorker($"BgWorker({GetType().Name})")
            {
                OnException = e =>
                {
                    ShowCriticalError(e.Message, e);
                }
            };

            if (AppConfig.Recorder != null)
            {
                BgWorker.OnFinishProcessing = () =>
                {
                    AppConfig.Recorder?.RecordWaitForPresenterEvent(new WaitForPREventInfo
                        (WaitForPREventInfo.WaitType.Background, GetType()));
                };
            }

            BgWorker.Start();
        }

        /// <summary>
        /// Page is nulled after disposal, which the SyncStatusBarTapped callback checks for.
        /// base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            BgWorker?.Dispose();
            BgWorker = null;
            Page?.Dispose();
            Page = null;

            Context = null;
            Model = null;

            base.Dispose();
        }

        #endregion
    }
}

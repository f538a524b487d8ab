using System;
using System.ComponentModel;
using System.Linq;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.UI;
using Synotec.Mobile.ViewModels.FormWidgets;

namespace Synotec.Mobile.ViewModels
{
    /// <summary>
    /// Base of the view models: state the native views bind to by property name (raised through
    /// PropertyChanged), busy/alert/info messages, the title bar and the shared dialog.
    /// </summary>
    public abstract class ViewModelBase<T> : IViewModel where T : class
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual T Model { get; protected set; }

        public IContext Context { get; set; }

        public virtual void Initialise(object[] parameters)
        {
        }

        /// <summary>
        /// Refreshes the title bar and every bound property when the screen comes back.
        /// </summary>
        public virtual void OnResume()
        {
            SetTitleUI();
            RaiseAllBindPropertiesChanged();
        }

        public virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises every bindable property: the title, the messages and all "prefix_Member" ones.
        /// </summary>
        public void RaiseAllBindPropertiesChanged()
        {
            foreach (var name in GetType().GetProperties()
                         .Select(p => p.Name)
                         .Where(n => n.Contains('_') || n == nameof(Title) || n == nameof(IsBusy)))
                RaisePropertyChanged(name);
        }

        #region Messages and busy state

        public string CriticalError { get; private set; }

        public bool HasCriticalError => CriticalError.HasValue();

        public bool IsBusyCanBeCancelledByUser { get; set; }

        public bool IsBusy { get; private set; }

        public string IsBusyMessage { get; private set; }

        public string AlertMessage { get; private set; }

        public string InfoMessage { get; private set; }

        public bool HideMessageOnRefresh { get; private set; }

        public virtual void SetAlert(string alertMessage, bool hideOnRefresh = true)
        {
            AlertMessage = alertMessage;
            HideMessageOnRefresh = hideOnRefresh;
            RaisePropertyChanged(nameof(AlertMessage));
        }

        public void SetInfoMessage(string message, bool hideOnRefresh = true)
        {
            InfoMessage = message;
            HideMessageOnRefresh = hideOnRefresh;
            RaisePropertyChanged(nameof(InfoMessage));
        }

        /// <summary>
        /// Logs the error and keeps it (without vendor mentions) for the view to show; the busy
        /// state is cleared.
        /// </summary>
        public void SetCriticalError(string message, Exception e = null)
        {
            if (e != null)
                AppConfig.Logger.Error(e);
            else
                AppConfig.Logger.Error(message);

            SetBusy(false, null, true);
            CriticalError = message.StripSynotecMentions();
            RaisePropertyChanged(nameof(CriticalError));
        }

        /// <summary>
        /// Raises IsBusy only on a change of state or message, unless forceNPC.
        /// </summary>
        public void SetBusy(bool isBusy, string busyMessage = null, bool forceNPC = false, bool canBeUserCancelled = false)
        {
            if (!forceNPC && IsBusy == isBusy && IsBusyMessage == busyMessage)
                return;

            IsBusyCanBeCancelledByUser = canBeUserCancelled;
            IsBusyMessage = busyMessage;
            IsBusy = isBusy;
            RaisePropertyChanged(nameof(IsBusyMessage));
            RaisePropertyChanged(nameof(IsBusy));
        }

        string _busyOriginalMessage;

        /// <summary>
        /// Appends to the message the busy state was set with; repeated calls replace the suffix.
        /// </summary>
        public void UpdateBusy(string appendMessage)
        {
            if (!IsBusy)
                return;
            if (_busyOriginalMessage == null || !(IsBusyMessage ?? string.Empty).StartsWith(_busyOriginalMessage))
                _busyOriginalMessage = IsBusyMessage ?? string.Empty;
            IsBusyMessage = _busyOriginalMessage + appendMessage;
            RaisePropertyChanged(nameof(IsBusyMessage));
        }

        /// <summary>
        /// Closes the screen.
        /// </summary>
        protected void SetExit()
        {
            AppConfig.Navigation.QueueGoBack();
        }

        #endregion

        #region Title bar

        string _title;

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public UIElementConfig TitleBackBtn { get; set; }
        public UIElementConfig TitleLeftBtn0 { get; set; }
        public UIElementConfig TitleRightBtn0 { get; set; }
        public UIElementConfig TitleRightBtn1 { get; set; }

        /// <summary>
        /// Starts from a back button alone; subclasses add theirs after calling this.
        /// </summary>
        protected virtual void SetTitleUI()
        {
            TitleBackBtn = new UIElementConfig { Thumb_Icon = SystemIcon.Back.ToString(), Index = -1 };
            TitleLeftBtn0 = TitleRightBtn0 = TitleRightBtn1 = null;
        }

        public virtual void TitleBackBtn_Execute()
        {
            AppConfig.Navigation.QueueGoBack();
        }

        public virtual void TitleBtn_Execute(int btnIndex)
        {
        }

        #endregion

        #region Dialog

        public bool Dialog_Visible { get; set; }
        public string Dialog_Title { get; set; }
        public string Dialog_Message { get; set; }
        public bool Dialog_IsInput { get; set; }
        public bool Dialog_IsNumeric { get; set; }
        public int Dialog_MaxInputLength { get; set; }
        public string Dialog_TextInit { get; set; }
        public string Dialog_TextHint { get; set; }
        public StringFormat Dialog_InputFormat { get; set; }
        public bool Dialog_DisablePredictiveSpelling { get; set; }
        public string Dialog_Option1 { get; set; }
        public string Dialog_Option2 { get; set; }
        public string Dialog_Option3 { get; set; }
        public Action<int, string> Dialog_OnExecute { get; set; }

        public void ShowDialog()
        {
            Dialog_Visible = true;
            RaisePropertyChanged(nameof(Dialog_Visible));
        }

        /// <summary>
        /// The view reports the chosen option (and typed text); the dialog closes first.
        /// </summary>
        public void Dialog_Execute(int optionIndex, string txt)
        {
            Dialog_Visible = false;
            RaisePropertyChanged(nameof(Dialog_Visible));
            Dialog_OnExecute?.Invoke(optionIndex, txt);
        }

        #endregion

        public virtual bool OnIncomingAppLink(string url)
        {
            return false;
        }

        public virtual void Dispose()
        {
            PropertyChanged = null;
            Dialog_OnExecute = null;
            Context = null;
        }
    }
}

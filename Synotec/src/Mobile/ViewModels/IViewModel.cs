/*
 * View model contract that combines property-change notification and disposal with lifecycle calls
 * (Initialise with an object array, then OnResume), busy and message state, title bar buttons, and
 * a dialog described by the Dialog_* properties.
 */
using System;
using System.ComponentModel;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.UI;
using Synotec.Mobile.ViewModels.FormWidgets;

namespace Synotec.Mobile.ViewModels
{
    public interface IViewModel : INotifyPropertyChanged, IDisposable
    {
        void Initialise(object[] parameters);
        void OnResume();
        void RaiseAllBindPropertiesChanged();

        string CriticalError { get; }
        bool HasCriticalError { get; }
        bool IsBusyCanBeCancelledByUser { get; set; }
        bool IsBusy { get; }
        string IsBusyMessage { get; }
        string AlertMessage { get; }
        string InfoMessage { get; }
        string Title { get; }

        UIElementConfig TitleBackBtn { get; }
        void TitleBackBtn_Execute();
        UIElementConfig TitleLeftBtn0 { get; }
        UIElementConfig TitleRightBtn0 { get; }
        UIElementConfig TitleRightBtn1 { get; }
        /// <summary>
        /// One handler serves all the title buttons and is told which one through btnIndex.
        /// </summary>
        void TitleBtn_Execute(int btnIndex);

        /// <summary>
        /// Both message setters default hideOnRefresh to true.
        /// </summary>
        void SetAlert(string alertMessage, bool hideOnRefresh = true);
        void SetInfoMessage(string message, bool hideOnRefresh = true);
        bool HideMessageOnRefresh { get; }
        /// <summary>
        /// Only isBusy is required; the message, forced notification and user cancellation are
        /// optional and off by default.
        /// </summary>
        void SetBusy(bool isBusy, string busyMessage = null, bool forceNPC = false, bool canBeUserCancelled = false);
        void UpdateBusy(string appendMessage);

        IContext Context { get; set; }

        string Dialog_Title { get; set; }
        string Dialog_Message { get; set; }
        bool Dialog_IsInput { get; set; }
        bool Dialog_IsNumeric { get; set; }
        int Dialog_MaxInputLength { get; set; }
        string Dialog_TextInit { get; set; }
        string Dialog_TextHint { get; set; }
        StringFormat Dialog_InputFormat { get; set; }
        bool Dialog_DisablePredictiveSpelling { get; set; }
        string Dialog_Option1 { get; set; }
        string Dialog_Option2 { get; set; }
        string Dialog_Option3 { get; set; }
        void Dialog_Execute(int optionIndex, string txt);
        /// <summary>
        /// It has the same (int, string) shape as the parameters of Dialog_Execute.
        /// </summary>
        Action<int, string> Dialog_OnExecute { get; set; }
        void ShowDialog();

        bool OnIncomingAppLink(string url);
    }
}

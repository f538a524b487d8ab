/*
 * Drives a form question whose answer is read from, or written to, an NFC tag through
 * AppConfig.DeviceInfo. A read registers captured, timed-out and cancelled callbacks and then
 * starts the read, filtered by the element's mimeType attribute. A write first evaluates the
 * formulaValue attribute and then starts the write. Completion goes through HandleNFCCaptured or
 * HandleNFCTimeout, which unregister the callbacks, reset IsWaitingForData and _isWriting, and
 * clear the parent's busy state. A successful read becomes Answer_Text, is saved to the parent
 * form, and fires the question's first interaction after a delay.
 */
using Synotec.Common;
using Synotec.Common.DataModel;
using Synotec.Common.DataService.Responses;
using Synotec.Mobile.Models.Access;
using Synotec.Mobile.ViewModels.Screens;
using Synotec.Mobile.ViewModels.Widgets;
using Synotec.Mobile.Workers;
using NRosa.Form.Api;
using NRosa.Core.Model.Data;
using NRosa.Formmanager.View;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Linq;
using Synotec.Mobile.UI;
using Synotec.Mobile.Abstraction;
using NRosa.Core.Model;
using Synotec.Mobile.Models;
using Synotec.Mobile.Models.Configuration;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
    public class NFCWidgetVM : BinaryWidgetVM
    {
        /// <summary>
        /// Delay in milliseconds passed to HandleInteraction after a successful read.
        /// </summary>
        private const int ON_READ_INTERACTION_DELAY_MS = 1250;

        /// <summary>
        /// Timeout in seconds passed to ReadNFC and WriteNFC, and formatted into the timeout alert:
        /// 60 on iOS, 10 on every other OS.
        /// </summary>
        private readonly int NFCTimeoutSeconds = (AppConfig.DeviceInfo.OS == Common.DeviceOS.IOS) ? 60 : 10;

        /// <summary>
        /// The clear button needs a model that is not read-only and a non-empty answer.
        /// </summary>
        public override bool Clear_Visible { get { return Model != null && !Model.IsReadOnly && Common.Utils.SharedUtils.HasValue(Answer_Text); } }

        private string _AnswerText;

        public NFCWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent)
        {
            ReadTag_Command = new DelegateCommand(ReadTag_Execute);
            WriteTag_Command = new DelegateCommand(WriteTag_Execute);

            // Starts from the stored answer so a previously read value shows when the question is
            // revisited.
            Answer_Text = Model.AnswerText;

            IsWaitingForData = false;
        }

        #region nfc attributes

        /// <summary>
        /// Returns an empty string when the element has no mimeType attribute.
        /// </summary>
        public string MimeType { get { return (Model.FormElement.Attributes.ContainsKey("mimeType")) ? Model.FormElement.Attributes["mimeType"] : string.Empty; } }

        public string RecordKey
        {
            get
            {
                if (!Model.FormElement.Attributes.ContainsKey("recordKey"))
                    return string.Empty;

                var v = Model.FormElement.Attributes["recordKey"];
                // "All" is treated like a missing key, so a multi-record read falls through to
                // listing every record.
                return (v == "All") ? string.Empty : v;
            }
        }

        public string FormulaValue { get { return (Model.FormElement.Attributes.ContainsKey("formulaValue")) ? Model.FormElement.Attributes["formulaValue"] : string.Empty; } }

        public bool LockOnWrite
        {
            get
            {
                var v = false;
                // TryParse leaves v false for a value that does not parse, so anything other than
                // a boolean string means no lock.
                if (Model.FormElement.Attributes.ContainsKey("lockOnWrite"))
                    bool.TryParse(Model.FormElement.Attributes["lockOnWrite"], out v);
                return v;
            }
        }

        public bool isInline { get { return Model.FormElement.GetAttributeValue("readMode") == "inline"; } }
        #endregion

        #region Data
        public string Answer_Text
        {
            get { return _AnswerText; }
            set
            {
                if (_AnswerText != value)
                {
                    _AnswerText = value;
                    // Answer_Visible is derived from the text, so it is notified together with the
                    // text and both button labels.
                    RaisePropertyChanged("Answer_Text");
                    RaisePropertyChanged("Answer_Visible");
                    RaisePropertyChanged("ReadTag_Text");
                    RaisePropertyChanged("WriteTag_Text");
                }
            }
        }

        /// <summary>
        /// An inline read is offered only while the question is visible, editable and still has no
        /// answer.
        /// </summary>
        public bool ReadInline { get { return isInline && IsVisible && !IsReadOnly && !Answer_Visible; } }

        public bool Answer_Visible { get { return !string.IsNullOrEmpty(_AnswerText); } }
        #endregion

        #region DataHint

        public virtual string Answer_Hint
        {
            get
            {
                if (Model.IsReadOnly)
                    return string.Empty;
                if (!string.IsNullOrEmpty(Model.PlaceholderText))
                    return Model.PlaceholderText;

                return string.Empty;
            }
        }

        #endregion

        #region read
        public DelegateCommand ReadTag_Command { get; protected set; }

        public string ReadTag_Text { get { return (DisplayHorizontal) ? AppStrings.Current.Read : AppStrings.Current.ReadTag; } }
        public bool ReadTag_Visible { get { return !Model.IsReadOnly; } }
        #endregion

        #region read execute
        public void ReadTag_Execute(object parameter)
        {
            try
            {
                IsWaitingForData = true;

                // On iOS no busy overlay is shown for a read; on other systems the parent shows
                // the AccessingNFC message.
                if (AppConfig.DeviceInfo.OS != Common.DeviceOS.IOS)
                {
                    ParentVM.SetBusy(true, AppStrings.Current.AccessingNFC);
                }

                // All three callbacks are registered before the read starts, and every handler
                // clears all three again, so a result can arrive only once per read.
                AppConfig.DeviceInfo.SetNFCCaptured(HandleNFCCaptured);
                AppConfig.DeviceInfo.SetNFCTimedOut(HandleNFCTimeout);
                AppConfig.DeviceInfo.SetNFCCancelled(HandleNFCCancelled);

                // HandleNFCTimeout is also passed directly to ReadNFC, alongside the registered
                // timeout callback.
                AppConfig.DeviceInfo.ReadNFC(ParentVM.Context, MimeType, HandleNFCTimeout, NFCTimeoutSeconds);
            }
            catch (Exception)
            {
                // If registering or starting the read throws, waiting and busy state are reset and
                // a generic NFC error is shown.
                IsWaitingForData = false;
                ParentVM.SetBusy(false);
                SetAlert(AppStrings.Current.NFCError, true);
            }
        }

        /// <summary>
        /// Also serves as the failure path for empty reads from HandleNFCCaptured. The alert
        /// includes the timeout, for example 10 seconds on Android.
        /// </summary>
        private void HandleNFCTimeout()
        {
            IsWaitingForData = false;
            AppConfig.DeviceInfo.ClearNFCCaptured();
            AppConfig.DeviceInfo.ClearNFCTimedOut();
            AppConfig.DeviceInfo.ClearNFCCancelled();
            _isWriting = false;

            ParentVM.SetAlert(string.Format(AppStrings.Current.NFCTimeout, NFCTimeoutSeconds), true);
            ParentVM.SetBusy(false);
        }

        /// <summary>
        /// Cancellation only resets state: it shows no alert and does not touch the busy indicator.
        /// </summary>
        private void HandleNFCCancelled()
        {
            IsWaitingForData = false;
            AppConfig.DeviceInfo.ClearNFCCaptured();
            AppConfig.DeviceInfo.ClearNFCTimedOut();
            AppConfig.DeviceInfo.ClearNFCCancelled();
            _isWriting = false;
        }

        /// <summary>
        /// errorOverride forces the failure branch even when records were delivered.
        /// </summary>
        private void HandleNFCCaptured(Dictionary<string, string> nfcRecords, bool errorOverride = false)
        {
            var validAnswerSet = false;

            IsWaitingForData = false;

            AppConfig.DeviceInfo.ClearNFCCaptured();
            AppConfig.DeviceInfo.ClearNFCTimedOut();
            AppConfig.DeviceInfo.ClearNFCCancelled();

            // An empty or null result counts as success after a write, but as a timeout after a
            // read or when errorOverride is set.
            if (errorOverride || nfcRecords == null || nfcRecords.Count == 0)
            {
                if (_isWriting && !errorOverride)
                {
                    SetInfoMessage(AppStrings.Current.NFCWriteSuccess, true);
                }
                else
                {
                    HandleNFCTimeout();
                }
            }
            else if (nfcRecords.ContainsKey("Error"))
            {
                // A record keyed "Error" carries a message from the device layer, which is shown
                // instead of an answer.
                SetAlert(nfcRecords["Error"], true);
            }
            else
            {
                // Example: {serial: A1} gives "A1". With RecordKey "serial", {serial: A1, type: B}
                // gives "A1", and a missing key gives an empty answer. With no RecordKey, the loop
                // builds "\nserial: A1\ntype: B", and Substring(1) drops the leading newline.
                if (nfcRecords.Count == 1)
                {
                    Answer_Text = nfcRecords.First().Value;
                }
                else if (!string.IsNullOrEmpty(RecordKey))
                {
                    Answer_Text = (nfcRecords.ContainsKey(RecordKey)) ? nfcRecords[RecordKey] : string.Empty;
                }
                else
                {
                    Answer_Text = string.Empty;
                    foreach (var item in nfcRecords)
                    {
                        Answer_Text += "\n" + item.Key + ": " + item.Value;
                    }
                    Answer_Text = Answer_Text.Substring(1);
                }

                // IgnoreDataChange is set only while the save runs, so code that checks it can
                // tell the change came from this widget.
                IgnoreDataChange = true;
                // GetAnswer returns null for an empty text, so a missing record key saves an empty
                // answer.
                ParentVM.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline);
                IgnoreDataChange = false;
                validAnswerSet = true;
            }

            // Reached on every branch, so the busy indicator is cleared even after an error
            // record.
            _isWriting = false;
            ParentVM.SetBusy(false);

            // The first interaction runs only when a record actually produced an answer, and it is
            // delayed by ON_READ_INTERACTION_DELAY_MS.
            if (validAnswerSet && Model?.Interactions != null && Model?.Interactions[0] != null)
            {
                ParentVM.HandleInteraction(Model.Interactions[0], Model.FormIndex, null, ON_READ_INTERACTION_DELAY_MS);
            }
        }

        #endregion

        #region write
        /// <summary>
        /// Writing requires an editable question and a formula to produce the written value.
        /// </summary>
        public bool WriteTag_Visible { get { return !Model.IsReadOnly && !string.IsNullOrEmpty(FormulaValue); } }
        public DelegateCommand WriteTag_Command { get; protected set; }

        public string WriteTag_Text { get { return (DisplayHorizontal) ? AppStrings.Current.Write : AppStrings.Current.WriteTag; } }
        #endregion

        #region write execute
        public void WriteTag_Execute(object parameter)
        {
            var writeValue = string.Empty;

            try
            {
                // The formula is evaluated before any NFC call, so a formula failure shows
                // FormulaError and never starts a write.
                writeValue = Model.EvalFormula(FormulaValue);
            }
            catch
            {
                SetAlert(AppStrings.Current.FormulaError, true);
                return;
            }

            try
            {
                IsWaitingForData = true;
                // Unlike a read, a write shows the busy overlay on every OS. Only the captured
                // callback is registered; the timeout handler is passed as an argument.
                ParentVM.SetBusy(true, AppStrings.Current.AccessingNFC);

                // Makes HandleNFCCaptured treat an empty result as a successful write.
                _isWriting = true;

                AppConfig.DeviceInfo.SetNFCCaptured(HandleNFCCaptured);
                AppConfig.DeviceInfo.WriteNFC(ParentVM.Context, MimeType, writeValue, LockOnWrite, HandleNFCTimeout, NFCTimeoutSeconds);
            }
            catch (Exception)
            {
                IsWaitingForData = false;
                ParentVM.SetBusy(false);
                _isWriting = false;
                SetAlert(AppStrings.Current.NFCError, true);
            }
        }
        #endregion

        public override void ClearAnswer()
        {
            // The text is cleared before the base call so that GetAnswer returns null and an empty
            // answer is saved.
            Answer_Text = null;
            base.ClearAnswer();
        }

        public override void RefreshWidget(FormElementStateChange changeFlag)
        {
            base.RefreshWidget(changeFlag);

            // An answer change can flip Clear_Visible, and an enabled change can flip both button
            // visibilities.
            if (changeFlag == FormElementStateChange.Answer)
            {
                RaisePropertyChanged("Clear_Visible");
            }
            else if (changeFlag == FormElementStateChange.Enabled)
            {
                RaisePropertyChanged("ReadTag_Visible");
                RaisePropertyChanged("WriteTag_Visible");
            }
        }

        /// <summary>
        /// True from the start of WriteTag_Execute until a completion handler or the write's catch
        /// block resets it.
        /// </summary>
        private bool _isWriting;

        public override IAnswerData GetAnswer()
        {
            // An empty text yields a null answer rather than an empty StringData.
            return (!string.IsNullOrEmpty(Answer_Text)) ? new StringData(Answer_Text) : null;
        }
    }
}

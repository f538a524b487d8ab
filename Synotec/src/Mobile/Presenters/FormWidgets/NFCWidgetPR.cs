/*
 * Presents an NFC question with read and write buttons and a result label. Tapping a button marks
 * the form busy, installs HandleNFCCaptured and HandleNFCTimeout on the device layer (plus
 * HandleNFCNotEnabled for reads), then starts the operation with a 10 second timeout. Each handler
 * detaches the device callbacks. A successful read turns the tag's records into _answerText, saves
 * it as a string answer and can trigger the prompt's first interaction. Element attributes supply
 * the MIME type, record key, write formula and lock flag.
 */
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.UI;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    public class NFCWidgetPR : BinaryWidgetPR<NFCVWidget>
    {
        /// <summary>
        /// Delay handed to the parent when running the interaction after a successful read.
        /// </summary>
        private const int ON_READ_INTERACTION_DELAY_MS = 1250;
        private const int NFCTimeoutSeconds = 10;

        /// <summary>
        /// Holds the displayed and saved value, starting from the prompt's stored answer text.
        /// </summary>
        String _answerText;

        /// <summary>
        /// True only while a write is in progress; HandleNFCCaptured uses it to treat an empty
        /// record set as a successful write instead of an error.
        /// </summary>
        bool _isWriting;

        public NFCWidgetPR(FormEntryPrompt model, FormPR parent) : base(model, parent)
        {
            _answerText = Model.AnswerText;
            IsWaitingForData = false;
        }

        protected override void InitialiseView()
        {
            // Read-only prompts hide and disable both buttons. The write button is also hidden on
            // iOS or when no formula is configured, and the result label shows only once
            // _answerText is non-empty.
            base.InitialiseView();

            // instantiate a component container..
            VView.CreateLayout(DisplayHorizontal);

            // add read tag button..
            VView.ReadTagBtn.Set(
                visibleFn: _ => !Model.IsReadOnly,
                enabledFn: _ => !Model.IsReadOnly,
                size: ButtonSize, 
                tapped: ReadTagTapped);
            // add write tag button..
            VView.WriteTagBtn.Set(
                visibleFn: _ => VirtualUI.D.OS != Common.DeviceOS.IOS && !Model.IsReadOnly && !String.IsNullOrEmpty(FormulaValue),
                enabledFn: _ => !Model.IsReadOnly,
                size: ButtonSize, 
                tapped: WriteTagTapped);
            // add the value label..
            VView.Result.Set(
                textFn: _ => _answerText,
                visibleFn: _ => !String.IsNullOrEmpty(_answerText));
        }

        // this is the mimeType that we're searching for..
        public String MimeType
        {
            get
            {
                // A missing attribute gives an empty MIME type, which is passed unchanged to the
                // device read and write.
                if (Model.FormElement.Attributes.ContainsKey("mimeType"))
                {
                    return Model.FormElement.Attributes["mimeType"];
                }
                return String.Empty;
            }
        }
        // this is the recordKey that we're searching for..
        public String RecordKey
        {
            get
            {
                if (Model.FormElement.Attributes.ContainsKey("recordKey"))
                {
                    String recordKey = Model.FormElement.Attributes["recordKey"];
                    // The value All maps to empty, which HandleNFCCaptured treats as concatenating
                    // every record on a multi-record tag.
                    return (recordKey == "All" ? String.Empty : recordKey);
                }
                return String.Empty;
            }
        }
        // this is the formula that we should write..
        public String FormulaValue
        {
            get
            {
                if (Model.FormElement.Attributes.ContainsKey("formulaValue"))
                {
                    return Model.FormElement.Attributes["formulaValue"];
                }
                return String.Empty;
            }
        }
        // lock the tag..
        public bool LockOnWrite
        {
            get
            {
                bool lockTag = false;
                if (Model.FormElement.Attributes.ContainsKey("lockOnWrite"))
                {
                    // TryParse leaves false on an unparsable value, so only a string such as true
                    // or True locks the tag.
                    bool.TryParse(Model.FormElement.Attributes["lockOnWrite"], out lockTag);
                }
                return lockTag;
            }
        }
        
        // Answer Validation Hint..
        public virtual string Answer_Hint
        {
            get
            {
                if (Model.IsReadOnly)
                {
                    return String.Empty;
                }
                else if (!String.IsNullOrEmpty(Model.PlaceholderText))
                {
                    return Model.PlaceholderText;
                }
                return String.Empty;
            }
        }
        // user wants to read NFC tag..
        public void ReadTagTapped()
        {
            try
            {
                // The busy state and callbacks are set up before ReadNFC so they are in place when
                // a handler fires; the catch undoes the busy state if the read cannot start.
                IsWaitingForData = true;

                Parent.SetBusy(true, VirtualUI.T.AccessingNFC);
                // NFCNotEnabled is installed only for reads; writes rely on the capture and
                // timeout handlers.
                VirtualUI.D.NFCNotEnabled = HandleNFCNotEnabled;
                VirtualUI.D.SetNFCCaptured(HandleNFCCaptured);
                VirtualUI.D.ReadNFC(Parent.Context, MimeType, HandleNFCTimeout, NFCTimeoutSeconds);
            }
                // handle the exception where the user has not allowed the app to access NFC..
            catch (Exception)
            {
                IsWaitingForData = false;
                Parent.SetBusy(false);
                Parent.ShowAlert(VirtualUI.T.NFCError);
            }
        }

        private void HandleNFCNotEnabled()
        {
            Parent.SetBusy(false, String.Empty);

            // another handler for this exists to show a popup..
            Parent.Page.Dialog.Title = VirtualUI.T.ErrorOccurred;
            Parent.Page.Dialog.Message = VirtualUI.T.NFCError;
            Parent.Page.Dialog.Option1 = VirtualUI.T.Cancel;
            Parent.Page.Dialog.Option2 = VirtualUI.T.WirelessSettings;
            Parent.Page.Dialog.Option3 = null;
            // Option index 1 opens the external wireless settings view; any other choice does
            // nothing further here.
            Parent.Page.Dialog.OptionSelected = delegate (int option)
            {
                if (option == 1)
                {
                    AppConfig.Navigation.Navigate(Abstraction.AppView.ExtWirelessSettings);
                }
            };
            Parent.Page.Dialog.Show();

            // Detaches both device callbacks so a later tag event does not reach this widget.
            IsWaitingForData = false;
            VirtualUI.D.ClearNFCCaptured();
            VirtualUI.D.NFCNotEnabled = null;
        }

        private void HandleNFCCaptured(Dictionary<String, String> nfcRecords, bool errorOverride)
        {
            bool saveAnswer = false;
            // Without a parent there is nothing to save or alert, so this returns before any state
            // is touched.
            if (Parent == null)
            {
                return;
            }
            IsWaitingForData = false;
            VirtualUI.D.ClearNFCCaptured();
            VirtualUI.D.NFCNotEnabled = null;

            // Empty or null records after a write with no error mean success; every other empty,
            // null or error-flagged result shows the generic NFC error.
            if (errorOverride || nfcRecords == null || nfcRecords.Count == 0)
            {
                if (_isWriting && !errorOverride)
                {
                    Parent.ShowInfoMessage(VirtualUI.T.NFCWriteSuccess, 3000);
                }
                else
                {
                    Parent.ShowAlert(VirtualUI.T.NFCError);
                }
            }
            // an specific error was returned..
            else if (nfcRecords.ContainsKey("Error"))
            {
                // The device layer can report a specific failure under the Error key, and that
                // text is shown as it stands.
                Parent.ShowAlert(nfcRecords["Error"]);
            }
            else
            {
                // if there is only one record present, ignore the recordKey..
                if (nfcRecords.Count == 1)
                {
                    // With a single record the record key is ignored, so a tag holding only id=42
                    // yields 42.
                    _answerText = nfcRecords.First().Value;
                }
                // if the tag has multiple records and we have specified the one we want, get it..
                else if (!String.IsNullOrEmpty(RecordKey))
                {
                    // A missing key sets the answer to empty instead of keeping the previous
                    // value.
                    _answerText = nfcRecords.ContainsKey(RecordKey) ? nfcRecords[RecordKey] : String.Empty;
                }
                // otherwise, concatenate all the records together..
                else
                {
                    _answerText = String.Empty;
                    foreach (KeyValuePair<String, String> kvPair in nfcRecords)
                    {
                        _answerText += "\n" + kvPair.Key + ": " + kvPair.Value;
                    }
                    // Each record is prefixed with a newline, so the first character is dropped;
                    // records a=1 and b=2 build a newline then "a: 1", newline, "b: 2", which is
                    // trimmed to two lines.
                    _answerText = _answerText.Substring(1);
                }

                // Saves through the parent with IgnoreDataChange raised, as HandleAnswerChanged
                // does, then redraws only the result label.
                IgnoreDataChange = true;
                Parent.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline);
                IgnoreDataChange = false;

                VView.Result.UpdateUI();
                saveAnswer = true;
            }

            // do we have an interaction to execute on new answer..
            if (saveAnswer && Model.Interactions != null && Model.Interactions[0] !=null)
            {
                Parent.HandleInteraction(Model.Interactions[0], Model.FormIndex, null, ON_READ_INTERACTION_DELAY_MS);
            }
            // Reset after every outcome so the next read is not taken for a write.
            _isWriting = false;
            Parent.SetBusy(false, String.Empty);
        }
        // user wants to write NFC tag..
        public void WriteTagTapped()
        {
            string nfcData = String.Empty;
            try
            {
                // The formula is evaluated before any NFC work; a failure shows a formula error
                // and returns before the busy state is set.
                nfcData = Model.EvalFormula(FormulaValue);
            }
            catch
            {
                Parent.ShowAlert(VirtualUI.T.FormulaError);
                return;
            }

            try
            {
                IsWaitingForData = true;

                Parent.SetBusy(true, VirtualUI.T.AccessingNFC);
                // Set before WriteNFC so a quick empty callback counts as a write success.
                _isWriting = true;
                VirtualUI.D.SetNFCCaptured(HandleNFCCaptured);
                VirtualUI.D.WriteNFC(Parent.Context, MimeType, nfcData, LockOnWrite, HandleNFCTimeout, NFCTimeoutSeconds);
            }
                // handle the exception where the user has not allowed the app to access NFC..
            catch (Exception)
            {
                IsWaitingForData = false;
                Parent.SetBusy(false, String.Empty);
                _isWriting = false;
                Parent.ShowAlert(VirtualUI.T.NFCError);
            }
        }

        public override void ClearAnswer()
        {
            // Nulling the text makes GetAnswer return null and hides the result label.
            _answerText = null;
            base.ClearAnswer();
        }

        public override IAnswerData GetAnswer()
        {
            // Empty text yields no answer rather than an empty string answer.
            return string.IsNullOrEmpty(_answerText) ? null : new StringData(_answerText);
        }

        private void HandleNFCTimeout()
        {
            IsWaitingForData = false;
            VirtualUI.D.ClearNFCCaptured();
            VirtualUI.D.NFCNotEnabled = null;
            _isWriting = false;
            // The timeout message is formatted with the timeout length in seconds.
            Parent.ShowAlert(String.Format(VirtualUI.T.NFCTimeout, NFCTimeoutSeconds));
            Parent.SetBusy(false, String.Empty);
        }
    }
}

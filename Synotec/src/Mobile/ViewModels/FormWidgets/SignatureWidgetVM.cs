/*
 * Captures a signature drawing as a PNG attachment or shows a signature already stored for the
 * answer. The constructor prepares a timestamped file name in the form's data directory for new
 * drawings. HandleDrawing and SetBinaryData pass the file to the base binary widget under
 * _binaryLock and save the answer to the parent form. When the answer names a file,
 * FetchDynamicImage shows it from disk or fetches it through FileLoader, with a loading icon
 * meanwhile. External answer changes refetch through a 500 ms one-shot timer.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Models.Configuration;
using Synotec.Mobile.ViewModels.Widgets;
using Synotec.Mobile.Workers;
using ServiceStack.Text;
using System.IO;
using System.Timers;
using NRosa.Form.Api;
using NRosa.Core.Model;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
    public class SignatureWidgetVM : BinaryWidgetVM
    {
        #region Style Attributes

        /// <summary>
        /// Reads the signatureColor attribute and falls back to "#000000".
        /// </summary>
        public string SignatureColor { get { return Model?.GetColorHexFromAttribute("signatureColor", "#000000"); } }

        #endregion

        private Timer _dynImgTimer;
        /// <summary>
        /// True only while HandleDrawing runs; it suppresses the BinaryPath notification in
        /// SetBinaryData.
        /// </summary>
        private bool _isDrawingUpdate;

        public SignatureWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent)
        {
            // Set the server file name for when a drawing is submitted
            SignatureFileName = SystemTime.UtcNow.ToString("yyMMddHHmmssffffff") + ".png";
            // The timestamp-based name and path are fixed at construction and used for a drawing
            // submitted later.
            SignatureFilePath = Path.Combine(ParentVM.FormEntry.DataDirectory, SignatureFileName);

            // An existing stored file makes the image read-only from the start.
            SignatureImage_ReadOnly = SharedUtils.HasValue(BinaryPath) && AppConfig.FileSystem.FileExists(BinaryPath);

            if (IsDynamicImage)
            {
                _dynImgTimer = new Timer(500) { AutoReset = false };
                _dynImgTimer.Enabled = false;
                _dynImgTimer.Elapsed += HandleDynamicImageTimerElapsed;
                if (SignatureImage_Visible)
                    FetchDynamicImage();
            }
        }

        public bool IsDynamicImage { get { return !CaptureFromUrl; } }

        /// <summary>
        /// The widget is forced read-only while the loading icon is shown.
        /// </summary>
        public override bool IsReadOnly { get { return (SignatureIcon == SystemIcon.Loading) ? true : (Model?.IsReadOnly ?? false); } }

        public bool SignatureImage_Visible { get { return !string.IsNullOrEmpty(BinaryPath); } }

        public bool SignatureImage_ReadOnly { get; set; }

        public string SignatureFileName { get; set; }

        public string SignatureFilePath { get; set; }

        public SystemIcon? SignatureIcon { get; set; }

        public override bool DisplayHorizontal => true;

        /// <summary>
        /// Clear is offered when the widget is editable and either no icon or the not-found icon is
        /// shown, so it is hidden while loading.
        /// </summary>
        public override bool Clear_Visible { get { return !IsReadOnly && (!SignatureIcon.HasValue || SignatureIcon == SystemIcon.NotFound); } }

        #region override

        public override void ClearAnswer()
        {
            // Flags are reset before the base save, and notifications follow so the view sees the
            // final state.
            SignatureImage_ReadOnly = false;
            SignatureIcon = null;

            base.ClearAnswer();
            RaisePropertyChanged("IsReadOnly");
            RaisePropertyChanged("SignatureImage_ReadOnly");
            RaisePropertyChanged("SignatureImage_Visible");
        }

        public void HandleDrawing(string filePath)
        {
            try
            {
                // try/finally resets the flag even if SetBinaryData throws.
                _isDrawingUpdate = true;
                SetBinaryData(filePath);
            }
            finally
            {
                _isDrawingUpdate = false;
            }
        }

        public override void SetBinaryData(string result)
        {
            SignatureIcon = null;

            lock (_binaryLock)
            {
                SetFile(result);
            }

            // Only st the answer when we're dealing with a non-local saved answer
            if (result == _binaryName)
                return;
            
            // The answer from GetAnswer is saved while IgnoreDataChange is set, so RefreshWidget
            // does not restart the refetch timer.
            IgnoreDataChange = true;
            
            ParentVM.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline);

            IgnoreDataChange = false;

            RaisePropertyChanged("SignatureImage_Visible");
            RaisePropertyChanged("Clear_Visible");

            // For drawings from HandleDrawing, the BinaryPath notification is skipped.
            if (_isDrawingUpdate)
                return;
            
            RaisePropertyChanged("BinaryPath");
        }
        #endregion

        #region Dynamic Image
        private void FetchDynamicImage()
        {
            SignatureIcon = null;
            DeleteSourceFile = false;

            // An empty stored answer clears the widget instead of fetching.
            if (!SharedUtils.HasValue(Model.AnswerText))
            {
                ClearAnswer();
                return;
            }

            // The remembered name is compared in the loader callback to drop results for an older
            // answer.
            _binaryName = Model.AnswerText;

            // If BinaryPath already exists on disk, only notifications are raised.
            if (AppConfig.FileSystem.FileExists(BinaryPath))
            {
                RaisePropertyChanged("BinaryPath");
                RaisePropertyChanged("Clear_Visible");
                return;
            }

            var download = FileLoader.RequestFilePath(_binaryName, (path, uri) =>
            {
                if (Model == null) return;
                if (_binaryName != uri) return;

                if (path == "FAILED")
                {
                    ShowNotFoundIcon();
                    return;
                }

                SignatureIcon = null;
                // A fetched signature is marked read-only and resized to the parent's ImgResizeTo
                // before it is set.
                SignatureImage_ReadOnly = true;
                AppConfig.DeviceInfo.ResizeImageFile(path, ParentVM.ImgResizeTo);
                SetBinaryData(path);

                RaisePropertyChanged("SignatureImage_ReadOnly");
            });

            if (download == "FAILED")
            {
                ShowNotFoundIcon();
                return;
            }

            if (download == "DOWNLOADING")
            {
                // The loading icon also makes IsReadOnly true and hides Clear until the callback
                // arrives.
                SignatureIcon = SystemIcon.Loading;
                RaisePropertyChanged("Clear_Visible");
                RaisePropertyChanged("SignatureImage_Visible");
                RaisePropertyChanged("ShowIcon");
                return;
            }

            // Any other result is a ready path, used directly.
            SetBinaryData(download);
        }

        private void HandleDynamicImageTimerElapsed(object sender, ElapsedEventArgs e)
        {
            FetchDynamicImage();
        }

        private void ResetDynamicImageTimer()
        {
            if (_dynImgTimer == null)
                return;

            _dynImgTimer.Enabled = false;
            _dynImgTimer.Enabled = true;
        }

        private void ShowNotFoundIcon()
        {
            // For designs with DesignerRev below 101, a missing image clears the binary instead of
            // showing the not-found icon.
            if (ParentVM.FormController.DesignerRev < 101)
            {
                SignatureIcon = null;
                SetBinaryData(null);
                return;
            }

            SignatureIcon = SystemIcon.NotFound;
            RaisePropertyChanged("Clear_Visible");
            RaisePropertyChanged("ShowIcon");
        }

        #endregion

        #region override

        public override void RefreshWidget(FormElementStateChange changeFlag)
        {
            // The base handles every flag first; only answer changes get extra handling here.
            base.RefreshWidget(changeFlag);

            if (changeFlag == FormElementStateChange.Answer)
            {
                if (IgnoreDataChange) return;
                // After an external answer change, read-only follows IsDynamicImage and the timer
                // restarts a refetch.
                SignatureImage_ReadOnly = IsDynamicImage;
                RaisePropertyChanged("SignatureImage_ReadOnly");

                ResetDynamicImageTimer();
            }
        }

        #endregion

        #region Dispose

        public override void Dispose()
        {
            if (_dynImgTimer != null)
            {
                // The timer is stopped and the handler detached before base disposal, so later
                // elapses do not call FetchDynamicImage.
                _dynImgTimer.Stop();
                _dynImgTimer.Elapsed -= HandleDynamicImageTimerElapsed;
                _dynImgTimer = null;
            }

            base.Dispose();
        }

        #endregion
    }
}

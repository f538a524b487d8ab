/*
 * A view model for a sketch question: it shows the answer image or a background image, and opens
 * the sketch capture screen to draw on a copy of it. The constructor drops a background name whose
 * file is missing, and also the answer name when the image comes from a URL. With no background
 * and no URL source, the answer is a dynamic image fetched through FileLoader, debounced by a
 * one-shot 500 ms timer that RefreshWidget restarts on each model change. FetchDynamicImage, its
 * download callback and ShowNotFoundImage set ImageDisplay_Icon, which drives IsReadOnly and the
 * visibility properties, so each change raises property notifications.
 */
using System.IO;
using System.Timers;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.ServiceModel.SystemObjects;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Metadata;
using Synotec.Mobile.UI;
using Synotec.Mobile.ViewModels.FormHelpers;
using Synotec.Mobile.Workers;
using NRosa.Mobile.App;
using ServiceStack.Common.Extensions;
using ServiceStack.Text;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Form.Api.Constants;
using Synotec.Mobile.i18n;
using NRosa.Form.Api;

namespace Synotec.Mobile.ViewModels.FormWidgets {
    public class SketchWidgetVM : BinaryWidgetVM {
        private Timer _dynamicImageTimer;
        public SketchWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent) {
            this.Capture_Command = new DelegateCommand(Capture_Execute);
            this.ImageDisplay_Command = new DelegateCommand(ImageDisplay_Execute);

            // This check runs before IsDynamicImage is read below, so clearing
            // _backgroundBinaryName here can turn the widget into a dynamic-image widget.
            if (this.ImageDisplay_Visible && !AppConfig.FileSystem.FileExists(this.ImageDisplay_ImagePath)) {
                // background image doesn't exist
                _backgroundBinaryName = null;
                if (this.CaptureFromUrl) {
                    // remove image if fetched from background
                    _binaryName = null;
                }
            }

            if (this.IsDynamicImage) {
                // With AutoReset off, the timer fires once per enabling. Elapsed is raised on a
                // pool thread because no SynchronizingObject is set.
                _dynamicImageTimer = new Timer(500) {
                    AutoReset = false
                };
                _dynamicImageTimer.Enabled = false;
                _dynamicImageTimer.Elapsed += HandleDynamicImageTimerElapsed;
                // An initial fetch happens only when something is to be displayed; otherwise the
                // first fetch waits for a timer restart from RefreshWidget.
                if (this.ImageDisplay_Visible) {
                    this.FetchDynamicImage();
                }
            }
        }

        /// <summary>
        /// True only when there is no background binary and the image is not captured from a URL;
        /// then the answer name is resolved through FileLoader.
        /// </summary>
        public bool IsDynamicImage {
            get {
                return !this.CaptureFromUrl && string.IsNullOrEmpty(_backgroundBinaryName);
            }
        }

        /// <summary>
        /// A pending download (Loading icon) locks the widget, which is why IsReadOnly is re-raised
        /// whenever the icon changes.
        /// </summary>
        public override bool IsReadOnly => (this.ImageDisplay_Icon == SystemIcon.Loading) || this.Model.IsReadOnly;

        public string Info_Text {
            get {
                if (this.Info_Visible) {
                    if (this.IsReadOnly) {
                        return AppStrings.Current.TapOnImageHintViewOnly;
                    } else {
                        return AppStrings.Current.TapOnImageHint;
                    }
                } else {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// The tap hint appears only while an image is shown and no Loading or NotFound icon
        /// replaces it.
        /// </summary>
        public bool Info_Visible {
            get {
                return this.ImageDisplay_Visible && !this.ImageDisplay_Icon.HasValue;
            }
        }

        /// <summary>
        /// Clear stays available for a NotFound image, so a missing image can be removed, but is
        /// hidden while the image is Loading.
        /// </summary>
        public override bool Clear_Visible {
            get {
                if (base.Clear_Visible) {
                    if (!this.ImageDisplay_Icon.HasValue) {
                        return true;
                    } else {
                        return (this.ImageDisplay_Icon == SystemIcon.NotFound);
                    }
                } else {
                    return false;
                }
            }
        }
        /// <summary>
        /// Shown only when nothing is displayed, there is nothing to clear, the widget is editable
        /// and no status icon is set; once an image shows, tapping it through ImageDisplay_Command
        /// is the way to edit.
        /// </summary>
        public bool Capture_Visible {
            get {
                return !this.Clear_Visible && !this.IsReadOnly && !this.ImageDisplay_Icon.HasValue && !this.ImageDisplay_Visible;
            }
        }
        public string Capture_Text {
            get {
                return (this.DisplayHorizontal) ? AppStrings.Current.New : AppStrings.Current.CaptureNew;
            }
        }
        public DelegateCommand Capture_Command { get; private set; }

        public SystemIcon? ImageDisplay_Icon { get; set; }
        public bool ImageDisplay_Visible {
            get {
                return this.BinaryPath.HasValue() || this.BackgroundBinaryPath.HasValue();
            }
        }
        /// <summary>
        /// The answer's own image wins over the background, so once a sketch is saved the
        /// background alone is no longer shown.
        /// </summary>
        public string ImageDisplay_ImagePath {
            get {
                return this.BinaryPath ?? this.BackgroundBinaryPath;
            }
        }
        public DelegateCommand ImageDisplay_Command { get; private set; }
        /// <summary>
        /// The background is copied to the temp path, replacing any earlier temp file, so the
        /// sketch screen draws on a copy and leaves the background file untouched. IsWaitingForData
        /// is reset here only when navigation fails; otherwise it stays set until the capture
        /// screen reports back.
        /// </summary>
        public void Capture_Execute(object parameter) {
            this.IsWaitingForData = true;

            var tempPicPath = AppConfig.TempImageCapturePath;
            if (this.BackgroundBinaryPath.HasValue() && AppConfig.FileSystem.FileExists(this.BackgroundBinaryPath)) {
                if (AppConfig.FileSystem.FileExists(tempPicPath)) {
                    AppConfig.FileSystem.FileDelete(tempPicPath);
                }
                AppConfig.FileSystem.FileCopy(this.BackgroundBinaryPath, tempPicPath);
            }
            AppConfig.Navigation.Navigate(AppView.SketchCapture,
                new object[] { this, tempPicPath },
                success => {
                    if (!success) {
                        SetAlert(AppStrings.Current.CouldNotCaptureImage, true);
                        this.IsWaitingForData = false;
                    }
                });
        }

        /// <summary>
        /// Read-only widgets open a viewer on the current image; editable ones copy the image to a
        /// new name and open the sketch screen on that copy.
        /// </summary>
        public void ImageDisplay_Execute(object parameter) {
            if (this.IsReadOnly) {
                AppConfig.Navigation.Navigate(AppView.ImageDisplay,
                    new object[] { this.Model.LongText, this.BinaryPath },
                    success => {
                        if (!success) {
                            SetAlert(AppStrings.Current.CouldNotDisplayImage, true);
                        }
                    });
            } else {
                this.IsWaitingForData = true;
                // The existing answer is copied to a new file in the same folder, named from UTC
                // time down to millionths of a second plus the old extension. _binaryName moves to
                // the copy, so the sketch edits the copy and the earlier file stays as it was.
                if (this.BinaryPath.HasValue()) {
                    var extension = Path.GetExtension(this.BinaryPath);
                    var filename = Path.GetFileName(this.BinaryPath);

                    var folder = Path.GetDirectoryName(this.BinaryPath);
                    var newFile = SystemTime.UtcNow.ToString("yyMMddHHmmssffffff") + extension;
                    AppConfig.FileSystem.FileCopy(this.BinaryPath, folder + Path.DirectorySeparatorChar + newFile);
                    _binaryName = newFile;
                } else if (this.BackgroundBinaryPath.HasValue()) {
                    var extension = Path.GetExtension(this.BackgroundBinaryPath);
                    // The new name is assigned before the copy, whose destination is read from
                    // BinaryPath.
                    _binaryName = SystemTime.UtcNow.ToString("yyMMddHHmmssffffff") + extension;
                    AppConfig.FileSystem.FileCopy(this.BackgroundBinaryPath, this.BinaryPath);
                }
                AppConfig.Navigation.Navigate(AppView.SketchCapture,
                    new object[] { this, this.BinaryPath },
                    success => {
                        if (!success) {
                            SetAlert(AppStrings.Current.CouldNotCaptureImage, true);
                            this.IsWaitingForData = false;
                        }
                    });
            }
        }

        /// <summary>
        /// Disabling and then enabling restarts the 500 ms countdown, so rapid answer changes
        /// collapse into a single fetch. The timer is null for non-dynamic widgets and after
        /// Dispose, which makes this a no-op.
        /// </summary>
        public void ResetDynamicImageTimer() {
            if (_dynamicImageTimer != null) {
                _dynamicImageTimer.Enabled = false;
                _dynamicImageTimer.Enabled = true;
            }
        }

        private void HandleDynamicImageTimerElapsed(object sender, ElapsedEventArgs e) {
            FetchDynamicImage();
        }

        /// <summary>
        /// With no name, the data is cleared. If the file is already local, only the path
        /// notifications are raised. Otherwise FileLoader returns "FAILED", "DOWNLOADING" or a
        /// usable path, and each is handled below.
        /// </summary>
        public void FetchDynamicImage() {
            this.ImageDisplay_Icon = null;
            this.DeleteSourceFile = false;
            if (_binaryName.HasValue() == false) {
                this.SetBinaryData(null);
                return;
            }

            if (AppConfig.FileSystem.FileExists(this.BinaryPath) == true) {
                RaisePropertyChanged("BinaryPath");
                RaisePropertyChanged("ImageDisplay_ImagePath");
                return;
            }
            // The callback runs when a download finishes. It acts only if the widget still has a
            // model and _binaryName still equals the requested name, so a late result for an older
            // answer is dropped. On success it resizes the file to the parent's ImgResizeTo before
            // storing it.
            var filePath = FileLoader.RequestFilePath(this._binaryName, (path, uri) => {
                if (this.Model != null && this._binaryName == uri) {
                    if (path == "FAILED") {
                        this.ShowNotFoundImage();
                    } else {
                        this.ImageDisplay_Icon = null;
                        AppConfig.DeviceInfo.ResizeImageFile(path, this.ParentVM.ImgResizeTo);
                        this.SetBinaryData(path);
                        RaisePropertyChanged("IsReadOnly");
                    }
                }
            }, false);
            // "DOWNLOADING" sets the Loading icon, which makes the widget read-only and hides
            // Info, Clear and Capture, hence the full set of notifications.
            if (filePath == "FAILED") {
                this.ShowNotFoundImage();
            } else if (filePath == "DOWNLOADING") {
                this.ImageDisplay_Icon = SystemIcon.Loading;
                RaisePropertyChanged("IsReadOnly");
                RaisePropertyChanged("Info_Text");
                RaisePropertyChanged("Info_Visible");
                RaisePropertyChanged("Clear_Visible");
                RaisePropertyChanged("Capture_Visible");
                RaisePropertyChanged("Choose_Visible");
                RaisePropertyChanged("ShowIcon");
            } else {
                this.SetBinaryData(filePath);
                RaisePropertyChanged("Info_Text");
                RaisePropertyChanged("IsReadOnly");
            }
        }

        private void ShowNotFoundImage() {
            // Forms with DesignerRev 101 or higher keep the name and show the NotFound icon, which
            // leaves Clear available. Lower revisions drop the answer data instead.
            if (this.ParentVM.FormController.DesignerRev >= 101) {
                this.ImageDisplay_Icon = SystemIcon.NotFound;
                RaisePropertyChanged("IsReadOnly");
                RaisePropertyChanged("Info_Text");
                RaisePropertyChanged("Info_Visible");
                RaisePropertyChanged("Clear_Visible");
                RaisePropertyChanged("Capture_Visible");
                RaisePropertyChanged("Choose_Visible");
                RaisePropertyChanged("ShowIcon");
            } else {
                this.ImageDisplay_Icon = null;
                this.SetBinaryData(null);
                RaisePropertyChanged("IsReadOnly");
            }
        }
        public override void RefreshWidget(FormElementStateChange changeFlag) {
            base.RefreshWidget(changeFlag);
            switch (changeFlag) {
	            case FormElementStateChange.Enabled:
	                RaisePropertyChanged("Info_Text");
	                RaisePropertyChanged("Capture_Visible");
	                break;
	            case FormElementStateChange.Changed:
	                if (this.IgnoreDataChange) {
	                    return;
	                }

	                // A change from outside this widget's own save takes the model's answer as the
	                // new name and schedules a fetch through the debounce timer.
	                _binaryName = this.Model.AnswerText;
	                ResetDynamicImageTimer();
	                RaisePropertyChanged("Answer_Text");
	                break;
            }
        }
        public override IAnswerData GetAnswer() {
            // A name whose file is not on disk, for example while it is still downloading or not
            // found, yields no answer.
            if (this._binaryName.HasValue() && AppConfig.FileSystem.FileExists(this.BinaryPath)) {
                return new StringData(this._binaryName);
            } else {
                return null;
            }
        }
        public override void ClearAnswer() {
            base.ClearAnswer();
            // Clearing also drops any Loading or NotFound icon, so the icon-dependent properties
            // are re-raised.
            this.ImageDisplay_Icon = null;
            RaisePropertyChanged("IsReadOnly");
            RaisePropertyChanged("Capture_Visible");
            RaisePropertyChanged("ImageDisplay_Visible");
            RaisePropertyChanged("ImageDisplay_ImagePath");
            RaisePropertyChanged("Info_Visible");
            RaisePropertyChanged("Info_Text");
        }

        public override void SetBinaryData(string result) {
            base.SetBinaryData(result);
            RaisePropertyChanged("Capture_Visible");
            RaisePropertyChanged("ImageDisplay_ImagePath");
            RaisePropertyChanged("ImageDisplay_Visible");
            RaisePropertyChanged("Info_Visible");
            RaisePropertyChanged("Info_Text");
        }
        /// <summary>
        /// Stop cancels a pending tick. Unhooking the handler and nulling the field make later
        /// ResetDynamicImageTimer calls do nothing.
        /// </summary>
        public override void Dispose() {
            if (_dynamicImageTimer != null) {
                _dynamicImageTimer.Stop();
                _dynamicImageTimer.Elapsed -= HandleDynamicImageTimerElapsed;
                _dynamicImageTimer = null;
            }

            base.Dispose();
        }


    }
}

/*
 * Shows a form section header with an optional image. The image is either a fixed media file from
 * the form or a dynamic image named by the answer text. For dynamic images, answer changes restart
 * a 500 ms one-shot timer. When it elapses, FetchDynamicImage looks for a file in the form's data
 * directory or asks FileLoader for it, and then sets BinaryPath, which ImageDisplay_ImagePath
 * exposes. Status icons mark loading and missing images. The widget never saves an answer itself.
 */
using Synotec.Mobile.Abstraction;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Models.Configuration;
using Synotec.Mobile.Models.Logging;
using Synotec.Mobile.UI;
using Synotec.Mobile.ViewModels.Widgets;
using Synotec.Mobile.Workers;
using NRosa.Form.Api;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using System;
using System.IO;
using System.Timers;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
    public class SectionWidgetVM : QuestionWidgetVM
    {
        private Timer _dynamicImageTimer;
        /// <summary>
        /// Cached copy of the model's answer. RefreshWidget reloads it on answer changes without
        /// going through the Answer_Text setter.
        /// </summary>
        protected string _AnswerText;

        public SectionWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent)
        {
            ImageDisplay_Command = new DelegateCommand(ImageDisplay_Execute);

            _AnswerText = Model.AnswerText;

            if (IsDynamicImage)
            {
                // With AutoReset off, the timer fires once per reset. This turns a burst of answer
                // changes into a single fetch.
                _dynamicImageTimer = new Timer(500) { AutoReset = false };
                _dynamicImageTimer.Enabled = false;
                _dynamicImageTimer.Elapsed += HandleDynamicImageTimerElapsed;

                // The initial fetch happens only when there is an answer to show.
                if (ImageDisplay_Visible)
                    FetchDynamicImage();
            }
        }

        #region Section-Visible
        /// <summary>
        /// Indicates whether the section's image is taken from a dynamic source
        /// </summary>
        /// <remarks>
        /// Dynamic Source are either a binary (set previously) or from a url (taken at form load time)
        /// </remarks>
        public bool IsDynamicImage { get { return string.IsNullOrEmpty(Model.MediaFileName); } }

        public string Answer_Text
        {
            get { return _AnswerText; }
            set
            {
                // The setter has no effect when the widget has no model.
                if (Model == null)
                    return;

                if (_AnswerText != value)
                {
                    _AnswerText = value;
                    RaisePropertyChanged("Answer_Text");
                }
            }
        }
        #endregion

        public override bool DisplayHorizontal { get { return false; } }

        /// <summary>
        /// A section with no question text, no help text and no image is rendered as a divider.
        /// </summary>
        public bool DisplayAsDivider { get { return !QuestionText_Visible && !HelpText_Visible && !ImageDisplay_Visible; } }

        #region Image
        public bool ImageDisplay_ShowIcon { get; set; }

        public SystemIcon ImageDisplay_Icon { get; set; }

        public string ImageDisplay_ImageFilePath
        {
            get
            {
                // A fixed media file takes precedence over any answer-based image.
                if (SharedUtils.HasValue(Model.MediaFileName))
                    return ParentVM.Model.GetFilePath(Model.MediaFileName);

                if (!SharedUtils.HasValue(Answer_Text))
                    return null;

                // Only the part before the first '|' names the file. For example, "photo.png|x"
                // becomes "photo.png" inside the data directory. A missing file yields null, so
                // FetchDynamicImage falls through to FileLoader.
                string file = Answer_Text.Contains("|") ? Answer_Text.Split('|')[0] : Answer_Text;
                string dynamicPath = Path.Combine(ParentVM.FormEntry.DataDirectory, file);
                if (!AppConfig.FileSystem.FileExists(dynamicPath))
                    return null;

                return dynamicPath;
            }
        }

        /// <summary>
        /// Set by FetchDynamicImage to a local or downloaded file.
        /// </summary>
        public string BinaryPath { get; set; }

        public string ImageDisplay_ImagePath
        {
            get
            {
                if (SharedUtils.HasValue(Model.MediaFileName))
                    return ParentVM.Model.GetFilePath(Model.MediaFileName);

                if (!SharedUtils.HasValue(Answer_Text))
                    return null;

                // BinaryPath is returned only while its file still exists, so a deleted file
                // yields null.
                if (SharedUtils.HasValue(BinaryPath) && AppConfig.FileSystem.FileExists(BinaryPath))
                {
                    return BinaryPath;
                }

                return null;
            }
        }

        public bool ImageDisplay_Visible { get { return !string.IsNullOrEmpty(Answer_Text) || !string.IsNullOrEmpty(Model.MediaFileName); } }

        public DelegateCommand ImageDisplay_Command { get; private set; }

        public void ImageDisplay_Execute(object parameter)
        {
            // A missing or empty enlargeOnPress attribute makes a press do nothing.
            if (!Model.FormElement.Attributes.ContainsKey("enlargeOnPress") || string.IsNullOrEmpty(Model.FormElement.Attributes["enlargeOnPress"]))
                return;

            try
            {
                AppConfig.Navigation.Navigate(AppView.ImageDisplay, new object[] { Model.LongText, ImageDisplay_ImagePath });
            }
            catch (Exception ex)
            {
                // A navigation failure is logged and reported to the user rather than propagated.
                AppConfig.Logger.Error(this, ex);
                SetAlert(AppStrings.Current.CouldNotDisplayImage, true);
            }
        }
        #endregion

        #region Dynamic Image

        public void ResetDynamicImageTimer()
        {
            if (_dynamicImageTimer == null) return;
            // Disabling and re-enabling restarts the 500 ms countdown, so the fetch runs 500 ms
            // after the last answer change.
            _dynamicImageTimer.Enabled = false;
            _dynamicImageTimer.Enabled = true;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so this fetch can run off
        /// the UI thread.
        /// </summary>
        void HandleDynamicImageTimerElapsed(object sender, ElapsedEventArgs e)
        {
            FetchDynamicImage();
        }

        public void FetchDynamicImage()
        {
            // The checks run in order: a file already in the data directory, then an empty answer,
            // then FileLoader.
            ImageDisplay_ShowIcon = false;

            var local = ImageDisplay_ImageFilePath;
            if (SharedUtils.HasValue(local))
            {
                BinaryPath = local;
                RaisePropertyChanged("ImageDisplay_ImagePath");
                return;
            }

            if (!SharedUtils.HasValue(Answer_Text))
            {
                BinaryPath = null;
                RaisePropertyChanged("ImageDisplay_ImagePath");
                return;
            }

            // The callback can arrive later. It is ignored once the model is gone or when the
            // answer has changed since the request.
            var download = FileLoader.RequestFilePath(Answer_Text, (path, uri) =>
            {
                if (Model == null) return;
                if (Answer_Text != uri) return;

                // "FAILED" is the loader's failure marker and switches the view to the not-found
                // icon.
                if (path == "FAILED")
                {
                    ImageDisplay_Icon = SystemIcon.NotFound;
                    ImageDisplay_ShowIcon = true;
                    RaisePropertyChanged("ShowIcon");
                    return;
                }

                ImageDisplay_ShowIcon = false;
                // A downloaded image is resized to the parent's ImgResizeTo before it is shown.
                AppConfig.DeviceInfo.ResizeImageFile(path, ParentVM.ImgResizeTo);
                BinaryPath = path;
                RaisePropertyChanged("ImageDisplay_ImagePath");
            });

            // The immediate result is "FAILED", "DOWNLOADING" (the callback will follow), or a
            // path that is used if the file exists.
            if (download == "FAILED")
            {
                ImageDisplay_Icon = SystemIcon.NotFound;
                ImageDisplay_ShowIcon = true;
                RaisePropertyChanged("ShowIcon");
                return;
            }

            if (download == "DOWNLOADING")
            {
                ImageDisplay_Icon = SystemIcon.Loading;
                ImageDisplay_ShowIcon = true;
                RaisePropertyChanged("ShowIcon");
                return;
            }

            if (AppConfig.FileSystem.FileExists(download))
            {
                BinaryPath = download;
                RaisePropertyChanged("ImageDisplay_ImagePath");
            }
        }
        #endregion

        #region override

        public override void RefreshWidget(FormElementStateChange changeFlag)
        {
            if (changeFlag == FormElementStateChange.Answer)
            {
                // Changes saved by this widget itself are skipped.
                if (IgnoreDataChange) return;
                _AnswerText = Model.AnswerText;

                // The answer is reloaded first, then the timer restarts, so the fetch sees the new
                // value.
                ResetDynamicImageTimer();
                RaisePropertyChanged("Answer_Text");
            }
            else
            {
                base.RefreshWidget(changeFlag);
            }
        }

        public override IAnswerData GetAnswer()
        {
            return (!string.IsNullOrEmpty(Answer_Text)) ? new StringData(Answer_Text) : null;
        }

        /// <summary>
        /// Overridden with an empty body, so clearing neither changes nor saves the answer.
        /// </summary>
        public override void ClearAnswer()
        {

        }

        public override void Dispose()
        {
            if (_dynamicImageTimer != null)
            {
                // The timer is stopped and the handler detached, so later elapses do not fetch for
                // a disposed widget.
                _dynamicImageTimer.Stop();
                _dynamicImageTimer.Elapsed -= HandleDynamicImageTimerElapsed;
                _dynamicImageTimer = null;
            }

            base.Dispose();
        }

        #endregion
    }
}

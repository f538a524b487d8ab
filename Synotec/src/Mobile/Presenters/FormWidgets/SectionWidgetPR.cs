/*
 * Presents a read-only form section with a header, an optional image and an optional divider. The
 * image comes from a media file named by the form or, when none is named, from the answer text,
 * read as a local file name or as a URL. InitialiseView builds the image and divider views and may
 * start a fetch. RefreshWidget caches a changed answer and hands the refetch to a background
 * scheduler created in the constructor. FetchDynamicImage sets the shared _imagePath and Icon
 * fields, which the image view reads through delegates on each UI update, and Dispose releases the
 * scheduler.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.UI;
using Synotec.Mobile.UI.Helpers;
using static Synotec.Mobile.UI.VirtualUI;
using Synotec.Mobile.Workers;
using NRosa;
using NRosa.Activity;
using NRosa.Core.Formplayer;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;
using NRosa.Javarosa.Core.Model;
using NRosa.Javarosa.Core.Model.Condition;
using ServiceStack;
using ServiceStack.Text;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    public class SectionWidgetPR
        : FormWidgetPresenter<SectionVWidget>

    {
        private const int DYNAMIC_IMAGE_DELAY_MS = 500;

        private BackgroundScheduler _dynamicImageScheduler;

        /// <summary>
        /// A scheduler is created only for dynamic images, so RefreshWidget and Dispose treat
        /// _dynamicImageScheduler as possibly null; each run fetches the image and then redraws the
        /// view.
        /// </summary>
        public SectionWidgetPR(FormEntryPrompt model, FormPR parent)
            : base(model, parent)
        {
            if (IsDynamicImage)
            {
                _dynamicImageScheduler =
                    parent.BgWorker.GetScheduler(() =>
                                                 {
                                                     FetchDynamicImage();
                                                     VView.UpdateUI();
                                                 });
            }
        }

        protected override void InitialiseView()
        {
            base.InitialiseView();

            // The answer is cached here and afterwards changes only through RefreshWidget, so
            // ImageVisible, ImageUri and ImageFilePath read this copy rather than the model.
            AnswerText = Model.AnswerText;

            // The image view is added for dynamic sections even when nothing is visible yet, so an
            // answer that arrives later can show an image without rebuilding the layout; its path
            // delegate prefers the form's media file over _imagePath.
            if (ImageVisible || IsDynamicImage)
            {
                VView.Add(new VImage
                {
                    Name = nameof(VView.Image),
                    AutoFitToScreen = true,
                    PathFn = _ => SharedUtils.HasValue(Model.MediaFileName)
                                      ? Parent.Model.GetFilePath(Model.MediaFileName)
                                      : _imagePath,
                    IconFn = _ => Icon,
                    VisibleFn = _ => ImageVisible,
                    Tapped = ImageTapped,
                    Flex =
                    {
                        Margin = FlexExtensions.All(5),
                        MaxHeight = 800,
                        MaxWidth = 0.95f,
                        Width = 0,
                        AlignSelf = FlexAlign.Center
                    }
                });
            }

            // A divider takes the header's place only when title, help text and image are all
            // hidden, and it uses the header's background colour.
            if (!VView.TitleText.Visible && !VView.HelpText.Visible && !ImageVisible)
            {
                VView.Add(new VDivider
                {
                    Name = nameof(VView.Divider),
                    BgColorFn = v => VView.HeaderLayout.BgColor,
                    Flex =
                    {
                        Height = 2,
                        Margin = FlexExtensions.TopBottom(20)
                    }
                });
            }

            // The header keeps a minimum height of 44 only while the title or help text has text;
            // otherwise the minimum is NaN.
            VView.HeaderLayout.Flex.MinHeightFn = () =>
                                                      VView?.TitleText?.Text.HasValue() == true ||
                                                      VView?.HelpText?.Text.HasValue() == true
                                                          ? 44
                                                          : float.NaN;

            // Fetched here only when some image source is present; with no answer, no media file
            // and no icon, a fetch would only clear state.
            if (IsDynamicImage && ImageVisible)
            {
                FetchDynamicImage();
            }
        }

        public string Icon { get; set; }

        private string _imagePath { get; set; }

        /// <summary>
        /// Dynamic means the form names no media file, so the image must come from the answer text.
        /// </summary>
        public bool IsDynamicImage => Model.MediaFileName.IsNullOrEmpty();

        protected override bool DisplayHorizontal
        {
            get => false;
        }

        /// <summary>
        /// True when any source is present, including an icon set by a failed or pending fetch.
        /// </summary>
        public bool ImageVisible
        {
            get => AnswerText.HasValue() || Model.MediaFileName.HasValue() || Icon.HasValue();
        }

        private string AnswerText { get; set; }

        /// <summary>
        /// Consulted only when no local file was found; an answer that is not an absolute URI, such
        /// as "photo.jpg", makes the Uri constructor throw and yields null.
        /// </summary>
        public Uri ImageUri
        {
            get
            {
                if (ImageFilePath.HasValue()) return null;
                if (AnswerText.IsNullOrEmpty()) return null;
                try
                {
                    return new Uri(AnswerText);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The form's media file wins; otherwise the answer is taken as a file name in the form's
        /// data directory. Text after a '|' is dropped, so "photo.jpg|extra" looks for "photo.jpg"
        /// after ToValidFileName. Null when the file is not on disk, which sends FetchDynamicImage
        /// on to the URL path.
        /// </summary>
        public string ImageFilePath
        {
            get
            {
                if (!Model.MediaFileName.IsNullOrEmpty())
                {
                    return Parent.Model.GetFilePath(Model.MediaFileName);
                }
                if (AnswerText.IsNullOrEmpty()) return null;
                var searchPath = AnswerText.Contains('|')
                                     ? AnswerText.Split('|')[0]
                                     : AnswerText;
                var srcPath = Path.Combine(Parent.FormEntry.DataDirectory,
                                           searchPath.ToValidFileName());
                if (!AppConfig.FileSystem.FileExists(srcPath)) return null;
                return srcPath;
            }
        }

        public string BinaryPath { get; set; }

        /// <summary>
        /// Clears _imagePath and Icon first so a stale image does not survive a new answer, then
        /// tries a local file before asking the file loader.
        /// </summary>
        public void FetchDynamicImage()
        {
            _imagePath = null;
            Icon = null;
            var localPath = ImageFilePath;

            if (AnswerText.IsNullOrEmpty() && Model.MediaFileName.IsNullOrEmpty())
            {
                BinaryPath = null;
                _imagePath = null;
                return;
            }

            // There is neither a file on disk nor a parsable URL, so nothing can be loaded and the
            // not-found icon is shown.
            if (localPath.IsNullOrEmpty() && ImageUri == null)
            {
                Icon = SystemIcon.NotFound.ToString();
                return;
            }

            if (!localPath.IsNullOrEmpty())
            {
                _imagePath = localPath;
                return;
            }

            // The callback runs later on the background worker and drops its result if the model
            // is gone or the answer no longer equals the reported uri. A successful download is
            // resized to the form's image size, and a failure sets the not-found icon.
            var filePath = FileLoader.RequestFilePath(AnswerText,
                                                      (path, uri) =>
                                                      {
                                                          Parent?.BgWorker.Schedule(() =>
                                                              {
                                                                  if (Model == null) return;
                                                                  if (AnswerText != uri) return;
                                                                  var isFailed = path == FileLoader.FAILED;

                                                                  if (!isFailed)
                                                                  {
                                                                      VirtualUI.D.ResizeImageFile(path, Parent.ImgResizeTo);
                                                                  }

                                                                  _imagePath = isFailed ? null : path;
                                                                  Icon = isFailed ? SystemIcon.NotFound.ToString() : null;
                                                                  VView.UpdateUI();
                                                              },
                                                           isPriority: false);
                                                      });

            // A returned path already on disk is used at once; otherwise the value is matched
            // against the FAILED and DOWNLOADING markers, and any other value leaves both fields
            // cleared until the callback fires.
            if (AppConfig.FileSystem.FileExists(filePath))
            {
                _imagePath = filePath;
            }
            else switch (filePath)
            {
                case FileLoader.FAILED:
                    Icon = SystemIcon.NotFound.ToString();
                    break;
                case FileLoader.DOWNLOADING:
                    Icon = SystemIcon.Loading.ToString();
                    break;
            }
        }

        /// <summary>
        /// Enlarging needs the element's enlargeOnPress attribute to be present and non-empty;
        /// navigation errors are logged and reported to the user instead of propagating.
        /// </summary>
        public void ImageTapped()
        {
            if (!Model.FormElement.Attributes.ContainsKey("enlargeOnPress"))
                return;
            if (Model.FormElement.Attributes["enlargeOnPress"].IsNullOrEmpty())
                return;

            try
            {
                AppConfig.Navigation.Navigate(AppView.ImageDisplay, Model.LongText, VView.Image?.Path);
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error(ex, location: nameof(ImageTapped));
                Parent.ShowAlert(VirtualUI.T.CouldNotDisplayImage);
            }
        }

        public override void RefreshWidget(FormElementStateChange changeFlag = FormElementStateChange.None)
        {
            switch (changeFlag)
            {
                // Changes made while IgnoreDataChange is set are skipped. Otherwise the new answer
                // is cached and a refetch goes to the scheduler with the parent's saving flag and
                // the 500 ms delay; for sections with a media file the scheduler is null, so only
                // the redraw happens.
                case FormElementStateChange.AnswerText:
                    if (IgnoreDataChange)
                        return;
                    AnswerText = Model.AnswerText;
                    _dynamicImageScheduler?.ScheduleOrRunNow(Parent.IsSavingCurrentScreen,
                                                             DYNAMIC_IMAGE_DELAY_MS);
                    VView.UpdateUI();
                    break;
                case FormElementStateChange.QuestionText:
                    VView.UpdateUI();
                    base.RefreshWidget(changeFlag);
                    break;
                case FormElementStateChange.HintText:
                    VView.UpdateUI();
                    base.RefreshWidget(changeFlag);
                    break;
                default:
                    base.RefreshWidget(changeFlag);
                    break;
            }
        }

        /// <summary>
        /// Returns null rather than an empty StringData when there is no answer text.
        /// </summary>
        public override IAnswerData GetAnswer()
        {
            StringData answer = null;

            if (AnswerText.HasValue())
            {
                answer = new StringData(AnswerText);
            }

            return answer;
        }

        public override void ClearAnswer()
        {
        }

        /// <summary>
        /// The scheduler is disposed and cleared before base cleanup, so a repeated Dispose finds
        /// nothing left to release.
        /// </summary>
        public override void Dispose()
        {
            _dynamicImageScheduler?.Dispose();
            _dynamicImageScheduler = null;
            base.Dispose();
        }
    }
}

/*
 * Drives an image question in a form: capturing from the camera, choosing from the gallery,
 * downloading from a URL, editing in a sketch view, or fetching a server-held image by name. Each
 * result is copied into a timestamp-named local file, and that file name becomes the answer. The
 * answer text may carry geo data after a pipe; the constructor and RefreshWidget split it into
 * _binaryName and _geoData, and GetAnswer joins them back. The command handlers only navigate to
 * other views, and a returned file is handled by SetBinaryData, which copies it through SetFile,
 * reads GPS data, saves the answer and then refreshes the bindings. ImgDate hot data set before
 * navigation decides the new file name and is cleared after the save, and widgets not capturing
 * from a URL resolve their name through FetchDynamicImage, debounced by a one-shot timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using NRosa.Common.Utils;
using NRosa.Core.Model;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Instance;
using NRosa.Form.Api;
using ServiceStack.Text;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;
using Synotec.Mobile.Utils;
using Synotec.Mobile.Workers;
using NRosa.Xpath;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
    public class ImageWidgetVM : BinaryWidgetVM
    {
        /// <summary>
        /// Location text taken from the part of the answer after the pipe, or read from the image
        /// file's GPS data in SetBinaryData; null or empty hides the geo row and leaves geo out of
        /// the answer.
        /// </summary>
        private string _geoData;
        /// <summary>
        /// One-shot 500 ms timer, created only for dynamic images; it is null otherwise and after
        /// Dispose, which makes ResetDynamicImageTimer do nothing.
        /// </summary>
        private Timer _dynamicImageTimer;

        public ImageWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent)
        {
            Capture_Command = new DelegateCommand(Capture_Execute);
            Choose_Command = new DelegateCommand(Choose_Execute);
            ImageDisplay_Command = new DelegateCommand(ImageDisplay_Execute);
            Geo_Command = new DelegateCommand(Geo_Execute);

            // Only the first two pipe-separated parts are used: "a.jpg|x|y" gives name "a.jpg" and
            // geo "x". Without a pipe, _binaryName is not touched here.
            if (!string.IsNullOrEmpty(Model.AnswerText) && Model.AnswerText.Contains("|")) // Image text contains geo data too
            {
                var parts = Model.AnswerText.Split('|');
                _binaryName = parts[0];
                _geoData = parts[1];
            }

            // Must come after the split, because the geo text is built from _geoData.
            SetInfoText();

            if (IsDynamicImage)
            {
                // AutoReset false makes each restart fire once, so several data changes within 500
                // ms cause a single fetch; Elapsed runs on a thread-pool thread, not the UI
                // thread.
                _dynamicImageTimer = new Timer(500) { AutoReset = false };
                _dynamicImageTimer.Enabled = false;
                _dynamicImageTimer.Elapsed += HandleDynamicImageTimerElapsed;

                // Fetch at once only when BinaryPath is non-empty; later fetches go through the
                // timer after data changes.
                if (ImageDisplay_Visible)
                {
                    FetchDynamicImage();
                }
            }
        }

        public bool IsDynamicImage
        {
            // True whenever CaptureFromUrl is false, so a widget that captures from the camera
            // also resolves its name through FetchDynamicImage.
            get { return !CaptureFromUrl; }
        }

        public bool IncludeGeo
        {
            // Any non-empty includeGeo value turns the feature on, even the text "false".
            get { return Model.FormElement.Attributes.ContainsKey("includeGeo") && !string.IsNullOrEmpty(Model.FormElement.Attributes["includeGeo"]); }
        }

        public bool FastAcquisition
        {
            get
            {
                // Has no effect without IncludeGeo; Capture_Execute passes it to CaptureLocation
                // both inverted and as is.
                return IncludeGeo && Model.FormElement.Attributes.ContainsKey("fastAcquisition") && !string.IsNullOrEmpty(Model.FormElement.Attributes["fastAcquisition"]);
            }
        }

        public GeoMapType MapDisplayType
        {
            get
            {
                // An unrecognized displayKind value, like a missing key, falls back to Standard.
                return Model.FormElement.GetAttributeValueEnum("displayKind", GeoMapType.Standard);
            }
        }

        public int GeoAccuracy
        {
            get
            {
                // Defaults to 10 when the accuracy attribute is missing; a present but unparsable
                // value leaves result at 0, because TryParse writes 0 on failure.
                var result = 10;

                if (Model.FormElement.Attributes.ContainsKey("accuracy"))
                {
                    int.TryParse(Model.FormElement.Attributes["accuracy"], out result);
                }

                return result;
            }
        }

        private void SetInfoText()
        {
            // Both texts are cleared first, so with no image or with an icon showing, no stale
            // hint or location remains.
            Info_Text = string.Empty;
            Geo_Text = string.Empty;

            if (!Info_Visible)
            {
                return;
            }

            // The read-only hint matches ImageDisplay_Execute opening a viewer instead of the
            // sketch editor.
            Info_Text = IsReadOnly ? AppStrings.Current.TapOnImageHintViewOnly : AppStrings.Current.TapOnImageHint;

            var geoPos = GeoUtils.ToGeoPosition(_geoData);
            if (geoPos != null)
            {
                Geo_Text = geoPos.GetDisplayText(AppConfig.DeviceInfo.IsWide, AppConfig.Provider.MeasurementType, false);
            }
        }

        public bool ApplyWatermark
        {
            // Either attribute enables the watermark; the watermark text function tries the
            // template before the formula.
            get { return Model.FormElement.GetAttributeValue("templateValue").HasValue() || Model.FormElement.GetAttributeValue("formulaValue").HasValue(); }
        }

        public string WatermarkBgColor
        {
            get { return Model.FormElement.GetAttributeValue("watermarkBgColor") ?? "transparent"; }
        }

        public ScreenDesignFontStyle WatermarkStyle
        {
            get { return Model.FormElement.FromJsonAttribute<ScreenDesignFontStyle>("watermarkStyle") ?? new ScreenDesignFontStyle(); }
        }

        public ScreenDesignAlignment WatermarkAlignment
        {
            get { return Model.FormElement.GetAttributeValueEnum("watermarkAlignment", ScreenDesignAlignment.TopLeft); }
        }

        public bool EnableWatermarkStrokeOutline
        {
            // Only an explicit true turns the outline on; a null result counts as off.
            get { return Model.FormElement.GetAttributeValue("enableWatermarkStrokeOutline").ToBoolOrNull() == true; }
        }

        public override bool IsReadOnly
        {
            // Locked while a dynamic image downloads, which also hides capture, choose and clear
            // until the Loading icon is replaced.
            get { return ImageDisplay_Icon == SystemIcon.Loading || Model.IsReadOnly; }
        }

        #region Info

        public string Info_Text { get; set; }

        public bool Info_Visible
        {
            // Hidden while a Loading or NotFound icon is shown.
            get { return Model != null && !string.IsNullOrEmpty(BinaryPath) && ImageDisplay_Icon == null; }
        }

        #endregion

        #region Geo

        public string Geo_Text { get; private set; }

        public bool Geo_Visible
        {
            get { return !string.IsNullOrEmpty(_geoData); }
        }

        public DelegateCommand Geo_Command { get; private set; }

        #endregion

        #region Capture

        public bool Capture_Visible
        {
            // Hidden once an answer can be cleared, so the user has to clear before capturing
            // again.
            get { return !Clear_Visible && !IsReadOnly && ImageDisplay_Icon == null; }
        }

        public string Capture_Text
        {
            get { return DisplayHorizontal ? AppStrings.Current.Capture : AppStrings.Current.CaptureImage; }
        }

        public DelegateCommand Capture_Command { get; private set; }

        #endregion

        #region Choose

        public string Choose_Text
        {
            get { return DisplayHorizontal ? AppStrings.Current.Choose : AppStrings.Current.ChooseImage; }
        }

        public bool Choose_Visible
        {
            // Same rules as Capture_Visible, and ForceCapture also removes the gallery option.
            get { return !ForceCapture && !Clear_Visible && !IsReadOnly && ImageDisplay_Icon == null; }
        }

        public DelegateCommand Choose_Command { get; private set; }

        #endregion

        #region ImageDisplay

        public SystemIcon? ImageDisplay_Icon { get; set; }

        public bool ImageDisplay_Visible
        {
            get { return Model != null && !string.IsNullOrEmpty(BinaryPath); }
        }

        public override bool Clear_Visible
        {
            // A NotFound icon still allows clearing, so a broken reference can be removed; a
            // Loading icon does not.
            get { return base.Clear_Visible && (ImageDisplay_Icon == null || ImageDisplay_Icon == SystemIcon.NotFound); }
        }

        public string ImageDisplay_ImagePath
        {
            get { return BinaryPath; }
        }

        public DelegateCommand ImageDisplay_Command { get; private set; }

        #endregion

        #region Common Methods

        public override void RefreshWidget(FormElementStateChange changeFlag)
        {
            base.RefreshWidget(changeFlag);

            if (changeFlag == FormElementStateChange.DataChanged)
            {
                // Set by SetBinaryData around its own save, so the answer it has just written is
                // not split again and does not restart the timer.
                if (IgnoreDataChange)
                {
                    return;
                }

                // Same "name|geo" split as on construction; a plain name clears the previous geo
                // data.
                if (!string.IsNullOrEmpty(Model.AnswerText) && Model.AnswerText.Contains("|")) // Image text contains geo data too
                {
                    var parts = Model.AnswerText.Split('|');
                    _binaryName = parts[0];
                    _geoData = parts[1];
                }
                else
                {
                    _binaryName = Model.AnswerText;
                    _geoData = null;
                }

                // Restarts the debounce so the new name is fetched 500 ms after the last change.
                ResetDynamicImageTimer();
                RaiseAllBindPropertiesChanged();
            }

            if (changeFlag == FormElementStateChange.Enabled)
            {
                // An enabled change can flip IsReadOnly, which picks the hint text and the capture
                // and choose visibility.
                SetInfoText();
                RaisePropertyChanged("Info_Text");
                RaisePropertyChanged("Capture_Visible");
                RaisePropertyChanged("Choose_Visible");
            }
        }

        public void Capture_Execute(object parameter)
        {
            if (CaptureFromUrl)
            {
                DoCaptureFromUrl();
            }
            else
            {
                // These flags tell SetFile how to treat the returned file: delete the temporary
                // capture after copying and, with CopyToGallery, also copy it to the gallery.
                IsWaitingForData = true;
                DeleteSourceFile = true;
                _isCapture = true;

                var param = new List<object>();

                if (IncludeGeo)
                {
                    // No capture starts without GPS; the alert is the only result.
                    if (!AppConfig.Geo.HasGPS)
                    {
                        ParentVM.SetAlert(AppStrings.Current.EnableGPS, true);
                        return;
                    }
                    // Location capture starts before the camera opens, and the later failure paths
                    // below stop it with RaiseLocationCapturedAndStop.
                    AppConfig.Geo.CaptureLocation(null, 30, GeoAccuracy, !FastAcquisition, true, FastAcquisition);
                }

                try
                {
                    string destFilePath = AppConfig.TempImageCapturePath;

                    // The capture view receives the destination path, the geo flag and, when a
                    // watermark applies, the watermarker, in that order.
                    param.AddRange(new object[] { destFilePath, IncludeGeo });

                    // ImgDate set now later decides the file name in SetFile; any XPathException
                    // during this setup cancels the capture with an alert.
                    EvaluationContext.InitHotData(Model.DataName);
                    EvaluationContext.SetHotData(HotDataType.ImgDate, DateTime.Now);
                    if (ApplyWatermark)
                    {
                        param.AddRange(GenWatermarkParams());
                    }
                }
                catch (XPathException ex)
                {
                    AppConfig.Geo.RaiseLocationCapturedAndStop();
                    SetAlert(ex.Message, true);
                    IsWaitingForData = false;
                    return;
                }

                // The callback handles only failure; a captured file is delivered separately and
                // not through this callback.
                AppConfig.Navigation.Navigate(AppView.ExtImageCapture, param.ToArray(), success => {
                    if (!success)
                    {
                        AppConfig.Geo.RaiseLocationCapturedAndStop();
                        SetAlert(AppStrings.Current.CouldNotCaptureImage, true);
                        IsWaitingForData = false;
                    }
                });
            }
        }

        public void Choose_Execute(object parameter)
        {
            IsWaitingForData = true;
            // Gallery files are not deleted after being copied, and _isCapture false keeps them
            // from being copied back to the gallery.
            DeleteSourceFile = false;
            _isCapture = false;

            var param = new List<object>();

            try
            {
                EvaluationContext.InitHotData(Model.DataName);
                EvaluationContext.SetHotData(HotDataType.ImgDate, DateTime.Now);
                // GenWatermarkParams adds nothing when no watermark applies, so the select view
                // may receive an empty array.
                param.AddRange(GenWatermarkParams());
            }
            catch (XPathException ex)
            {
                SetAlert(ex.Message, true);
                IsWaitingForData = false;
                return;
            }

            AppConfig.Navigation.Navigate(AppView.ExtImageSelect, param.ToArray(), success => {
                if (!success)
                {
                    SetAlert(AppStrings.Current.CouldNotCaptureImage, true);
                    IsWaitingForData = false;
                }
            });
        }

        private object[] GenWatermarkParams()
        {
            // Without templateValue or formulaValue no watermarker is created, and callers append
            // nothing.
            if (!ApplyWatermark)
            {
                return new object[0];
            }

            var watermarker = AppConfig.DeviceInfo.GetWatermarker();
            watermarker.BgColor = WatermarkBgColor;
            watermarker.Style = WatermarkStyle;
            watermarker.Alignment = WatermarkAlignment;
            watermarker.EnableWatermarkStrokeOutline = EnableWatermarkStrokeOutline;

            // The text is evaluated only when TextFn is called, so it reflects form values and hot
            // data at that moment; a template wins over a formula, and an evaluation error raises
            // an alert and gives an empty watermark.
            watermarker.TextFn = () =>
            {
                try
                {
                    string result;

                    var template = Model.FormElement.GetAttributeValue("templateValue");
                    if (template.HasValue())
                    {
                        result = Model.EvalText(template, null, false);
                        return result;
                    }

                    var formula = Model.FormElement.GetAttributeValue("formulaValue");
                    if (formula.HasValue())
                    {
                        result = Model.EvalFormula(formula);
                        return result;
                    }
                }
                catch (XPathException ex)
                {
                    SetAlert(ex.Message, true);
                }

                return string.Empty;
            };

            return new object[] { watermarker };
        }

        public void ImageDisplay_Execute(object parameter)
        {
            if (IsReadOnly)
            {
                // Read-only users get a viewer with the question's long text; others open the
                // sketch editor on the current file.
                AppConfig.Navigation.Navigate(AppView.ImageDisplay, new object[] { Model.LongText, BinaryPath }, success => {
                    if (!success)
                    {
                        SetAlert(AppStrings.Current.CouldNotDisplayImage, true);
                    }
                });
            }
            else
            {
                IsWaitingForData = true;
                // The sketch's output file is deleted once SetFile has copied it under a new name.
                DeleteSourceFile = true;
                _isCapture = false;

                if (_binaryName != null)
                {
                    // Reusing the original image's creation date as ImgDate names the edited copy
                    // after that date rather than the editing time; with no date found, SetFile
                    // falls back to SystemTime.Now.
                    DateTime? d = _binaryName.GetMediaCreateDate();
                    if (d != null)
                    {
                        EvaluationContext.InitHotData(Model.DataName);
                        EvaluationContext.SetHotData(HotDataType.ImgDate, d.Value);
                    }
                }

                AppConfig.Navigation.Navigate(AppView.SketchCapture, new object[] { this, BinaryPath }, success => {
                    if (!success)
                    {
                        SetAlert(AppStrings.Current.CouldNotCaptureImage, true);
                        IsWaitingForData = false;
                    }
                });
            }
        }

        public void Geo_Execute(object parameter)
        {
            // Nothing happens without geo data or when it cannot be turned into a position.
            if (string.IsNullOrEmpty(_geoData))
            {
                return;
            }

            var geoPos = GeoUtils.ToGeoPosition(_geoData);
            if (geoPos == null)
            {
                return;
            }

            geoPos.Title = QuestionText_Text;
            geoPos.Subtitle = HelpText_Text;

            // A single-point map titled with the question text, shown in the configured map style.
            AppConfig.Navigation.Navigate(AppView.MapDisplay, new object[] { new List<GeoPosition> { geoPos }, QuestionText_Text, false, MapDisplayType }, null);
        }

        public override IAnswerData GetAnswer()
        {
            StringData answer = null;

            // No answer is returned unless a name is set and that file exists locally, so a
            // missing file saves as no answer.
            if (_binaryName.HasValue() && AppConfig.FileSystem.FileExists(BinaryPath))
            {
                answer = new StringData(_binaryName);

                // Geo data is stored only when includeGeo is set, giving "name|geo".
                if (IncludeGeo && !string.IsNullOrEmpty(_geoData))
                {
                    answer = new StringData(_binaryName + "|" + _geoData);
                }
            }

            return answer;
        }

        public override void ClearAnswer()
        {
            // Geo data is dropped before the base clear, so SetInfoText below shows no location.
            _geoData = null;

            base.ClearAnswer();

            // Clearing also drops a Loading or NotFound icon, which makes capture and choose
            // available again.
            ImageDisplay_Icon = null;

            SetInfoText();

            RaisePropertyChanged("IsReadOnly");
            RaisePropertyChanged("Clear_Visible");
            RaisePropertyChanged("Capture_Visible");
            RaisePropertyChanged("Choose_Visible");
            RaisePropertyChanged("ImageDisplay_Visible");
            RaisePropertyChanged("ImageDisplay_ImagePath");
            RaisePropertyChanged("Info_Visible");
            RaisePropertyChanged("Info_Text");
            RaisePropertyChanged("Geo_Visible");
            RaisePropertyChanged("Geo_Text");
        }

        public override void SetBinaryData(string result)
        {
            // Oversized files are rejected before anything is copied; a null result skips the
            // check and SetFile then clears the file.
            if (result.HasValue()) // Check file size
            {
                var checkResult = IsFileTooLarge(result);
                if (checkResult.Failed)
                {
                    SetAlert(checkResult.Message, true);
                    IsWaitingForData = false;
                    return;
                }
            }

            // SetFile runs under _binaryLock because the dynamic-image path can reach
            // SetBinaryData from the timer's thread-pool thread.
            lock (_binaryLock)
            {
                SetFile(result);
            }

            IsWaitingForData = false;

            #region GPS data

            // Reset first, so a new image never keeps the previous image's location; without
            // includeGeo no geo is read at all.
            _geoData = null;
            if (IncludeGeo && !string.IsNullOrEmpty(BinaryPath))
            {
                // The file may had received from an external app, and no geo data is assigned to it
                // Therefore we extract it from the file, the assumption is that an external app would burn gps to the file
                // And this would not affect the data captured in-app, as the file is slightly different from the original

                var geoFromFile = AppConfig.Geo.GetGpsDataFromImage(BinaryPath);
                if (geoFromFile != null)
                {
                    _geoData = geoFromFile.ToDataString();
                }
            }

            #endregion

            // Makes the DataChanged branch of RefreshWidget return early during this save, so the
            // answer just written is not split again.
            IgnoreDataChange = true;
            ParentVM.SaveAnswer(GetAnswer(), Model.FormIndex, evaluateConstraints: ValidateConstraintsInline, ignoreValidationTrigger: true);
            IgnoreDataChange = false;

            EvaluationContext.ClearHotData(); // This is to prevent ImgDate data from affecting the next element

            #region Notify UI databindings

            RaisePropertyChanged("BinaryPath");
            RaisePropertyChanged("Clear_Visible");
            SetInfoText();
            RaisePropertyChanged("Capture_Visible");
            RaisePropertyChanged("Choose_Visible");
            RaisePropertyChanged("ImageDisplay_ImagePath");
            RaisePropertyChanged("ImageDisplay_Visible");
            RaisePropertyChanged("Info_Text");
            RaisePropertyChanged("Info_Visible");
            RaisePropertyChanged("Geo_Visible");
            RaisePropertyChanged("Geo_Text");
            #endregion
        }

        protected override void SetFile(string filePath)
        {
            // The previous local file is deleted before anything is copied in, also when the new
            // path is null.
            if (_binaryName != null)
            {
                DeleteBinary();
            }

            if (filePath == null)
            {
                _binaryName = null;
            }
            else
            {
                string extension = Path.GetExtension(filePath);
                DateTime now = SystemTime.Now;

                // Create new file name from current time (with year first so order is preserved for sorting)
                if (EvaluationContext.HasHotData(HotDataType.ImgDate))
                {
                    now = (DateTime)EvaluationContext.GetHotData(HotDataType.ImgDate);
                }

                // The pattern gives 18 digits (two-digit year, month, day, hour, minute, second
                // and six fraction digits) followed by the source extension, such as ".jpg".
                _binaryName = now.ToString("yyMMddHHmmssffffff") + extension;

                // BinaryPath is read after the new name is set, so the copy lands under the new
                // name.
                string destinationFilePath = BinaryPath;
                AppConfig.FileSystem.FileCopy(filePath, destinationFilePath);

                if (DeleteSourceFile)
                {
                    AppConfig.FileSystem.FileDelete(filePath);
                }

                // _isCapture is reset after each file, so only a camera capture started by
                // Capture_Execute reaches the gallery; choose, sketch and download results do not.
                if (_isCapture && CopyToGallery)
                {
                    AppConfig.DeviceInfo.CopyToGallery(ParentVM.Context, BinaryPath);
                }
            }

            _isCapture = false;
        }

        private void DoCaptureFromUrl()
        {
            string url = TargetUrl;
            try
            {
                ParentVM.SetBusy(true, AppStrings.Current.Downloading);
                string destinationFile = AppConfig.TempImageCapturePath;

                // The extension is taken from the raw URL before data names are replaced; only
                // ".png", in any letter case, switches the temporary file from .jpg.
                string ext = Path.GetExtension(url);
                if (ext != null && ext.ToLowerSafe() == ".png")
                {
                    destinationFile = destinationFile.Replace(".jpg", ".png");
                }

                url = FormulaUtils.ReplaceDataNames(ParentVM.FormController.FormDef, url, Model.FormIndex);

                #region Download file

                // The response is copied in 1 MB (1048576-byte) chunks until Read returns 0.
                using (Stream stream = new WebDownload(30000).OpenRead(new Uri(url)))
                {
                    using (FileStream fileStream = AppConfig.FileSystem.FileOpen(destinationFile, FileMode.Create))
                    {
                        int bytesReceived;
                        var buffer = new byte[1048576];
                        while ((bytesReceived = stream.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            fileStream.Write(buffer, 0, bytesReceived);
                        }
                        fileStream.Flush();
                        fileStream.Close();
                    }
                }

                #endregion

                // The download is resized to the form's size and then treated as a capture, with
                // DeleteSourceFile removing the temporary file after SetFile copies it.
                AppConfig.DeviceInfo.ResizeImageFile(destinationFile, ParentVM.ImgResizeTo);

                DeleteSourceFile = true;
                SetBinaryData(destinationFile);
            }
            catch (Exception ex)
            {
                // The URL, with data names replaced if that step was reached, is attached to the
                // logged exception; every failure, including a malformed URL or a network error,
                // ends in the same alert.
                ex.Data["TargetUrl"] = url;
                AppConfig.Logger.Error("BinaryWidget.FetchAnswerFromUrl", ex);
                SetAlert(AppStrings.Current.CouldNotCaptureImage, true);
            }
            finally
            {
                ParentVM.SetBusy(false);
            }
        }

        #endregion

        #region Dynamic Images (Requires online visiblity)

        public void ResetDynamicImageTimer()
        {
            if (_dynamicImageTimer != null)
            {
                _dynamicImageTimer.Enabled = false;
                // Turning Enabled off and on restarts the full 500 ms interval instead of letting
                // an earlier countdown fire.
                _dynamicImageTimer.Enabled = true;
            }
        }

        private void HandleDynamicImageTimerElapsed(object sender, ElapsedEventArgs e)
        {
            FetchDynamicImage();
        }

        public void FetchDynamicImage()
        {
            // DeleteSourceFile false leaves the file handed over by FileLoader in place after
            // SetFile copies it.
            ImageDisplay_Icon = null;
            DeleteSourceFile = false;

            if (!_binaryName.HasValue())
            {
                // With no name, SetBinaryData(null) removes any local file and saves an empty
                // answer.
                SetBinaryData(null);
                return;
            }

            if (AppConfig.FileSystem.FileExists(BinaryPath)) // image existed locally
            {
                // Already present locally: only the bindings need refreshing, with no copy or
                // save.
                RaisePropertyChanged("BinaryPath");
                RaisePropertyChanged("ImageDisplay_ImagePath");
                return;
            }

            // The callback can run after this method has returned, so it checks that the widget is
            // still alive and still shows the same name before using the path.
            var result = FileLoader.RequestFilePath(_binaryName, (path, uri) => { // callback if still waiting
                if (Model == null) // widget has been disposed
                {
                    return;
                }

                if (_binaryName != uri) // widget has been reused for a different image
                {
                    return;
                }

                if (path == "FAILED")
                {
                    ShowNotFoundImage();
                    return;
                }

                ImageDisplay_Icon = null;
                SetInfoText();

                AppConfig.DeviceInfo.ResizeImageFile(path, ParentVM.ImgResizeTo);
                // SetBinaryData copies the file under a new timestamp name, so the answer then
                // names the local copy and the next fetch takes the local branch.
                SetBinaryData(path);

                RaisePropertyChanged("IsReadOnly");
            }, noCache: false);

            // FileLoader answers at once with "FAILED", "DOWNLOADING" or the path of a ready file.
            if (result == "FAILED")
            {
                ShowNotFoundImage();
                return;
            }

            if (result == "DOWNLOADING") // still waiting for external response
            {
                // The Loading icon makes the widget read-only and hides the hint, capture, choose
                // and clear controls until the callback replaces it.
                ImageDisplay_Icon = SystemIcon.Loading;
                SetInfoText();
                RaisePropertyChanged("IsReadOnly");
                RaisePropertyChanged("Info_Text");
                RaisePropertyChanged("Info_Visible");
                RaisePropertyChanged("Clear_Visible");
                RaisePropertyChanged("Capture_Visible");
                RaisePropertyChanged("Choose_Visible");
                RaisePropertyChanged("ShowIcon");
                return;
            }

            // value is file path
            SetInfoText();
            SetBinaryData(result);
            RaisePropertyChanged("IsReadOnly");
        }

        private void ShowNotFoundImage()
        {
            // Forms with a designer revision below 101 treat a missing image as no answer and
            // clear it; newer ones keep the answer and show the NotFound icon, from which the user
            // can still clear.
            if (ParentVM.FormController.DesignerRev < 101)
            {
                ImageDisplay_Icon = null;
                SetInfoText();
                SetBinaryData(null);
                RaisePropertyChanged("IsReadOnly");
            }
            else
            {
                ImageDisplay_Icon = SystemIcon.NotFound;
                SetInfoText();
                RaisePropertyChanged("IsReadOnly");
                RaisePropertyChanged("Info_Text");
                RaisePropertyChanged("Info_Visible");
                RaisePropertyChanged("Clear_Visible");
                RaisePropertyChanged("Capture_Visible");
                RaisePropertyChanged("Choose_Visible");
                RaisePropertyChanged("ShowIcon");
            }
        }

        #endregion

        #region Disposal

        public override void Dispose()
        {
            // Stopping and unhooking the timer keeps later elapses from fetching into a disposed
            // widget, and nulling it makes ResetDynamicImageTimer do nothing.
            if (_dynamicImageTimer != null)
            {
                _dynamicImageTimer.Stop();
                _dynamicImageTimer.Elapsed -= HandleDynamicImageTimerElapsed;
                _dynamicImageTimer = null;
            }

            base.Dispose();
        }

        #endregion
    }
}

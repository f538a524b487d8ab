/*
 * Presents an image form field, whose image can be captured, picked from the gallery, sketched
 * over, fetched by stored file name or fetched from a URL. Results are passed to SetBinaryData,
 * which checks the size and copies the file to a timestamped name through SetFile. It can also
 * read GPS data from the image, and it then saves the answer to the parent form and refreshes the
 * view. The stored answer is the file name, or "name|geo" when geo is included; Initialise and
 * RefreshWidget split it back into _binaryName and _geoData. Icon holds a loading or not-found
 * marker that feeds the read-only, clear and visibility rules.
 */
using System;
using System.Collections.Generic;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Workers;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.UI;
using NRosa.Core.Model;
using NRosa.Core.Model.Condition;
using NRosa.Form.Api;
using NRosa.Core.Model.Data;
using NRosa.Xpath;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    public class ImageWidgetPR : BinaryWidgetPR<ImageVWidget>
    {
        /// <summary>
        /// Geo text that follows the '|' in the answer; it is null after a clear or when the answer
        /// has no separator.
        /// </summary>
        private string _geoData;

        public ImageWidgetPR(FormEntryPrompt model, FormPR parent) : base(model, parent)
        {
            // Only widgets that do not capture from a URL get a scheduler that reruns
            // FetchDynamicImage, and RefreshWidget uses it when data changes.
            if (IsDynamicImage)
            {
                brf = parent.BgWorker.GetScheduler(FetchDynamicImage);
            }
        }

        protected override void InitialiseView()
        {
            base.InitialiseView();
            VView.CreateLayout(DisplayHorizontal);
            // The capture button hides while the image can be cleared or is read-only. The choose
            // button below also hides when ForceCapture is set.
            VView.CaptureBtn.Set(size: ButtonSize, visibleFn: v => !(CanClear || IsReadOnly), visible: AppConfig.WebForm != null,
                tapped: CaptureTapped);
            VView.ChooseBtn.Set(size: ButtonSize, visibleFn: v => !(ForceCapture || CanClear || IsReadOnly),
                tapped: ChooseTapped);
            // The image control shows when there is a file path or when a loading or not-found
            // icon should be drawn instead.
            VView.Image.Set(pathFn: v => BinaryPath, visibleFn: v => ImageVisible || (Icon.HasValue()), isReadOnlyFn: v => IsReadOnly,
                iconFn : v => Icon, tapped: ImageTapped);
            VView.InfoText.Set(fontColor: VirtualUI.S.Color_TextMediumDark, fontStyle: FontStyle.Italic, fontSize: VirtualUI.S.FontSize_S, textFn: GetInfoText, 
                visibleFn: v => Model != null && BinaryPath.HasValue() && !Icon.HasValue(), visible: AppConfig.WebForm != null);
            VView.GeoText.Set(fontColor: VirtualUI.S.Color_Hyperlink, textFn: GetGeoText,
                visibleFn: v => Model != null && BinaryPath.HasValue() && _geoData.HasValue(), tapped: GeoTextTapped);
        }
        public override void Initialise()
        {
            base.Initialise();
            // Only the first two parts are used, so "a.jpg|geo" gives _binaryName "a.jpg" and
            // _geoData "geo". Without a '|', _binaryName keeps the value the base class gave it.
            if (Model.AnswerText.HasValue() && (Model.AnswerText.Contains("|")))
            {
                var parts = Model.AnswerText.Split('|');
                _binaryName = parts[0];
                _geoData = parts[1];
            }
            // The fetch runs immediately only when a path already exists; otherwise it waits for a
            // data change.
            if (IsDynamicImage && ImageVisible)
            {
                FetchDynamicImage();
            }
        }

        public string Icon { get; set; }

        /// <summary>
        /// Any widget that does not capture from a URL counts as dynamic and resolves its stored
        /// name through FileLoader.
        /// </summary>
        public bool IsDynamicImage => !CaptureFromUrl;
        /// <summary>
        /// The image can be cleared when it is editable and either shows the not-found icon or
        /// holds a file with no icon over it.
        /// </summary>
        protected override bool CanClear => (!IsReadOnly) && (Icon == SystemIcon.NotFound.ToString() || (!Icon.HasValue() && _binaryName.HasValue()));
        public bool ImageVisible => Model != null && BinaryPath.HasValue();
        /// <summary>
        /// The loading icon makes the widget read-only, so taps and buttons are blocked while a
        /// download is pending.
        /// </summary>
        public bool IsReadOnly => (Icon == SystemIcon.Loading.ToString()) || Model.IsReadOnly;
        /// <summary>
        /// Any non-empty "includeGeo" value turns geo on.
        /// </summary>
        public bool IncludeGeo => Model.FormElement.Attributes.ContainsKey("includeGeo") && Model.FormElement.Attributes["includeGeo"].HasValue();
        /// <summary>
        /// A "displayKind" naming no GeoMapType member gives the standard map, like a missing one.
        /// </summary>
        public GeoMapType MapDisplayType => Model.FormElement.GetAttributeValueEnum("displayKind", GeoMapType.Standard);
        /// <summary>
        /// Defaults to 10 metres when the attribute is absent. An unparseable value gives 0,
        /// because TryParse writes 0 to acc on failure.
        /// </summary>
        public int GeoAccuracy
        {
            get
            {
                int acc = 10;
                if (Model.FormElement.Attributes.ContainsKey("accuracy"))
                {
                    int.TryParse(Model.FormElement.Attributes["accuracy"], out acc);
                }
                return acc;
            }
        }
        private string OverlayGeo => Model.FormElement.GetAttributeValue("overlayGeo");
        /// <summary>
        /// A tile URL exists only for custom maps, and the global app maps URL is used when the
        /// attribute is empty.
        /// </summary>
        private string MapTileSourceUrl => MapDisplayType != GeoMapType.Custom ? null :
            (!Model.FormElement.GetAttributeValue("mapTileSourceUrl").HasValue() ? AppConfig.Provider.GlobalAppMapsUrl : Model.FormElement.GetAttributeValue("mapTileSourceUrl"));
        /// <summary>
        /// Either attribute enables the watermark; when both are set, TextFn prefers the template.
        /// </summary>
        public bool ApplyWatermark => Model.FormElement.GetAttributeValue("templateValue").HasValue() ||
            Model.FormElement.GetAttributeValue("formulaValue").HasValue();
        public string WatermarkBgColor => Model.FormElement.GetAttributeValue("watermarkBgColor");
        public ScreenDesignFontStyle WatermarkStyle => Model.FormElement.FromJsonAttribute<ScreenDesignFontStyle>("watermarkStyle") ?? new ScreenDesignFontStyle();
        public ScreenDesignAlignment WatermarkAlignment => Model.FormElement.GetAttributeValueEnum("watermarkAlignment", ScreenDesignAlignment.TopLeft);
        public bool EnableWatermarkStrokeOutline => Model.FormElement.GetAttributeValue("enableWatermarkStrokeOutline").ToBoolOrNull() ?? false;
        /// <summary>
        /// Returns empty text while hidden, and a view-only hint when the widget is disabled.
        /// </summary>
        private string GetInfoText(VTextControl v)
        {
            if (!VView.InfoText.Visible)
                return string.Empty;
            return !IsEnabled() ? VirtualUI.T.TapOnImageHintViewOnly : VirtualUI.T.TapOnImageHint;
        }
        /// <summary>
        /// An empty string is returned when the geo text is hidden or cannot be parsed into a
        /// position.
        /// </summary>
        private string GetGeoText(VTextControl v)
        {
            if (!VView.GeoText.Visible) 
                return string.Empty;
            var geoPos = GeoUtils.ToGeoPosition(_geoData);
            return geoPos?.GetDisplayText(VirtualUI.D.IsWide, VirtualUI.P.MeasurementType, false) ?? string.Empty;
        }
        /// <summary>
        /// URL widgets fetch instead of opening the camera. Otherwise the capture is marked so
        /// SetFile deletes the temporary source file and may copy the result to the gallery.
        /// </summary>
        public void CaptureTapped()
        {
            if (CaptureFromUrl)
            {
                FetchAnswerFromTargetUrl();
                return;
            }
            IsWaitingForData = true;
            DeleteSourceFile = true;
            _isCapture = true;

            var pageParams = new List<object>();
            if (IncludeGeo)
            {
                // Geo capture needs GPS, so without it the capture is abandoned and the waiting
                // state is cleared.
                if (!AppConfig.Geo.HasGPS)
                {
                    Parent.ShowAlert(VirtualUI.T.EnableGPS);
                    IsWaitingForData = false;
                    return;
                }
                // Location capture starts before the camera opens so a fix can be ready when the
                // image comes back.
                AppConfig.Geo.CaptureLocation(null, 30, accuracyInMetres: GeoAccuracy);
            }
            try
            {
                var imagePath = AppConfig.TempImageCapturePath;
                // The default external capture receives the temporary image path and the geo flag.
                pageParams.AddRange(new object[] { imagePath, IncludeGeo});
                // Set Hot Data with Capture Start Time
                EvaluationContext.InitHotData(Model.DataName);
                // The capture start time stored as ImgDate is later used by SetFile to name the
                // stored file.
                EvaluationContext.SetHotData(HotDataType.ImgDate, CoreTime.Now);
                if (ApplyWatermark)
                {
                    pageParams.AddRange(GenWatermarkParams());
                }
            }
            catch (XPathException xPathEx)
            {
                // The location capture started above is stopped before the method aborts.
                AppConfig.Geo.RaiseLocationCapturedAndStop();
                Parent.ShowAlert(xPathEx.Message);
                IsWaitingForData = false;
                return;
            }
            // A background file or the basic-camera setting selects the built-in capture page,
            // except on Windows. Its parameter list replaces the external one with a callback, the
            // overlay path, the resize target and any watermark.
            if (Model.MediaFileName.HasValue() || AppConfig.User.BasicCamera)
            {   // Call Custom Native Picture Capture Control if Media File Name is Set
                if (AppConfig.DeviceInfo.OS != DeviceOS.Windows)
                {
                    string backgroundFile = Model.MediaFileName.HasValue() ? System.IO.Path.Combine(Parent.Model.DataDirectory, Model.MediaFileName) : null;
                    pageParams.Clear();
                    pageParams.AddRange(new object[] { (Action<string>)HandleImagePath, backgroundFile, Parent.ImgResizeTo});
                    if (ApplyWatermark)
                    {
                        pageParams.AddRange(GenWatermarkParams());
                    }
                    
                    IsWaitingForData = true;
                    AppConfig.Navigation.Navigate(AppView.ImageCapture, pageParams.ToArray(), success =>
                    {
                        if (!success)
                            IsWaitingForData = false;
                    });
                    return;
                }
            }
            // Windows cannot show the overlay, so it warns and falls through to the external
            // capture without it.
            if (Model.MediaFileName.HasValue() && AppConfig.DeviceInfo.OS == DeviceOS.Windows)
            {   // Display warning
                Parent.ShowAlert(VirtualUI.T.OverlayNotSupported);
            }
            AppConfig.Navigation.Navigate(AppView.ExtImageCapture, pageParams.ToArray(), success =>
            {
                if (!success)
                {
                    AppConfig.Geo.RaiseLocationCapturedAndStop();
                    Parent.ShowAlert(VirtualUI.T.CouldNotCaptureImage);
                    IsWaitingForData = false;
                }
            });
        }
        /// <summary>
        /// A gallery pick keeps its source file (DeleteSourceFile is false) and is not a capture,
        /// so it is never copied back to the gallery.
        /// </summary>
        public void ChooseTapped()
        {
            IsWaitingForData = true;
            DeleteSourceFile = false;
            _isCapture = false;
            var pageParams = new List<object>();
            try
            {
                // Set Hot Data with Capture Start Time
                EvaluationContext.InitHotData(Model.DataName);
                EvaluationContext.SetHotData(HotDataType.ImgDate, CoreTime.Now);
                // No ApplyWatermark check is needed here, because GenWatermarkParams returns an
                // empty array when the watermark is off.
                pageParams.AddRange(GenWatermarkParams());
            }
            catch (XPathException xPathEx)
            {
                Parent.ShowAlert(xPathEx.Message);
                IsWaitingForData = false;
                return;
            }
            AppConfig.Navigation.Navigate(AppView.ExtImageSelect, pageParams.ToArray(), success =>
            {
                if (!success)
                {
                    Parent.ShowAlert(VirtualUI.T.CouldNotCaptureImage);
                    IsWaitingForData = false;
                }
            });
        }
        /// <summary>
        /// Returns one configured watermarker, or nothing. Its text is evaluated lazily through
        /// TextFn, trying the template first and then the formula. An XPath error shows an alert
        /// and yields empty text.
        /// </summary>
        private object[] GenWatermarkParams()
        {
            if (!ApplyWatermark) return Array.Empty<object>();

            var watermarker = VirtualUI.D.GetWatermarker();
            watermarker.Style = WatermarkStyle;
            watermarker.BgColor = WatermarkBgColor;
            watermarker.Alignment = WatermarkAlignment;
            watermarker.EnableWatermarkStrokeOutline = EnableWatermarkStrokeOutline;
            watermarker.TextFn = () =>
            {
                try
                {
                    var tmplString = Model?.FormElement?.GetAttributeValue("templateValue");
                    if (tmplString.HasValue())
                        return Model?.EvalText(tmplString);

                    var formulaValue = Model?.FormElement?.GetAttributeValue("formulaValue");
                    if (formulaValue.HasValue())
                        return Model?.EvalFormula(formulaValue);
                    return string.Empty;
                }
                catch (XPathException xPathEx)
                {
                    Parent?.ShowAlert(xPathEx.Message);
                    return string.Empty;
                }
            };

            return new object[] { watermarker };
        }
        /// <summary>
        /// Taps are ignored while an icon is shown or another widget is awaiting data. A read-only
        /// image opens the viewer, and an editable one opens the sketch page with this presenter.
        /// </summary>
        public void ImageTapped()
        {
            if (Icon.HasValue() || Parent.FindWaitingWidget() != null) return;
            if (IsReadOnly)
            {
                AppConfig.Navigation.Navigate(AppView.ImageDisplay, new object[] { Model.LongText, BinaryPath }, success =>
                {
                    if (!success)
                        Parent.ShowAlert(VirtualUI.T.CouldNotDisplayImage);
                });
                return;
            }
            IsWaitingForData = true;
            DeleteSourceFile = true;
            _isCapture = false;
            // When selecting existing image from gallery
            if(_binaryName != null)
            {
                // Set Hot Data with Last Capture Date
                var lastCaptureDate = SharedUtils.GetMediaCreateDate(_binaryName);
                if (lastCaptureDate.HasValue)
                {
                    EvaluationContext.InitHotData(Model.DataName);
                    EvaluationContext.SetHotData(HotDataType.ImgDate, lastCaptureDate.Value);
                }
            }
            AppConfig.Navigation.Navigate(AppView.SketchCapture, new object[] { this, BinaryPath }, success =>
            {
                if (!success)
                {
                    Parent.ShowAlert(VirtualUI.T.CouldNotCaptureImage);
                    IsWaitingForData = false;
                }
            });
        }

        /// <summary>
        /// Opens a map with the single parsed position, titled from the widget's title and help
        /// text, with the evaluated overlay geometry.
        /// </summary>
        public void GeoTextTapped()
        {
            if (_geoData.IsNullOrEmpty()) return;
            var position = GeoUtils.ToGeoPosition(_geoData) ?? null;
            if (position == null) return;
            position.Title = VView.TitleText.Text;
            position.Subtitle = VView.HelpText.Text;
            var positionList = new List<GeoPosition> { position };
            AppConfig.Navigation.Navigate(AppView.MapDisplay, new object[] { positionList, VView.TitleText.Text, false, MapDisplayType, MapTileSourceUrl,
                MappingUtils.EvaluateOverlayGeo(OverlayGeo, Model.EvalFormula) }, null);
        }

        /// <summary>
        /// A local file is shown directly, and a missing name clears the data. Otherwise FileLoader
        /// returns "FAILED", "DOWNLOADING" or a path, and the callback finishes a download later on
        /// the background worker.
        /// </summary>
        public void FetchDynamicImage()
        {
            Icon = null;
            DeleteSourceFile = false;
            if (_binaryName.HasValue() && AppConfig.FileSystem.FileExists(BinaryPath))
            {
                VView.UpdateUI();
                return;
            }
            if (!_binaryName.HasValue())
            {
                SetBinaryData(null);
                return;
            }

            var path = FileLoader.RequestFilePath(_binaryName, callback: (path, uri) =>
            {
                Parent?.BgWorker.Schedule(() =>
                {
                    if (Model == null) return;
                    // The callback is dropped if the widget now points at another file than the
                    // one requested.
                    if (_binaryName != uri)
                    {   // Change of image or state
                        return;
                    }
                    if (path == "FAILED")
                    {
                        ShowNotFoundImage();
                        return;
                    }
                    // Downloaded images are resized to the form's target size before being stored.
                    VirtualUI.D.ResizeImageFile(path, Parent.ImgResizeTo);
                    Icon = null;
                    SetBinaryData(path);
                }, false);
            });
            if (path == "FAILED")
            {
                ShowNotFoundImage();
            }
            else if (path == "DOWNLOADING")
            {
                Icon = SystemIcon.Loading.ToString();
                VView.UpdateUI();
            }
            else
            {
                SetBinaryData(path);
            }
        }

        /// <summary>
        /// Both branches clear the data; the designer revision decides whether a not-found icon is
        /// shown.
        /// </summary>
        private void ShowNotFoundImage()
        {
            if (Parent.Model.BaseConfig.DesignerRev < 101)
            {   // Before here, this was just blank
                Icon = null;
                SetBinaryData(null);
            }
            else
            {
                Icon = SystemIcon.NotFound.ToString();
                SetBinaryData(null);
            }
        }

        protected override void UpdateBinaryUI()
        {
            VView.Image.UpdateUI();
        }

        /// <summary>
        /// IgnoreDataChange is set by SetBinaryData around its own save, so that save's change
        /// event does not re-split the answer or refetch.
        /// </summary>
        public override void RefreshWidget(FormElementStateChange changeFlag)
        {
            base.RefreshWidget(changeFlag);
            switch (changeFlag)
            {
                case FormElementStateChange.DataChanged:
                    {
                        if (IgnoreDataChange) return;
                        if (Model.AnswerText.HasValue() && Model.AnswerText.Contains("|"))
                        {
                            var parts = Model.AnswerText.Split('|');
                            _binaryName = parts[0];
                            _geoData = parts[1];
                        }
                        else
                        {
                            // Without a separator the whole answer is the file name and any geo
                            // text is dropped.
                            _binaryName = Model.AnswerText;
                            _geoData = null;
                        }
                        brf?.ScheduleOrRunNow(Parent.IsSavingCurrentScreen);
                        VView.UpdateUI();
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns null unless the stored file exists; geo is appended only when IncludeGeo is on,
        /// for example "name.jpg|geo".
        /// </summary>
        public override IAnswerData GetAnswer()
        {
            StringData result = null;
            if (_binaryName.HasValue() && AppConfig.FileSystem.FileExists(BinaryPath))
            {
                result = new StringData(_binaryName);
                if (IncludeGeo && _geoData.HasValue())
                {
                    result = new StringData(_binaryName + "|" + _geoData);
                }
            }
            return result;
        }
        /// <summary>
        /// Geo text and icon are cleared before the base class clears the file.
        /// </summary>
        public override void ClearAnswer()
        {
            _geoData = null;
            Icon = null;
            base.ClearAnswer();
        }
        /// <summary>
        /// The size check applies only to a real path, and null means clear. An oversize file
        /// alerts and leaves the current answer unchanged.
        /// </summary>
        public override void SetBinaryData(string result)
        {
            if (result.HasValue())
            {
                var oversize = IsFileTooLarge(result); 
                if (oversize.Failed)
                {
                    Parent.ShowAlert(oversize.Message);
                    IsWaitingForData = false;
                    return;
                }
            }

            SetFile(result);
            IsWaitingForData = false;
            // Read Geodata
            _geoData = null;
            // Geo is read from the stored copy, so a file without GPS data leaves _geoData null.
            if (IncludeGeo && BinaryPath.HasValue() && AppConfig.FileSystem.FileExists(BinaryPath))
            {
                var geoData = AppConfig.Geo.GetGpsDataFromImage(BinaryPath);
                if (geoData != null)
                {
                    _geoData = geoData.ToDataString();
                }
            }
            IgnoreDataChange = true;
            Parent.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline);
            IgnoreDataChange = false;
            // Clearing the hot data after saving means the next capture or pick sets a fresh
            // ImgDate.
            EvaluationContext.ClearHotData();
            VView.UpdateUI();
        }
        /// <summary>
        /// Any existing file is deleted first. The new name is the 18-digit yyMMddHHmmssffffff form
        /// of ImgDate, or of the current time when ImgDate is unset, followed by the source
        /// extension such as ".jpg".
        /// </summary>
        protected override void SetFile(string filePath)
        {
            if (_binaryName != null)
            {   // If overwritting existing media file 
                DeleteBinary();
            }
            if (filePath == null)
            {
                _binaryName = null;
            }
            else
            {
                var ext = System.IO.Path.GetExtension(filePath);
                var rnd = CoreTime.Now;
                if (EvaluationContext.HasHotData(HotDataType.ImgDate))
                {
                    rnd = (DateTime)EvaluationContext.GetHotData(HotDataType.ImgDate);
                }
                _binaryName = rnd.ToString("yyMMddHHmmssffffff") + ext;
                var fileName = BinaryPath;
                AppConfig.FileSystem.FileCopy(filePath, fileName);
                if (DeleteSourceFile)
                {
                    AppConfig.FileSystem.FileDelete(filePath);
                }
                if (_isCapture && CopyToGallery)
                {
                    VirtualUI.D.CopyToGallery(Parent.Context, BinaryPath);
                }
            }
            // Resetting _isCapture stops later non-capture files from being copied to the gallery.
            _isCapture = false;
        }

        /// <summary>
        /// Data names in TargetUrl are replaced for the current form index and the file is
        /// requested without cache. The immediate result is handled here, and a later download is
        /// handled by the callback. Failures are logged with the resolved URL attached.
        /// </summary>
        public void FetchAnswerFromTargetUrl()
        {
            if (!CaptureFromUrl) return;
            DeleteSourceFile = false;
            string url = TargetUrl;
            try
            {
                url = FormulaUtils.ReplaceDataNames(Parent.FormController.FormDef, url, Model.FormIndex);
                string path = FileLoader.RequestFilePath(url, callback: (path, uri) => { Parent?.BgWorker.Schedule(() => { if (Model != null) HandleImagePath(path); }, false); }, noCache: true);
                HandleImagePath(path);
            }
            catch (Exception ex)
            {
                ex.Data["TargetUrl"] = url;
                AppConfig.Logger.Error("BinaryWidget.FetchAnswerFromUrl", ex);
                Parent.ShowAlert(VirtualUI.T.CouldNotCaptureImage);
            }
        }
        /// <summary>
        /// "FAILED" leaves the current file and alerts. "DOWNLOADING" shows the loading icon and
        /// clears the current file until the callback delivers the new one.
        /// </summary>
        private void HandleImagePath(string path)
        {
            if (path == "FAILED")
            {
                Icon = null;
                VView.UpdateUI();
                Parent.ShowAlert(VirtualUI.T.CouldNotCaptureImage);
            }
            else if (path == "DOWNLOADING")
            {
                Icon = SystemIcon.Loading.ToString();
                SetBinaryData(null);
            }
            else
            {
                VirtualUI.D.ResizeImageFile(path, Parent.ImgResizeTo);
                Icon = null;
                SetBinaryData(path);
            }
        }

        /// <summary>
        /// The scheduler is disposed and nulled so no refetch can run after the widget is torn
        /// down.
        /// </summary>
        public override void Dispose()
        {
            brf?.Dispose();
            brf = null;
            base.Dispose();
        }
    }
}

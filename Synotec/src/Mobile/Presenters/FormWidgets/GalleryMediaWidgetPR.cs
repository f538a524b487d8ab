/*
 * Presents a gallery image answer whose stored text is either a file name or "name|geo", keeping
 * the two parts in _binaryName and _geoData. Capture and Choose first run an optional caption
 * dialog. They then set the ImgDate hot data, build positional parameters (an optional watermarker
 * among them) and navigate to an external capture or select view, leaving IsWaitingForData set.
 * SetBinaryData then takes the returned file: SetFile copies it under a name built from ImgDate,
 * GPS data may be read from the image, and the answer is saved. The tap handlers must therefore
 * set hot data before SetBinaryData runs, and SetBinaryData clears it afterwards.
 */
using NRosa.Core.Model;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;
using NRosa.Xpath;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.Presenters.FormWidget;
using Synotec.Mobile.ServiceModel;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    public class GalleryMediaWidgetPR : BinaryWidgetPR<GalleryMediaVWidget>
    {
        #region Properties
        /// <summary>
        /// Geolocation part of the answer, the text after "|"; null when the answer has no such
        /// part, after ClearAnswer, or when a new file brings no GPS data.
        /// </summary>
        private string _geoData;

        #endregion

        #region Constructor
        public GalleryMediaWidgetPR(FormEntryPrompt model, FormPR parent)
            : base(model, parent)
        {
            // Splits "a.jpg|g" into name "a.jpg" and geo "g"; only the first two fields are read.
            // An answer without "|" leaves _binaryName as the base constructor set it.
            if (Model.AnswerText.HasValue() && Model.AnswerText.Contains("|"))
            {
                var fields = Model.AnswerText.Split('|');
                _binaryName = fields[0];
                _geoData = fields[1];
            }   
        }
        #endregion

        #region Overrides
        protected override void InitialiseView()
        {
            base.InitialiseView();
            
            // Capture is enabled only while there is no answer and the widget is editable, so an
            // existing photo must be cleared before another is taken; horizontal layout uses the
            // shorter label.
            VView.CaptureBtn.Set(DisplayHorizontal ? VirtualUI.T.Capture : VirtualUI.T.CaptureImage, size: ButtonSize, enabledFn: v => !Model.AnswerText.HasValue() && !IsReadOnly, tapped: CaptureTapped);

            // Choose has the same rules as Capture and is also disabled when ForceCapture is set.
            VView.ChooseBtn.Set(DisplayHorizontal ? VirtualUI.T.Choose : VirtualUI.T.ChooseImage, size: ButtonSize,
                           enabledFn: v => !ForceCapture && !Model.AnswerText.HasValue() && !IsReadOnly, tapped: ChooseTapped);
            // These delegates are evaluated on each UI update, so image visibility follows
            // BinaryPath as it changes.
            VView.Image.Set(pathFn: v => BinaryPath, visibleFn: v => ImageVisible, isReadOnlyFn: v => IsReadOnly, tapped:ImageTapped);
            VView.InfoText.Set(textFn: GetInfoText, visibleFn: v => Model != null && BinaryPath.HasValue());
            // The geo line needs a file and a geo part; tapping it opens the map through
            // GeoTextTapped.
            VView.GeoText.Set(textFn: GetGeoText, visibleFn: v => Model != null && BinaryPath.HasValue() && _geoData.HasValue(), tapped:GeoTextTapped);
        }

        public override void Initialise()
        {
            base.Initialise();
        }


        public bool IncludeGeo
        {
            // Missing model or missing parent table/gallery gives false rather than throwing;
            // FastAcquisition below follows the same rule.
            get { return Model?.ParentTableOrGallery?.GetAttributeValueBool("includeGeo") ?? false; }
        }

        public bool FastAcquisition
        {
            get { return Model?.ParentTableOrGallery?.GetAttributeValueBool("fastAcquisition") ?? false; }
        }

        /// <summary>
        /// Read from the parent gallery; defaults to 10 when no accuracy is given or it does not
        /// parse, since TryParse leaves zero only on a failed parse of a present value.
        /// </summary>
        public int GeoAccuracy
        {
            get
            {
                int acc = 10;
                if (Model.ParentTableOrGallery.Attributes.ContainsKey("accuracy"))
                {
                    int.TryParse(Model.ParentTableOrGallery.Attributes["accuracy"], out acc);
                    
                }
                return acc;
            }
        }

        private string OverlayGeo
        {
            // Read from the widget's own form element rather than the parent gallery, like
            // enableWatermarkStrokeOutline and the map settings.
            get { return Model.FormElement.GetAttributeValue("overlayGeo"); }
        }

        public string WatermarkBgColor
        {
            get { return Model.ParentTableOrGallery.GetAttributeValue("watermarkBgColor") ?? "transparent"; }
        }

        public ScreenDesignFontStyle WatermarkStyle
        {
            get
            {
                // A null result from the JSON attribute is replaced by a default style, so the
                // watermarker never receives a null style.
                return Model.ParentTableOrGallery.FromJsonAttribute<ScreenDesignFontStyle>("watermarkStyle") ?? new ScreenDesignFontStyle();
            }
        }

        public ScreenDesignAlignment WatermarkAlignment
        {
            get { return Model.ParentTableOrGallery.GetAttributeValueEnum("watermarkAlignment", ScreenDesignAlignment.TopLeft); }
        }

        public bool EnableWatermarkStrokeOutline
        {
            get { return Model.FormElement.GetAttributeValue("enableWatermarkStrokeOutline").ToBoolOrNull() ?? false; }
        }

        public string CaptionDataName
        {
            get { return Model.ParentTableOrGallery.GetAttributeValue("captionDataName") ?? string.Empty; }
        }

        public bool ShowCaptionPopup
        {
            get
            {
                // A caption name of only whitespace counts as none, so HandleCaptionPopup skips
                // the dialog.
                return CaptionDataName?.Trim().HasValue() == true;
            }
        }

        public override bool CopyToGallery
        {
            // SetFile uses this only for camera captures, when _isCapture is set.
            get { return Model.ParentTableOrGallery.GetAttributeValue("gallerySave").ToBoolOrNull() ?? false; }
        }

        public bool ApplyWatermark
        {
            // True when either attribute is set; GenWatermarkParams prefers templateValue when
            // both are present.
            get { return Model.ParentTableOrGallery.GetAttributeValue("templateValue").HasValue() || Model.ParentTableOrGallery.GetAttributeValue("formulaValue").HasValue(); }
        }

        #endregion
        #region Widget UI Methods 

        public bool ImageVisible
        {
            get { return Model != null && BinaryPath.HasValue(); }
        }

        public bool IsReadOnly
        {
            get
            {
                return Model?.IsReadOnly ?? false;
            }
        }

        public GeoMapType MapDisplayType
        {
            get
            {
                return Model.FormElement.GetAttributeValueEnum("displayKind", GeoMapType.Standard);
            }
        }

        private string MapTileSourceUrl
        {
            get
            {
                // A tile URL is produced only for Custom maps; an empty attribute there falls back
                // to the global app maps URL.
                if (MapDisplayType != GeoMapType.Custom)
                {
                    return null;
                }
                var val = Model.FormElement.GetAttributeValue("mapTileSourceUrl");
                if (!val.HasValue())
                {
                    return AppConfig.Provider.GlobalAppMapsUrl;
                }

                return val;
            }
        }

        private string GetInfoText(VTextControl v)
        {
            // Returns empty while hidden; a disabled widget gets the view-only hint instead of the
            // edit hint.
            if (!VView.InfoText.Visible)
            {
                return string.Empty;
            }
            return !IsEnabled() ? VirtualUI.T.TapOnImageHintViewOnly : VirtualUI.T.TapOnImageHint;
        }

        private string GetGeoText(VTextControl v)
        {
            if (!VView.GeoText.Visible)
            {
                return string.Empty;
            }
            // Geo text that does not convert to a position shows as an empty string.
            return _geoData.ToGeoPosition()?.GetDisplayText(VirtualUI.D.IsWide, VirtualUI.P.MeasurementType, false) ?? string.Empty;
        }

        private void HandleCaptionPopup(Action callBack)
        {
            // With no caption configured the callback runs at once; otherwise it is deferred until
            // the dialog reports an option.
            if (!ShowCaptionPopup)
            {
                callBack?.Invoke();
                return;
            }

            Parent.Page.InputDialog.Title = VirtualUI.T.Caption;
            Parent.Page.InputDialog.Message = VirtualUI.T.EnterCaption;
            Parent.Page.InputDialog.Option1 = VirtualUI.T.Ok;
            Parent.Page.InputDialog.Option2 = VirtualUI.T.Cancel;
            Parent.Page.InputDialog.HintText = VirtualUI.T.TextHint;
            // The handler does not check which option was picked, so the callback runs after
            // either button; a null result stores an empty caption.
            Parent.Page.InputDialog.OptionSelected = (optResult) =>
            {
                // The caption node is looked up by name among the siblings of this answer's tree
                // element; if none exists the caption is skipped and the capture still goes ahead.
                var captionRef = Model.mTreeElement.Parent.GetChildrenWithName(CaptionDataName).FirstOrDefault();
                if (captionRef == null)
                {
                    callBack?.Invoke();
                    return;
                }
                captionRef.SetValue(new StringData(optResult?.Input ?? string.Empty));
                // Triggering dependants before the callback lets calculations that use the caption
                // see the new value before the capture starts.
                Parent.FormController.FormDef.TriggerTriggerables(captionRef.GetRef());
                callBack?.Invoke();
            };
            Parent.Page.InputDialog.Show();
        }

        public void CaptureTapped()
        {
            HandleCaptionPopup(() =>
            {
                // DeleteSourceFile makes SetFile remove the temporary capture after copying it,
                // and _isCapture allows the gallery copy.
                IsWaitingForData = true;
                DeleteSourceFile = true;
                _isCapture = true;
                var iParams = new List<object>();
                if (IncludeGeo)
                {
                    // Without GPS the capture is abandoned and the widget stops waiting.
                    if (!AppConfig.Geo.HasGPS)
                    {
                        Parent.ShowAlert(VirtualUI.T.EnableGPS);
                        IsWaitingForData = false;
                        return;
                    }
                    // Location capture starts before the camera opens; each failure path below
                    // calls RaiseLocationCapturedAndStop to end it.
                    AppConfig.Geo.CaptureLocation(null, 30, GeoAccuracy, !FastAcquisition, true, FastAcquisition);
                }

                try
                {
                    var target = AppConfig.TempImageCapturePath;
                    // Parameters are positional: target path, geo flag, then the watermarker when
                    // one applies.
                    iParams.AddRange(new object[] { target, IncludeGeo });

                    EvaluationContext.InitHotData(Model.DataName);
                    // SetFile later reads ImgDate to name the stored file, so the name reflects
                    // the moment the capture was started.
                    EvaluationContext.SetHotData(HotDataType.ImgDate, CoreTime.Now);
                    if (ApplyWatermark)
                    {
                        iParams.AddRange(GenWatermarkParams());
                    }
                }
                catch (XPathException ex)
                {
                    // An evaluation error while preparing hot data or parameters ends the location
                    // capture started above before alerting.
                    AppConfig.Geo.RaiseLocationCapturedAndStop();
                    Parent.ShowAlert(ex.Message);
                    IsWaitingForData = false;
                    return;
                }

                // Only failure is handled here; on success IsWaitingForData stays true until
                // SetBinaryData resets it.
                AppConfig.Navigation.Navigate(Abstraction.AppView.ExtImageCapture, iParams.ToArray(), (success) =>
                {
                    if (!success)
                    {
                        AppConfig.Geo.RaiseLocationCapturedAndStop();
                        Parent.ShowAlert(VirtualUI.T.CouldNotCaptureImage);
                        IsWaitingForData = false;
                    }
                });
            });
        }

        private object[] GenWatermarkParams()
        {
            // An empty array lets callers AddRange unconditionally, as ChooseTapped does.
            if (!ApplyWatermark)
            {
                return Array.Empty<object>();
            }
            var wm = VirtualUI.D.GetWatermarker();
            wm.BgColor = WatermarkBgColor;
            wm.Style = WatermarkStyle;
            wm.Alignment = WatermarkAlignment;
            wm.EnableWatermarkStrokeOutline = EnableWatermarkStrokeOutline;
            // The text is computed each time the watermarker calls TextFn, so it uses the form
            // values current at that moment rather than those present when the parameters were
            // built.
            wm.TextFn = () =>
            {
                try
                {
                    var val = Model.ParentTableOrGallery.GetAttributeValue("templateValue");
                    if (val.HasValue())
                    {
                        return Model.EvalText(val);
                    }
                    val = Model.ParentTableOrGallery.GetAttributeValue("formulaValue");
                    if (val.HasValue())
                    {
                        return Model.EvalFormula(val);
                    }
                    return string.Empty;
                }
                catch (XPathException ex)
                {
                    Parent.ShowAlert(ex.Message);
                    return string.Empty;
                }
            };

            return new object[] { wm };
        }

        public void ChooseTapped()
        {
            HandleCaptionPopup(() =>
            {
                IsWaitingForData = true;
                // The selected source file is kept, and no gallery copy is made; no location
                // capture starts here, so geo can only come from the image's own GPS data in
                // SetBinaryData.
                DeleteSourceFile = false;
                _isCapture = false;
                var iParams = new List<object>();
                try
                {
                    EvaluationContext.InitHotData(Model.DataName);
                    EvaluationContext.SetHotData(HotDataType.ImgDate, CoreTime.Now);
                    // GenWatermarkParams returns nothing when no watermark applies, so the select
                    // view may receive an empty parameter array.
                    iParams.AddRange(GenWatermarkParams());
                }
                catch (XPathException ex)
                {
                    Parent.ShowAlert(ex.Message);
                    IsWaitingForData = false;
                    return;
                }
                AppConfig.Navigation.Navigate(Abstraction.AppView.ExtImageSelect, iParams.ToArray(), (success) =>
                {
                    if (!success)
                    {
                        Parent.ShowAlert(VirtualUI.T.CouldNotCaptureImage);
                        IsWaitingForData = false;
                    }
                });
            });
        }

        public void ImageTapped()
        {
            // Read-only widgets only open a viewer; editable ones open the sketch editor on the
            // current image.
            if (IsReadOnly)
            {
                try
                {
                    AppConfig.Navigation.Navigate(Abstraction.AppView.ImageDisplay, new object[] { Model.LongText, BinaryPath }, null);
                }
                catch (Exception ex)
                {
                    AppConfig.Logger.Error(ex, location: "ImageTapped");
                    Parent.ShowAlert(VirtualUI.T.CouldNotDisplayImage);
                }
            }
            else
            {
                IsWaitingForData = true;
                DeleteSourceFile = true;

                try
                {
                    if (_binaryName != null)
                    {
                        // When the existing file yields a creation date it becomes ImgDate, so the
                        // edited file is named from that date instead of the current time.
                        var mediaDate = SharedUtils.GetMediaCreateDate(_binaryName);
                        if (mediaDate.HasValue)
                        {
                            EvaluationContext.InitHotData(Model.DataName);
                            EvaluationContext.SetHotData(HotDataType.ImgDate, mediaDate.Value);
                        }
                    }
                    // The presenter itself is passed so the sketch view can return its result to
                    // it.
                    AppConfig.Navigation.Navigate(Abstraction.AppView.SketchCapture, new object[] { this, BinaryPath }, null);
                }
                catch (Exception ex)
                {
                    AppConfig.Logger.Error(ex, location: "ImageTapped");
                    Parent.ShowAlert(VirtualUI.T.CouldNotCaptureImage);
                    IsWaitingForData = false;
                }

            }
        }

        public void GeoTextTapped()
        {
            // Returns quietly when there is no geo part or it does not convert to a position.
            if (_geoData.IsNullOrEmpty())
            {
                return;
            }

            var geo = _geoData.ToGeoPosition();
            if (geo == null)
            {
                return;
            }
            // The map pin takes its title and subtitle from the widget's title and help texts.
            geo.Title = VView.TitleText.Text;
            geo.Subtitle = VView.HelpText.Text;

            // Positional map parameters: one position, title, a false flag, display type, tile URL
            // (null unless Custom), and the evaluated overlay.
            AppConfig.Navigation.Navigate(Abstraction.AppView.MapDisplay,
                new object[]
                {
                    new List<GeoPosition>() { geo },
                    VView.TitleText.Text,
                    false,
                    MapDisplayType,
                    MapTileSourceUrl,
                    MappingUtils.EvaluateOverlayGeo(OverlayGeo, Model.EvalFormula)
                },
                null);
        }



        protected override void UpdateBinaryUI()
        {
            // Only the image control is refreshed when the binary changes.
            VView.Image.UpdateUI();
        }

        public override void RefreshWidget(FormElementStateChange changeFlag)
        {
            base.RefreshWidget(changeFlag);

            if (changeFlag == FormElementStateChange.DataChanged)
            {
                // Set by SetBinaryData around its own save, so the answer this presenter just
                // wrote is not parsed back into its fields.
                if (IgnoreDataChange)
                {
                    return;
                }

                // Unlike the constructor, a plain answer here resets the name and clears _geoData.
                if (Model.AnswerText.HasValue() && Model.AnswerText.Contains("|"))
                {
                    var fields = Model.AnswerText.Split('|');
                    _binaryName = fields[0];
                    _geoData = fields[1];
                }
                else
                {
                    _binaryName = Model.AnswerText;
                    _geoData = null;
                }
                VView.UpdateUI();
            }
        }

        public override IAnswerData GetAnswer()
        {
            StringData ans = null;
            // Returns null when there is no name or the file is missing; name "a.jpg" with geo "g"
            // gives "a.jpg|g".
            if (_binaryName.HasValue() && AppConfig.FileSystem.FileExists(BinaryPath))
            {
                ans = new StringData(_binaryName);
                if (_geoData.HasValue())
                {
                    ans = new StringData($"{_binaryName}|{_geoData}");
                }
            }

            return ans;
        }

        public override void ClearAnswer()
        {
            // The geo part is cleared here because the base clear does not touch this field.
            _geoData = null;
            base.ClearAnswer();
        }

        public override void SetBinaryData(string result)
        {
            if (result.HasValue())
            {
                // An oversized result is rejected before SetFile, leaving the old photo and its file
                // unchanged.
                var res = IsFileTooLarge(result);
                if (res.Failed)
                {
                    Parent.ShowAlert(res.Message);
                    IsWaitingForData = false;
                    return;
                }
            }

            // A null result reaches SetFile, which deletes the current file and clears the name.
            SetFile(result);
            IsWaitingForData = false;
            // Geo is reset, then rebuilt only from GPS data embedded in the stored image when
            // IncludeGeo is set, so an image without such data saves no geo part.
            _geoData = null;

            if (IncludeGeo && BinaryPath.HasValue() && AppConfig.FileSystem.FileExists(BinaryPath))
            {
                var geo = AppConfig.Geo.GetGpsDataFromImage(BinaryPath);
                if (geo != null)
                {
                    _geoData = geo.ToDataString();
                }
            }

            // The flag brackets the save so that any DataChanged refresh raised during it returns
            // early in RefreshWidget.
            IgnoreDataChange = true;
            Parent.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline);
            IgnoreDataChange = false;

            // Clears the ImgDate set by the tap handlers so it does not leak into the next
            // capture.
            EvaluationContext.ClearHotData();
            VView.UpdateUI();
        }

        protected override void SetFile(string filePath)
        {
            // The previous file is deleted first, even when the new path is null.
            if (_binaryName != null)
            {
                DeleteBinary();
            }

            if (filePath == null)
            {
                _binaryName = null;
                return;
            }
            else
            {
                var extension = Path.GetExtension(filePath);

                var mediaDate = CoreTime.Now;
                if (EvaluationContext.HasHotData(HotDataType.ImgDate))
                {
                    mediaDate = (DateTime)EvaluationContext.GetHotData(HotDataType.ImgDate);
                }
                // The name is 18 digits (two-digit year through microseconds) plus the source
                // extension, such as ".jpg", so repeated captures get distinct names unless they
                // share the same microsecond.
                _binaryName =
                    mediaDate.ToString("yyMMddHHmmssffffff") + extension;


                var target = BinaryPath;

                // The source is copied into BinaryPath and removed afterwards only for captures
                // and sketch edits, which set DeleteSourceFile.
                AppConfig.FileSystem.FileCopy(filePath, target);

                if (DeleteSourceFile)
                {
                    AppConfig.FileSystem.FileDelete(filePath);
                }

                if (_isCapture && CopyToGallery)
                {
                    // Only camera captures are copied to the device gallery; chosen images already
                    // come from outside the form.
                    VirtualUI.D.CopyToGallery(Parent.Context, BinaryPath);
                }

            }
        }

        #endregion
    }
}

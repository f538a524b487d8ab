/*
 * Drives a form question whose answer is an image file, optionally paired with GPS data in a
 * stored answer of the form "name|geo". Capture and Choose first run an optional caption dialog.
 * They then set date hot data and an optional watermarker and navigate to an external camera or
 * picker view. The returned file comes back through SetBinaryData, which copies it under a
 * timestamped name via SetFile, reads GPS from the image when includeGeo is set, and saves the
 * answer built by GetAnswer. The constructor and RefreshWidget parse the stored answer back into
 * _binaryName and _geoData, while most settings are attributes read on ParentTableOrGallery each
 * time a property is read.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using NRosa.Core;
using NRosa.Core.Model;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Instance;
using NRosa.Core.Services;
using NRosa.Form.Api;
using NRosa.Xpath;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
    /// <summary>
    /// Depends on base members that the commands set before navigating and that SetFile reads once
    /// the file comes back: IsWaitingForData, DeleteSourceFile, _isCapture, _binaryName and
    /// BinaryPath.
    /// </summary>
    public class GalleryMediaWidgetVM : BinaryWidgetVM
    {
        #region Properties
        
        /// <summary>
        /// Geo part of the answer, the text after '|'. It is null or empty when the image has no
        /// location. It is written by the constructor, RefreshWidget, SetBinaryData and
        /// ClearAnswer, and GetAnswer appends it.
        /// </summary>
        string _geoData;

        public UI.DelegateCommand Geo_Command { get; private set; }
        public UI.DelegateCommand Capture_Command { get; private set; }
        public UI.DelegateCommand Choose_Command { get; private set; }


        #endregion

        #region Constructors

        public GalleryMediaWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent)
        {
            Capture_Command = new UI.DelegateCommand(Capture_Execute);
            Choose_Command = new UI.DelegateCommand(Choose_Execute);
            ImageDisplay_Command = new UI.DelegateCommand(ImageDisplay_Execute);
            Geo_Command = new UI.DelegateCommand(Geo_Execute);
            
            // A stored answer such as "a.jpg|geo" splits into name "a.jpg" and geo "geo", and any
            // text after a second '|' is dropped. Without a '|' neither field is set here.
            if (Model.AnswerText.HasValue() && Model.AnswerText.Contains("|"))
            {
                var tokens = Model.AnswerText.Split('|');
                _binaryName= tokens[0];
                _geoData = tokens[1];
            }

            // Runs after the split so the geo text is built from the stored answer.
            SetInfoText();

        }

        #endregion

        #region Methods

        /// <summary>
        /// Rebuilds Info_Text and Geo_Text. Both stay empty while there is no image path, so the
        /// hint and location appear only once a file exists. Callers raise the property-changed
        /// events themselves.
        /// </summary>
        void SetInfoText()
        {
            Info_Text = string.Empty;
            Geo_Text = string.Empty;

            if (!Info_Visible)
                return;

            Info_Text = IsReadOnly ?
                AppStrings.Current.TapOnImageHintViewOnly : AppStrings.Current.TapOnImageHint;

            // Geo_Text is filled only when the stored geo string parses to a position.
            GeoPosition pos = _geoData.ToGeoPosition();
            if (pos != null)
            {
                Geo_Text = pos.GetDisplayText(
                      AppConfig.DeviceInfo.IsWide,
                      AppConfig.Provider.MeasurementType,
                      false);
            }
        }

        #endregion

        #region Model

        public bool HasGeoData { get { return _geoData.HasValue(); } }
        /// <summary>
        /// Each flag is true only when its attribute reads as true, and a missing Model or parent
        /// gives false.
        /// </summary>
        public bool IncludeGeo { get { return Model?.ParentTableOrGallery?.GetAttributeValueBool("includeGeo") == true; } }
        public bool FastAcquisition { get { return Model?.ParentTableOrGallery?.GetAttributeValueBool("fastAcquisition") == true; } }
        /// <summary>
        /// Defaults to 10. The key is checked and the value is read on
        /// ParentTableOrGallery; if the value does not parse, TryParse leaves 0.
        /// </summary>
        public int GeoAccuracy
        {
            get
            {
                int geoAccuracyInt = 10;
                if (Model.ParentTableOrGallery.Attributes.ContainsKey("accuracy"))
                {
                    int.TryParse(Model.ParentTableOrGallery.Attributes["accuracy"], out geoAccuracyInt);
                }

                return geoAccuracyInt;
            }
        }

        /// <summary>
        /// True when either a template or a formula is configured. GenWatermarkParams checks the
        /// same pair, template first, to build the text.
        /// </summary>
        public bool ShouldApplyWatermark
        {
            get
            {
                return
                    Model.ParentTableOrGallery.GetAttributeValue("templateValue").HasValue() ||
                    Model.ParentTableOrGallery.GetAttributeValue("formulaValue").HasValue();
            }
        }
        public string WatermarkBgColor { get { return Model.ParentTableOrGallery.GetAttributeValue("watermarkBgColor") ?? "transparent"; } }
        public ScreenDesignFontStyle WatermarkStyle
        {
            get
            {
                // When no style comes back, a default style is used so the watermarker never
                // receives null.
                var style = Model.ParentTableOrGallery.FromJsonAttribute<ScreenDesignFontStyle>("watermarkStyle");

                if (style == null)
                    style = new ScreenDesignFontStyle();

                return style;
            }
        }
        public ScreenDesignAlignment WatermarkAlignment
        { get { return Model.ParentTableOrGallery.GetAttributeValueEnum<ScreenDesignAlignment>("watermarkAlignment", ScreenDesignAlignment.TopLeft); } }
        /// <summary>
        /// Read on the element itself, unlike the other watermark settings, which come from
        /// ParentTableOrGallery.
        /// </summary>
        public bool EnableWatermarkStrokeOutline { get { return Model.FormElement.GetAttributeValue("enableWatermarkStrokeOutline").ToBoolOrNull() == true; } }
        public string CaptionDataName { get { return Model.ParentTableOrGallery.GetAttributeValue("captionDataName") ?? string.Empty; } }
        
        /// <summary>
        /// A caption name made only of whitespace counts as none, so no caption dialog is shown.
        /// </summary>
        public bool ShowCaptionPopup { get { return CaptionDataName?.Trim().HasValue() == true; } }
        public override bool CopyToGallery { get { return Model.ParentTableOrGallery.GetAttributeValue("gallerySave").ToBoolOrNull() == true; } }
        public GeoMapType MapDisplayType
        {
            get
            {
                // A missing displayKind, or one that matches no GeoMapType name, gives Standard.
                return Model.FormElement.GetAttributeValueEnum("displayKind", GeoMapType.Standard);
            }
        }
            
        #region View Model

        /// <summary>
        /// Capture and Choose show only while the question is unanswered and editable. Choose is
        /// also hidden when ForceCapture is set.
        /// </summary>
        public bool Capture_Visible { get { return Model.AnswerText.HasValue() == false && Model.IsReadOnly==false; } }
        public string Capture_Text { get { return DisplayHorizontal ? AppStrings.Current.Capture : AppStrings.Current.CaptureImage; } }
        public string Choose_Text { get { return DisplayHorizontal ? AppStrings.Current.Choose : AppStrings.Current.ChooseImage; } }
        public bool Choose_Visible { get { return ForceCapture == false && Model.AnswerText.HasValue() == false && Model.IsReadOnly == false; } }
        public string Info_Text { get; set; }
        /// <summary>
        /// Same test as ImageDisplay_Visible. SetInfoText uses it to decide whether any hint or
        /// location text is shown.
        /// </summary>
        public bool Info_Visible { get { return Model != null && BinaryPath.HasValue(); } }
        public string Geo_Text { get; private set; }
        public bool Geo_Visible { get { return _geoData.HasValue(); } }
        public bool ImageDisplay_Visible { get { return Model != null && BinaryPath.HasValue(); } }
        public string ImageDisplay_ImagePath { get { return BinaryPath; } }
        public UI.DelegateCommand ImageDisplay_Command { get; private set; }

        /// <summary>
        /// Runs callBack at once when no caption field is configured. Otherwise it shows an input
        /// dialog and runs callBack from the dialog handler, so capture or selection starts only
        /// after the dialog closes.
        /// </summary>
        void HandleCaptionPopup(Action callBack)
        {
            if (ShowCaptionPopup==false)
            {
                callBack?.Invoke();
                return;
            }

            ParentVM.Dialog_Title = AppStrings.Current.Caption;
            ParentVM.Dialog_Message = AppStrings.Current.EnterCaption;
            ParentVM.Dialog_Option1 = AppStrings.Current.Ok;
            ParentVM.Dialog_Option2 = AppStrings.Current.Cancel;
            ParentVM.Dialog_Option3 = null;
            ParentVM.Dialog_IsInput = true;
            ParentVM.Dialog_OnExecute = delegate (int option, string txt)
            {
                // The caption goes to the sibling node named by CaptionDataName. If no such
                // sibling exists, the caption is discarded and the image flow still continues.
                TreeElement te = Model.mTreeElement.Parent.GetChildrenWithName(CaptionDataName).FirstOrDefault();

                if (te == null)
                {
                    callBack?.Invoke();
                    return;
                }

                te.SetValue(new StringData((txt ?? string.Empty)));

                // Re-runs the form logic that depends on the caption node before the image flow
                // continues.
                this.ParentVM.FormController.FormDef.TriggerTriggerables(te.GetRef());

                callBack?.Invoke();
                return;
            };

            ParentVM.ShowDialog();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The camera path: optional caption, optional GPS start, parameter building, then
        /// navigation to the external capture view. The image itself arrives later through
        /// SetBinaryData.
        /// </summary>
        public void Capture_Execute(object parameter)
        {
            HandleCaptionPopup(new Action(() => {
                // Read by SetFile once the image returns. The camera temp file is deleted after
                // copying, and _isCapture allows the copy to the device gallery.
                IsWaitingForData = true;
                DeleteSourceFile = true;
                _isCapture = true;
                List<Object> camParams = new List<object>();

                #region Geo Prep

                if (IncludeGeo)
                {
                    // Without GPS a geo-required capture is refused outright, and the waiting
                    // state is cleared so the widget is not left pending.
                    if (AppConfig.Geo.HasGPS == false)
                    {
                        ParentVM.SetAlert(AppStrings.Current.EnableGPS, true);
                        IsWaitingForData = false;
                        return;
                    }

                    // Starts location capture before the camera opens, passing GeoAccuracy and
                    // FastAcquisition through. Every later failure path in this method calls
                    // RaiseLocationCapturedAndStop to end it.
                    AppConfig.Geo.CaptureLocation(
                                    null,
                                    30,
                                    GeoAccuracy,
                                    FastAcquisition == false,
                                    true,
                                    FastAcquisition);
                }

                #endregion

                string inPath = null;

                try
                {
                    inPath = AppConfig.TempImageCapturePath;

                    #region Mandatory

                    // The capture view takes positional parameters: temp path, then the geo flag,
                    // then an optional watermarker.
                    camParams.AddRange(new object[]
                    {
                                inPath,
                                IncludeGeo,
                    });

                    // SetFile later uses the ImgDate hot data set here to name the copied file,
                    // and SetBinaryData clears it afterwards.
                    EvaluationContext.InitHotData(Model.DataName);
                    EvaluationContext.SetHotData(HotDataType.ImgDate, SystemTime.Now);
                    #endregion


                    #region Optional and Conditioned

                    if (ShouldApplyWatermark)
                    {
                        camParams.AddRange(GenWatermarkParams());
                    }

                    #endregion

                }
                catch (XPathException xe)
                {
                    // An XPath error during evaluation stops the location capture started above
                    // and cancels before navigating.
                    AppConfig.Geo.RaiseLocationCapturedAndStop();
                    this.SetAlert(xe.Message, true);
                    IsWaitingForData = false;
                    return;
                }

                // Only failure is handled here. On success the image is delivered through
                // SetBinaryData.
                AppConfig.Navigation.Navigate(Abstraction.AppView.ExtImageCapture, camParams.ToArray(), success =>
                {
                    if (success == false)
                    {
                        AppConfig.Geo.RaiseLocationCapturedAndStop();
                        this.SetAlert(AppStrings.Current.CouldNotCaptureImage, true);
                        IsWaitingForData = false;
                        return;
                    }
                });
            }));
        }
        /// <summary>
        /// Returns the watermarker as a one-element parameter array, or an empty array when no
        /// watermark is configured.
        /// </summary>
        object[] GenWatermarkParams()
        {
            if (ShouldApplyWatermark == false)
                return new object[0];

            Abstraction.ImageWatermarker watermarker = AppConfig.DeviceInfo.GetWatermarker();
            watermarker.BgColor = WatermarkBgColor;
            watermarker.Style = WatermarkStyle;
            watermarker.Alignment = WatermarkAlignment;
            watermarker.EnableWatermarkStrokeOutline = EnableWatermarkStrokeOutline;

            // The text is computed only when the watermarker calls TextFn. templateValue wins over
            // formulaValue. An XPath error shows an alert and yields empty text instead of
            // aborting.
            watermarker.TextFn = () =>
            {
                try
                {
                    string templateValue = Model.ParentTableOrGallery.GetAttributeValue("templateValue");
                    if (templateValue.HasValue())
                    {
                        return Model.EvalText(templateValue);
                    }

                    string formulaValue = Model.ParentTableOrGallery.GetAttributeValue("formulaValue");
                    if (formulaValue.HasValue())
                    {
                        return Model.EvalFormula(formulaValue);
                    }

                    return string.Empty;
                }
                catch (XPathException xe)
                {
                    this.SetAlert(xe.Message, true);
                    return string.Empty;
                }
            };

            return new object[] { watermarker };
        }
        /// <summary>
        /// Same flow as Capture_Execute but without the GPS step or temp path. DeleteSourceFile and
        /// _isCapture are false, so the chosen file stays in place and is not copied to the
        /// gallery.
        /// </summary>
        public void Choose_Execute(object parameter)
        {
            HandleCaptionPopup(new Action(() => {
                IsWaitingForData = true;
                DeleteSourceFile = false;
                _isCapture = false;

                List<Object> camParams = new List<object>();

                try
                {
                    EvaluationContext.InitHotData(Model.DataName);
                    EvaluationContext.SetHotData(HotDataType.ImgDate, SystemTime.Now);

                    if (ShouldApplyWatermark)
                    {
                        camParams.AddRange(GenWatermarkParams());
                    }
                }
                catch (XPathException xe)
                {
                    this.SetAlert(xe.Message, true);
                    IsWaitingForData = false;
                    return;
                }

                AppConfig.Navigation.Navigate(Abstraction.AppView.ExtImageSelect, camParams.ToArray(), success =>
                {
                    if (success==false)
                    {
                        this.SetAlert(AppStrings.Current.CouldNotCaptureImage, true);
                        IsWaitingForData = false;
                        return;
                    }
                });

            }));
        }
        public override void RefreshWidget(FormElementStateChange changeFlag)
        {
            #region Basics

            base.RefreshWidget(changeFlag);

            if (changeFlag == FormElementStateChange.AnswerChanged)
            {
                // SetBinaryData sets IgnoreDataChange while it saves, so its own save does not
                // re-parse the answer it just built.
                if (IgnoreDataChange) return;
                
                // Same split as the constructor: "name|geo" fills both fields, while any answer
                // without "|" (including null) becomes the bare name and clears the previous geo
                // data.
                if ((Model.AnswerText ?? string.Empty).HasValue() && Model.AnswerText.Contains("|"))
                {
                    var tokens = Model.AnswerText.Split('|');
                    _binaryName = tokens[0];
                    _geoData = tokens[1];
                }
                else
                {
                    _binaryName = Model.AnswerText;
                    _geoData = null;
                }

                RaiseAllBindPropertiesChanged();
            }

            #endregion

            #region Refresh Info

            // An Enabled change can flip read-only state, and read-only state picks between the
            // two hint texts.
            if (changeFlag == FormElementStateChange.Enabled)
            {
                SetInfoText();
                this.RaisePropertyChanged("Info_Text");
            }
            #endregion
        }

        /// <summary>
        /// Opens the map on the stored location, titled with the question text and subtitled with
        /// the help text. It does nothing when the geo string is empty or does not parse.
        /// </summary>
        public void Geo_Execute(object parameter)
        {
            if (_geoData.HasValue()==false)
                return;

            GeoPosition pos = _geoData.ToGeoPosition();
            if (pos == null)
                return;

            pos.Title = QuestionText_Text;
            pos.Subtitle = HelpText_Text;

            AppConfig.Navigation.Navigate(Abstraction.AppView.MapDisplay,
                new object[] { new List<GeoPosition> { pos },this.QuestionText_Text,false, MapDisplayType });
        }

        /// <summary>
        /// Read-only questions only show the image. Editable ones open the sketch editor on the
        /// current file, and its result returns through SetBinaryData and replaces that file.
        /// </summary>
        public void ImageDisplay_Execute(object parameter)
        {
            if (Model.IsReadOnly)
            {
                AppConfig.Navigation.Navigate(Abstraction.AppView.ImageDisplay, new object[]
                {
                Model.LongText, BinaryPath
                }, success =>
                            {
                                if (success == false)
                                {
                                    this.SetAlert(AppStrings.Current.CouldNotDisplayImage, true);
                                }
                            });

                return;
            }

            IsWaitingForData = true;
            DeleteSourceFile = true;

            #region Set Hot Data

            // Hot data gets the date that GetMediaCreateDate derives from the current name, so the
            // edited copy's new name carries that date instead of the current time.
            if (_binaryName != null)
            {
                DateTime? dt = _binaryName.GetMediaCreateDate();
                if(dt != null)
                {
                    EvaluationContext.InitHotData(Model.DataName);
                    EvaluationContext.SetHotData(HotDataType.ImgDate, dt.Value);
                }
            }

            #endregion


            AppConfig.Navigation.Navigate(Abstraction.AppView.SketchCapture, new object[]
            {
                this,
                BinaryPath
            }, success =>
            {
                if (success == false)
                {
                    IsWaitingForData = false;
                    this.SetAlert(AppStrings.Current.CouldNotCaptureImage, true);
                }
            });
        }
        /// <summary>
        /// Returns null when there is no name or the file is missing, so an answer is stored only
        /// for an existing file. Name "x.jpg" with geo "g" gives "x.jpg|g", and without geo it
        /// gives "x.jpg".
        /// </summary>
        public override IAnswerData GetAnswer()
        {
            StringData resultValue = null;

            if (_binaryName.HasValue() && AppConfig.FileSystem.FileExists(BinaryPath))
            {
                resultValue = new StringData(_binaryName);
                if (_geoData.HasValue())
                {
                    resultValue = new StringData(_binaryName + "|" + _geoData);
                }
            }

            return resultValue;
        }
        public override void ClearAnswer()
        {
            // Geo is cleared before base.ClearAnswer so that SetInfoText and the properties raised
            // below reflect an empty widget.
            _geoData = null;

            base.ClearAnswer();
            SetInfoText();
            this.RaisePropertyChanged("IsReadOnly");
            this.RaisePropertyChanged("Clear_Visible");
            this.RaisePropertyChanged("Capture_Visible");
            this.RaisePropertyChanged("Choose_Visible");
            this.RaisePropertyChanged("ImageDisplay_Visible");
            this.RaisePropertyChanged("ImageDisplay_ImagePath");

            this.RaisePropertyChanged("Info_Visible");
            this.RaisePropertyChanged("Info_Text");
            this.RaisePropertyChanged("Geo_Visible");
            this.RaisePropertyChanged("Geo_Text");
        }
        /// <summary>
        /// Receives the path produced by the capture, picker or sketch view.
        /// </summary>
        public override void SetBinaryData(string result)
        {
            #region Copy File

            // The lock on _binaryLock serializes deleting, renaming and copying the stored file.
            lock (_binaryLock) { SetFile(result); }

            #endregion

            #region Refresh
            IsWaitingForData = false;

            // Geo comes only from the new image's own GPS data. Any earlier location is discarded
            // even if the new image has none.
            _geoData = null;
            if (IncludeGeo && BinaryPath.HasValue())
            {
                GeoPosition pos = AppConfig.Geo.GetGpsDataFromImage(BinaryPath);

                if (pos != null)
                {
                    _geoData = pos.ToDataString();
                }
            }

            // IgnoreDataChange keeps RefreshWidget from re-splitting the answer this save raises,
            // and it is reset right after.
            IgnoreDataChange = true;
            ParentVM.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline, false, true, false);
            IgnoreDataChange = false;

            // Cleared only after SetFile has used ImgDate to name the file.
            EvaluationContext.ClearHotData();

            this.RaisePropertyChanged("BinaryPath");

            SetInfoText();
            this.RaisePropertyChanged("ImageDisplay_ImagePath");
            this.RaisePropertyChanged("ImageDisplay_Visible");
            this.RaisePropertyChanged("Info_Text");
            this.RaisePropertyChanged("Info_Visible");
            this.RaisePropertyChanged("Geo_Visible");
            this.RaisePropertyChanged("Geo_Text");
            #endregion
        }
        protected override void SetFile(string filePath)
        {
            #region Delete Old File

            // The previous file is deleted first, so a null path leaves neither a file nor a name.
            if (_binaryName != null)
                DeleteBinary();

            if (filePath == null)
            {
                _binaryName = null;
                return;
            }

            #endregion

            #region Rename & Copy

            string extension = Path.GetExtension(filePath);

            // Falls back to the current time when no ImgDate hot data was set.
            DateTime dt = SystemTime.Now;
            if (EvaluationContext.HasHotData(HotDataType.ImgDate))
            {
                dt = (DateTime)EvaluationContext.GetHotData(HotDataType.ImgDate);
            }

            // The name is the chosen time as two-digit year, month, day, hour, minute, second and
            // six fraction digits, which gives an 18-digit stem, followed by the source extension
            // such as ".jpg". BinaryPath is read only after this, so the copy target uses the new
            // name.
            _binaryName = dt.ToString("yyMMddHHmmssffffff") + extension;

            string outFile = BinaryPath;

            AppConfig.FileSystem.FileCopy(filePath, outFile);
            if (DeleteSourceFile)
                AppConfig.FileSystem.FileDelete(filePath);

            //True Capture => Copy from Cache to Gallery if needed
            if (_isCapture == true && CopyToGallery)
            {
                AppConfig.DeviceInfo.CopyToGallery(ParentVM.Context, BinaryPath);
            }
            #endregion
        }

        #endregion

        /// <summary>
        /// Adds nothing beyond the base disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}

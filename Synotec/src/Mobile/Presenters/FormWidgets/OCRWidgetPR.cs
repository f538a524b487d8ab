/*
 * Captures or picks an image, can open a crop screen for it, then posts the file to the API
 * service's ocr endpoint and stores the returned text as the answer. Capture and choose taps set
 * the waiting flag and stamp hot data with the image date before opening the external image view.
 * SetBinaryData takes the file path. If cropping is allowed and HasCropped is false, it only opens
 * the crop screen. Otherwise it checks the size, stores the file and schedules the upload on the
 * parent's background worker. While an upload runs, _isExecuting blocks cropping and the parent
 * shows a busy state. In raw-text mode the returned text sits in an editable box whose edits save
 * at once.
 */
using System;
using System.Collections.Generic;

using ServiceStack.ServiceClient.Web;

using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.ServiceModel.Operations;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Logic;
using Synotec.Mobile.Models;
using Synotec.Mobile.Pages;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.Presenters.FormWidgets;
using Synotec.Mobile.UI;

using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Data;
using NRosa.Form.Api.Interface.Elements;
using NRosa.Xpath;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    //--------------------------------------------------------------------------------
    // OCR capture widget
    //--------------------------------------------------------------------------------
    public class OCRWidgetPR : BinaryWidgetPR<OCRVWidget>
    {
        /// <summary>
        /// True from the start of an upload until its background job ends or scheduling throws.
        /// CropImageExecuteRequest does nothing while it is set.
        /// </summary>
        bool _isExecuting = false;

        public OCRWidgetPR(NRosa.Form.Api.FormEntryPrompt model, FormPR parent)
            : base(model, parent) {}

        //--------------------------------------------------------------------------------
        protected override void InitialiseView()
        {
            base.InitialiseView();

            VView.CreateLayout(DisplayHorizontal);

            // Capture and choose show only while there is nothing to clear and the question is
            // editable. Choose is also hidden when ForceCapture is set.
            VView.CaptureBtn.Set(size:ButtonSize, tapped:CaptureTapped, visibleFn:(v)=>!CanClear && !IsReadOnly, enabledFn:(v)=>!IsReadOnly);
            VView.ChooseBtn.Set(size:ButtonSize, tapped:ChooseTapped, visibleFn:(v)=>!ForceCapture && !CanClear && !IsReadOnly, enabledFn:(v)=>!IsReadOnly);

            // The text box shows only in raw-text mode once there is something to clear, and every
            // edit saves the answer.
            VView.Text.Set(text:Model?.AnswerText, placeholderFn:(v)=>!Model.IsReadOnly ? VirtualUI.T.OcrTextPlaceholder : string.Empty, fontSize:_AnswerFontSize, textChanged:(_)=>SaveAnswer(), visibleFn:(v)=>ProcessFile && CanClear, enabledFn:(v)=>ProcessFile && !IsReadOnly);
        }

        //--------------------------------------------------------------------------------
        protected bool IsReadOnly { get { return Model.IsReadOnly; } }

        //--------------------------------------------------------------------------------
        protected override bool CanClear { get { return base.CanClear || VView?.Text?.Text?.HasValue() == true; } }

        //--------------------------------------------------------------------------------
        protected ResultMode ResultMode { get { return Model?.FormElement?.GetAttributeValueEnum<ResultMode>("resultMode", ResultMode.Json) ?? ResultMode.Json; } }
        /// <summary>
        /// Raw-text mode is the only mode in which the text box shows, and the same flag is sent to
        /// the service as ProcessFile. ResultMode falls back to Json when the attribute or model is
        /// missing.
        /// </summary>
        protected bool ProcessFile { get { return ResultMode == ResultMode.RawText; } }
        protected bool AllowImageCrop { get { return Model?.FormElement?.GetAttributeValueBool("allowImageCrop") ?? false; } }

        //--------------------------------------------------------------------------------
        void SaveAnswer()
        {
            if (Model == null)
                return;

            IgnoreDataChange = true;
            Parent.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline);
            IgnoreDataChange = false;
        }

        //--------------------------------------------------------------------------------
        void CropImageExecuteRequest(string filePath)
        {
            // A missing model, an empty path or an upload in progress means no crop screen is
            // opened.
            if (Model == null || !filePath.HasValue() || _isExecuting)
                return;

            try
            {
                // The crop screen gets this presenter and the file path. The callback handles only
                // failure, by alerting and clearing the waiting flag.
                AppConfig.Navigation.Navigate(AppView.ImageCropDisplay, new object[] { this, filePath }, (success) =>
                {
                    if (!success)
                    {
                        Parent.ShowAlert(VirtualUI.T.CouldNotCropImage);
                        IsWaitingForData = false;
                    }
                });
            }
            catch (Exception ex)
            {
                // If opening the crop screen throws, HasCropped is set, so the next SetBinaryData
                // call skips cropping and goes straight to the upload.
                HasCropped = true;
                Parent?.ShowAlert(ex.Message.StripSynotecMentions());
            }
        }

        //--------------------------------------------------------------------------------
        void TryExecuteRequest(string filePath)
        {
            try
            {
                // Set before scheduling. The job's finally block clears it, or the outer catch
                // does if scheduling itself throws.
                _isExecuting = true;
                Parent.SetBusy(true, VirtualUI.T.ProcessingImage);

                Parent.BgWorker.Schedule(() =>
                {
                    try
                    {
                        // The access key comes from the provider id and travels in the query
                        // string with the ProcessFile flag. For example, raw-text mode sends
                        // ProcessFile=True, since a C# bool formats as True or False.
                        var accessKey = ServiceAccess.MakeAccessKey(AppConfig.Provider.Id);
                        var url = $"{AppConfig.Settings.ApiServiceUrl}ocr?AccessKey={accessKey}&ProcessFile={ProcessFile}";
                        // Requests give up after 30 seconds.
                        using (var serviceClient = new JsonServiceClient { Timeout = new TimeSpan(0, 0, 30) })
                        {
                            using (var filestream = AppConfig.FileSystem.FileOpen(filePath, System.IO.FileMode.Open))
                            {
                                var fileName = System.IO.Path.GetFileName(filePath);
                                // The service's string reply becomes the box text and is saved as
                                // the answer straight away.
                                VView.Text.Text = serviceClient.PostFile<string>(url, filestream, fileName, "application/octet-stream");
                                SaveAnswer();

                                filestream.Close();
                                filestream.Dispose();

                                VView.UpdateUI();

                                // When the model has a first interaction, it runs after the text
                                // is saved, with no callback.
                                if (Model?.Interactions != null && Model?.Interactions[0] != null)
                                    Parent.HandleInteraction(Model.Interactions[0], Model.FormIndex, null);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // On failure nothing more is done if the model is gone. Otherwise the
                        // answer is cleared and the error is shown after passing through
                        // StripSynotecMentions.
                        if (Model == null)
                            return;
                        if (Model == null)
                            return;

                        ClearAnswer();
                        Parent.ShowAlert(ex.Message.StripSynotecMentions());
                    }
                    finally
                    {
                        // Runs after success or failure, so the busy state and _isExecuting are
                        // always reset once the job ends.
                        _isExecuting = false;
                        Parent?.SetBusy(false);
                    }
                }, false);
            }
            catch (Exception ex)
            {
                // Reached only if scheduling throws. The job never ran, so its finally block
                // cannot reset the flag.
                _isExecuting = false;
                ClearAnswer();
                Parent?.ShowAlert(ex.Message.StripSynotecMentions());
            }
        }

        //--------------------------------------------------------------------------------
        void CaptureTapped()
        {
            // Waiting is set first so each failure path below can reset it. DeleteSourceFile is
            // true for capture and false for choose.
            IsWaitingForData = true;
            DeleteSourceFile = true;
            _isCapture = true;
            var parms = new List<object>();
            try
            {
                var destinationPath = AppConfig.TempImageCapturePath;
                // The capture view gets the temporary capture path and false as its parameters.
                parms.AddRange(new object[] { destinationPath, false });
                // Hot data for this question is initialised and stamped with the current time as
                // the image date. An XPath error here shows an alert and cancels the tap.
                EvaluationContext.InitHotData(Model.DataName);
                EvaluationContext.SetHotData(HotDataType.ImgDate, CoreTime.Now);
            }
            catch (XPathException xex)
            {
                Parent.ShowAlert(xex.Message);
                IsWaitingForData = false;
                return;
            }

            // The callback handles only failure: it alerts and clears the waiting flag.
            AppConfig.Navigation.Navigate(AppView.ExtImageCapture, parms.ToArray(), (success) =>
            {
                if (!success)
                {
                    Parent.ShowAlert(AppStrings.Current.CouldNotCaptureImage);
                    IsWaitingForData = false;
                }
            });
        }

        //--------------------------------------------------------------------------------
        void ChooseTapped()
        {
            // Same flow as capture, but it opens the image picker with no parameters.
            IsWaitingForData = true;
            DeleteSourceFile = false;
            _isCapture = false;
            var parms = new List<object>();
            try
            {
                EvaluationContext.InitHotData(Model.DataName);
                EvaluationContext.SetHotData(HotDataType.ImgDate, CoreTime.Now);
            }
            catch (XPathException xex)
            {
                Parent.ShowAlert(xex.Message);
                IsWaitingForData = false;
                return;
            }

            AppConfig.Navigation.Navigate(AppView.ExtImageSelect, parms.ToArray(), (success) =>
            {
                if (!success)
                {
                    Parent.ShowAlert(AppStrings.Current.CouldNotCaptureImage);
                    IsWaitingForData = false;
                }
            });
        }

        //--------------------------------------------------------------------------------
        public override IAnswerData GetAnswer()
        {
            // A missing or empty text box means no answer.
            if (VView == null || VView.Text == null || !VView.Text.Text.HasValue())
                return null;

            return new StringData(VView.Text.Text);
        }

        //--------------------------------------------------------------------------------
        public override void ClearAnswer()
        {
            // Emptying the box is what makes GetAnswer return null; the base class then does its
            // own clearing.
            VView.Text.Text = null;
            base.ClearAnswer();
        }

        //--------------------------------------------------------------------------------
        public override void SetBinaryData(string result)
        {
            // With cropping allowed and HasCropped false, this call only opens the crop screen,
            // and nothing is stored or uploaded.
            if (AllowImageCrop && !HasCropped)
            {
                CropImageExecuteRequest(result);
            }
            else
            {
                if (result.HasValue())
                {
                    // The size check runs only for a non-empty path. An oversize file shows an
                    // alert and stops before anything is stored.
                    var val = IsFileTooLarge(result);
                    if (val.Failed)
                    {
                        Parent.ShowAlert(val.Message);
                        IsWaitingForData = false;
                        return;
                    }
                }
                // Resetting HasCropped sends the next image through the crop screen again when
                // cropping is allowed.
                HasCropped = false;
                SetFile(result);
                // The upload reads BinaryPath as set by SetFile just above.
                TryExecuteRequest(BinaryPath);
                IsWaitingForData = false;
                IgnoreDataChange = true;
                Parent.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline);
                IgnoreDataChange = false;
                // Hot data set when the tap began is cleared once the file has been handled.
                EvaluationContext.ClearHotData();
                VView.UpdateUI();
            }
        }
    }
}

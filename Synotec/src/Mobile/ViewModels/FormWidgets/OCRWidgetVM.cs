/*
 * View model for an OCR question. Capture_Command or Choose_Command navigates to the image capture
 * or picker screen, and the resulting file path comes back through SetBinaryData. SetBinaryData
 * then uploads the file to the OCR endpoint in TryExecuteRequest. The returned string becomes
 * Answer_Text, is saved to the parent form, and the first interaction is run; on failure the
 * answer is cleared and an alert is shown. The resultMode attribute decides whether the server is
 * asked to process the file and whether the text is shown, and the visibility properties switch
 * the buttons between picking and clearing.
 */
using System;
using System.IO;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;
using NRosa.Xpath;
using ServiceStack.Text;
using Synotec.Common; 
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using NRosa.Core.Model.Condition;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
	public class OCRWidgetVM : BinaryWidgetVM
	{
		/// <summary>
		/// Blocks a second upload while one is running; it is reset in finally, so a failed upload
		/// does not block later ones.
		/// </summary>
		private bool _isExecuting;
		private string _answerText;

		/// <summary>
		/// Read from the form element's resultMode attribute; a missing model, element or attribute
		/// gives Json.
		/// </summary>
		protected ResultMode ResultMode => Model?.FormElement?.GetAttributeValueEnum<ResultMode>("resultMode", ResultMode.Json) ?? ResultMode.Json;
		protected bool ProcessFile => ResultMode == ResultMode.RawText;
		public override bool IsReadOnly => Model.IsReadOnly;

		public string Answer_Text
		{
			get { return _answerText; }
			set
			{
				if (_answerText != value)
				{
					_answerText = value;
					RaisePropertyChanged(nameof(Answer_Text));
				}
			}
		}
		/// <summary>
		/// Text is shown only in RawText mode and only while there is something to clear.
		/// </summary>
		public bool Answer_Visible => ProcessFile && Clear_Visible;
		public override bool Clear_Visible => base.Clear_Visible || (Model != null && !Model.IsReadOnly && Answer_Text.HasValue());

		public DelegateCommand Capture_Command { get; private set; }
		/// <summary>
		/// Capture and Choose hide once Clear shows, so the user must clear before picking again;
		/// Choose also hides when ForceCapture is set.
		/// </summary>
		public bool Capture_Visible => !Clear_Visible && !IsReadOnly;
		public string Capture_Text => DisplayHorizontal ? AppStrings.Current.Capture : AppStrings.Current.CaptureImage;

		public DelegateCommand Choose_Command { get; private set; }
		public bool Choose_Visible => !ForceCapture && !Clear_Visible && !IsReadOnly;
		public string Choose_Text => DisplayHorizontal ? AppStrings.Current.Choose : AppStrings.Current.ChooseImage;

		public OCRWidgetVM(FormEntryPrompt model, FormVM parent)
			: base(model, parent)
		{
			IsWaitingForData = false;
			// Starts from the answer already stored on the prompt.
			Answer_Text = Model.AnswerText;
			
			Capture_Command = new DelegateCommand(CaptureExecute);
			Choose_Command = new DelegateCommand(ChooseExecute);
		}

		private void ButtonsChanged()
		{
			RaisePropertyChanged(nameof(Capture_Visible));
			RaisePropertyChanged(nameof(Choose_Visible));
			RaisePropertyChanged(nameof(Clear_Visible));
		}
		private void SaveAnswer()
		{
			if (Model == null) return;

			IgnoreDataChange = true;
			// IgnoreDataChange is true only for the duration of the parent's save.
			ParentVM?.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline);
			IgnoreDataChange = false;
		}

		private void TryExecuteRequest(string fileResult)
		{
			// Returns silently when there is no model, when the file is missing, or while another
			// upload is running.
			if (Model == null || !AppConfig.FileSystem.FileExists(fileResult) || _isExecuting)
				return;

			_isExecuting = true;
			try
			{
				ParentVM?.SetBusy(true, AppStrings.Current.ProcessingImage);

				var accessKey = ServiceAccess.MakeAccessKey(AppConfig.Provider.Id);

                // Because a bool formats as True or False, RawText mode produces a URL ending in
                // ocr?AccessKey=<key>&ProcessFile=True, and Json mode one ending in
                // ProcessFile=False.
                var userUrl = $"{AppConfig.Settings.ApiServiceUrl}ocr?AccessKey={accessKey}" + $"&ProcessFile={ProcessFile}";

                using (var client = new ServiceStack.ServiceClient.Web.JsonServiceClient
                {
                    Timeout = new TimeSpan(0, 0, 30),
                })
				{
					using (var fs = AppConfig.FileSystem.FileOpen(fileResult, FileMode.Open))
					{
						var fileName = Path.GetFileName(fileResult);
						// The response body is read as a string and saved straight away, before
						// the stream closes.
						Answer_Text = client.PostFile<string>(userUrl, fs, fileName, "application/octet-stream");
						SaveAnswer();
						RaisePropertyChanged(nameof(Answer_Visible));
						fs.Close();
					}
				}

				// Only the first configured interaction is run, and only after the answer is
				// saved.
				if (Model?.Interactions != null && Model?.Interactions[0] != null)
					ParentVM.HandleInteraction(Model.Interactions[0], Model.FormIndex, null);

				ParentVM?.SetBusy(false);
			}
			catch (Exception ex)
			{
				// Any failure clears the answer, ends the busy state and shows a filtered
				// exception message.
				ClearAnswer();
				ParentVM?.SetBusy(false);
				ParentVM?.SetAlert (ex.Message.StripSynotecMentions(), false);
			}
			finally
			{
				_isExecuting = false;
			}
		}

		public void CaptureExecute(object parameter)
		{
			IsWaitingForData = true;
			// Captured files are marked for deletion, and _isCapture enables the gallery copy
			// check in SetBinaryData.
			DeleteSourceFile = true;
			_isCapture = true;
			var nav = new System.Collections.Generic.List<object> ();
			try
			{
				var tempFile = AppConfig.TempImageCapturePath;
				nav?.AddRange(new object[] { tempFile, false});
				
				// Records the image date in this field's hot data before navigating; an
				// XPathException aborts with an alert and clears the waiting state.
				EvaluationContext.InitHotData(Model.DataName);
				EvaluationContext.SetHotData(HotDataType.ImgDate, SystemTime.Now);
			}
			catch (XPathException ex)
			{
				ParentVM.SetAlert(ex.Message, true);
				IsWaitingForData = false;
				return;
			}

            // The callback handles only failure; a successful result arrives later through
            // SetBinaryData.
            AppConfig.Navigation.Navigate(AppView.ExtImageCapture, nav.ToArray(), success =>
			{
				if (!success)
				{
					ParentVM.SetAlert(AppStrings.Current.CouldNotCaptureImage, true);
					IsWaitingForData = false;
				}
			});
		}
		public void ChooseExecute(object parameter)
		{
			IsWaitingForData = true;
			// A chosen file is kept and never copied to the gallery, and the picker gets no
			// parameters.
			DeleteSourceFile = false;
			_isCapture = false;

			var nav = new System.Collections.Generic.List<object> ();
			try
			{
				EvaluationContext.InitHotData(Model.DataName);
				EvaluationContext.SetHotData(HotDataType.ImgDate, SystemTime.Now);
			}
			catch (XPathException ex)
			{
				ParentVM.SetAlert(ex.Message, true);
				IsWaitingForData = false;
				return;
			}

            AppConfig.Navigation.Navigate(AppView.ExtImageSelect, nav.ToArray(), success =>
			{
				if (!success)
				{
					ParentVM.SetAlert(AppStrings.Current.CouldNotCaptureImage, true);
					IsWaitingForData = false;
				}
			});
		}

		public override IAnswerData GetAnswer()
		{
			// An empty answer yields null rather than an empty string.
			return Answer_Text.HasValue()
				? new StringData(Answer_Text)
				: null;
		}
		public override void ClearAnswer()
		{
			// Text is cleared first, then the answer and button visibility is raised again after
			// the base clear.
			Answer_Text = null;
			base.ClearAnswer();

			RaisePropertyChanged(nameof(Answer_Visible));
			ButtonsChanged();
		}
		public override void SetBinaryData(string result)
		{
			// Writes the backing field directly, so no Answer_Text change is raised here; the
			// upload then sets the text through the property.
			_answerText = result;
			IsWaitingForData = false;
			// Only captured images are copied, and only when CopyToGallery is on.
			if (_isCapture && CopyToGallery)
			{
				AppConfig.DeviceInfo.CopyToGallery (ParentVM.Context, result);
			}
			TryExecuteRequest (result);

			ButtonsChanged();
		}

		public override void RefreshWidget(FormElementStateChange changeFlag)
		{
			base.RefreshWidget(changeFlag);
			// A change in enabled state raises the button visibility properties again.
			if (changeFlag == FormElementStateChange.Enabled)
				ButtonsChanged();
		}
	}
}

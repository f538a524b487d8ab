/*
 * File attachment widget that takes a file either chosen from the device or downloaded from a URL,
 * checking its extension and size before storing it. The answer is the stored binary name,
 * reported only when that file exists locally or the name is a valid URL. Downloads run on the
 * parent's background worker into a temp path, then pass through SetBinaryData and are opened
 * through ViewTapped.
 */
using System;
using System.IO;
using System.Linq;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Pages.FormWidgets;
using static Synotec.Mobile.UI.VirtualUI;
using Synotec.Mobile.Utils;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;

namespace Synotec.Mobile.Presenters.FormWidgets
{
	public class FileWidgetPR : BinaryWidgetPR<FileVWidget>
	{
		/// <summary>
		/// Limiting is active only when the attribute is present and non-empty, so an empty
		/// attribute never reaches the extension check.
		/// </summary>
		public bool DoesLimitFileTypes => this.Model.FormElement.Attributes.ContainsKey("limitFileTypes")
		                                  && SharedUtils.HasValue(this.Model.FormElement.Attributes["limitFileTypes"]);

		/// <summary>
		/// Entries are matched against Path.GetExtension, which keeps the leading dot, so entries
		/// need the ".pdf" form; spaces around each entry are trimmed.
		/// </summary>
		public string[] AcceptableFileTypes => this.Model.FormElement.Attributes.ContainsKey("limitFileTypes")
			? this.Model.FormElement.Attributes["limitFileTypes"].Split(',').Select(t => t.Trim()).ToArray()
			: new string[0];

		public FileWidgetPR(FormEntryPrompt model, FormPR parent) : base(model, parent)
		{
			// The widget is enabled regardless of read-only state, and its file size limit is 25
			// MB.
			this._isModelEnabled = true;
			this.MaxFileSizeMB = 25;
		}

		protected override void InitialiseView()
		{
			base.InitialiseView();

			this.VView.CreateLayout(this.DisplayHorizontal);
			this.VView.ChooseBtn.Set(visibleFn: v => !this.ForceCapture && !this.CanClear && !this.Model.IsReadOnly,
				enabledFn: v => !this.Model.IsReadOnly,
				tapped: this.ChooseTapped,
				size: this.ButtonSize);
			// View stays enabled even on read-only questions, so stored attachments can still be
			// opened.
			this.VView.ViewBtn.Set(visibleFn: v => SharedUtils.HasValue(this._binaryName),
				enabledFn: v => true,
				size: this.ButtonSize,
				tapped: this.ViewTapped);
		}

		public override void SetBinaryData(string result)
		{
			if (this.DoesLimitFileTypes)
			{
				// Example: "report.PDF" yields ".PDF", which matches a ".pdf" entry because the
				// comparison ignores case.
				var fileTypeResult = System.IO.Path.GetExtension(result);
				if (!this.AcceptableFileTypes.Contains(fileTypeResult,StringComparer.OrdinalIgnoreCase))
				{
					this.Parent.ShowAlert($"The {fileTypeResult} file type is not allowed.");
					return;
				}
			}

			// Both rejections return without calling the base, so the previous answer is kept.
			var preLoadSizeCheck = this.IsFileTooLarge(result);
			if (preLoadSizeCheck.Failed)
			{
				this.Parent.ShowAlert(preLoadSizeCheck.Message);
				return;
			}

			base.SetBinaryData(result);
		}

		public override IAnswerData GetAnswer()
		{
			var hasFile = SharedUtils.HasValue(this.BinaryPath) && AppConfig.FileSystem.FileExists(this.BinaryPath);
			if (SharedUtils.HasValue(this._binaryName))
			{
				// A stored name whose local file is missing still counts as an answer if it is a
				// valid URL.
				if (hasFile || SharedUtils.IsValidUrl(this._binaryName))
					return new StringData(this._binaryName);
			}
			return null;
		}

		public override void RefreshWidget(FormElementStateChange changeFlag)
		{
			base.RefreshWidget(changeFlag);

			// The name is refreshed from the model after the base refresh, for every change flag.
			this._binaryName = this.Model.AnswerText;

			//always check potential new url answers
			if (SharedUtils.IsValidUrl(this.Model.AnswerText) && changeFlag == FormElementStateChange.DataChanged)
			{
				this.Parent.SaveAnswer(this.GetAnswer(), this.Model.FormIndex, evaluateConstraints: this.ValidateConstraintsInline,forceTrigger: false,showConstraintMessage:true,ignoreValidationTrigger:false);
			}

			this.VView.UpdateUI(false);
		}

		public void ChooseTapped()
		{
			// When CaptureFromUrl is set, choosing downloads from TargetUrl instead of opening a
			// file picker.
			if (this.CaptureFromUrl)
			{
				this.FetchAnswerFromTargetUrl();
				return;
			}
			this.IsWaitingForData = true;
			this.DeleteSourceFile = false;
			AppConfig.Navigation.Navigate(AppView.ExtFileSelect, null, success =>
			{
				if (!success)
				{
					this.IsWaitingForData = false;
					this.Parent.ShowAlert(T.FileCouldNotBeRetrieved);
				}
			});
		}

		public void ViewTapped()
		{
			if (String.IsNullOrEmpty(this.BinaryPath)) return;

			try
			{
				// A URL is downloaded rather than opened, and that download ends by calling
				// ViewTapped again on the local temp file.
				if (SharedUtils.IsValidUrl(this.BinaryPath))
				{
					this.FetchAnswerFromTargetUrl(this.BinaryPath);
				}
				else
				{
					AppConfig.Navigation.OpenFileAsync(this.BinaryPath, result =>
					{
						if (result.HasValue()) this.Parent.ShowAlert(result);
					});
				}
			}
			catch (System.Exception e)
			{
				AppConfig.Logger.Error("FileWidget.ViewTapped", e);
				this.Parent.ShowAlert(T.ErrorOccurred);
			}
		}

		public void FetchAnswerFromTargetUrl(string targetUrl = null)
		{
			// Returns unless capturing from a URL or given a valid URL; a null target then falls
			// back to TargetUrl.
			if (!this.CaptureFromUrl && !SharedUtils.IsValidUrl(targetUrl)) return;
			if (!SharedUtils.HasValue(targetUrl))
			{
				targetUrl = this.TargetUrl;
			}
			this.Parent.SetBusy(true, T.Downloading);
			string tempFile = null;
			this.Parent.BgWorker.Schedule(() =>
			{
				try
				{
					tempFile = AppConfig.TempFileCapturePath;
					var extension = Path.GetExtension(targetUrl?.Split('?', '#')[0]);
					if (extension != null)
						tempFile = tempFile.Replace(".file", extension);

					//fill question values and variables. 
					targetUrl = this.Parent == null
						? null
						: FormulaUtils.ReplaceDataNames(this.Parent.FormController.FormDef, targetUrl, this.Model.FormIndex, false);


					using (Stream responseStream = new WebDownload(30000).OpenRead(new Uri(targetUrl)))
					{
						using (var localFile = AppConfig.FileSystem.FileOpen(tempFile, FileMode.Create))
						{
							const int bufferSize = 1048576 * 1;
							int bytesRead;
							var buffer = new byte[bufferSize];
							// The response is copied in 1 MiB chunks until Read returns 0.
							while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) != 0)
							{
								localFile.Write(buffer, 0, bytesRead);
							}
							localFile.Flush();
							localFile.Close();
						}
					}

					// The downloaded temp file is flagged for source deletion, as a fresh
					// recording is.
					this.DeleteSourceFile = true;
				}
				catch (System.Exception e)
				{
					e.Data["TargetUrl"] = targetUrl;
					AppConfig.Logger.Error("FileWidget.FetchAnswerFromUrl", e);
					this.Parent
						.ShowAlert(T.FileNotDownloaded);
					// Nulling tempFile on failure stops the finally block from storing or opening
					// anything.
					tempFile = null;
				}
				finally
				{
					this.Parent.SetBusy(false);
					// On success the file goes through SetBinaryData, so the extension and size
					// checks apply before ViewTapped opens it.
					if (tempFile != null)
					{
						this.SetBinaryData(tempFile);
						this.ViewTapped();
					}
				}
			});
		}
	}
}

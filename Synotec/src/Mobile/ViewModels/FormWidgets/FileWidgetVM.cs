/*
 * Backs a file-attachment question whose answer may be a picked local file or a URL. Choosing
 * either opens the external file picker or, when the element has a targetUrl attribute, downloads
 * that URL on a thread-pool thread into the temporary capture path. Back on the UI thread, the
 * download is stored through SetBinaryData and opened with View_Execute. SetBinaryData adds an
 * extension whitelist and its own size check in front of the base checks, with the limit raised to
 * 25 MB. RefreshWidget reloads the file name from the model each time and saves a URL answer when
 * the change flag is None.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Service.Api;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.UI;
using Synotec.Mobile.Utils;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;
using ServiceStack.Text;
using Environment = System.Environment;
namespace Synotec.Mobile.ViewModels.FormWidgets
{
	public class FileWidgetVM : BinaryWidgetVM
	{
		#region Binding properties

		/// <summary>
		/// Filtering applies only when limitFileTypes is present and non-empty, which guards the
		/// direct lookup in AcceptableFileTypes.
		/// </summary>
		public bool DoesLimitFileTypes =>
			Model.FormElement.Attributes.ContainsKey("limitFileTypes") && Model.FormElement.Attributes["limitFileTypes"].HasValue();

		/// <summary>
		/// Split on commas, then trim each entry so spaces around the commas are ignored;
		/// each entry is compared to Path.GetExtension, which includes the dot, e.g. ".pdf".
		/// </summary>
		public string[] AcceptableFileTypes =>
			Model.FormElement.Attributes["limitFileTypes"].Split(',').Select(t => t.Trim()).ToArray();

		public string Choose_Text => DisplayHorizontal ? AppStrings.Current.Choose : AppStrings.Current.ChooseFile;

		// hide pick button if forcing capture OR if reset button shows OR form answer is read-only
		public bool Choose_Visible => !ForceCapture && !Clear_Visible && !Model.IsReadOnly;
		public bool Choose_Enabled => !Model.IsReadOnly;
		public DelegateCommand Choose_Command { get; private set; }
		public bool View_Visible => !string.IsNullOrEmpty(_binaryName);
		public bool View_Enabled => true;
		public string View_Text => DisplayHorizontal ? AppStrings.Current.View : AppStrings.Current.ViewFile;
		public DelegateCommand View_Command { get; private set; }

		#endregion

		public FileWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent)
		{
			Choose_Command = new DelegateCommand(Choose_Execute);
			View_Command = new DelegateCommand(View_Execute);
			// IsReadOnly is always false here, while the buttons still check Model.IsReadOnly.
			IsReadOnly = false;
			MaxFileSizeMB = 25;
		}

		#region Action handlers

		public override void ClearAnswer()
		{
			base.ClearAnswer();
			RaisePropertyChanged("Choose_Visible");
			RaisePropertyChanged("View_Visible");
		}

		public override void SetBinaryData(string result)
		{
			if (DoesLimitFileTypes)
			{
				string ext = Path.GetExtension(result);
				// The comparison ignores case, so ".PDF" matches an entry ".pdf".
				if (!AcceptableFileTypes.Contains(ext, StringComparer.OrdinalIgnoreCase))
				{
					SetAlert("The " + ext + " file type is not allowed.");
					return;
				}
			}

			// Checked before calling the base, so here an empty result is rejected too, because
			// IsFileTooLarge fails on it.
			MethodResult methodResult = IsFileTooLarge(result);
			if (methodResult.Failed)
			{
				SetAlert(methodResult.Message);
				return;
			}

			base.SetBinaryData(result);
			RaisePropertyChanged("Choose_Visible");
			RaisePropertyChanged("View_Visible");
		}

		public override IAnswerData GetAnswer()
		{
			// A URL answer counts even though no local file exists for it.
			return _binaryName.HasValue() && (AppConfig.FileSystem.FileExists(BinaryPath) || _binaryName.IsValidUrl())
				? new StringData(_binaryName)
				: null;
		}

		public override void RefreshWidget(FormElementStateChange changeFlag)
		{
			base.RefreshWidget(changeFlag);

			// The stored name is reloaded from the model on every refresh, replacing any name set
			// locally.
			_binaryName = Model.AnswerText;

			// FormElementStateChange.None is the only flag under which a URL answer is saved.
			if (Model.AnswerText.IsValidUrl() && changeFlag == FormElementStateChange.None)
			{
				ParentVM.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline, false, true);
			}

			RaiseAllBindPropertiesChanged();
			if (changeFlag == FormElementStateChange.Enabled)
			{
				RaisePropertyChanged("Choose_Visible");
				RaisePropertyChanged("View_Visible");
			}
		}

		public void Choose_Execute(object parameter)
		{
			if (CaptureFromUrl)
			{
				FetchAnswerFromTargetUrl();
			}
			else
			{
				IsWaitingForData = true;
				// A picked file is kept after copying; the download path sets DeleteSourceFile to
				// true instead.
				DeleteSourceFile = false;
				AppConfig.Navigation.Navigate(AppView.ExtFileSelect, null,
					success =>
					{
						if (!success)
						{
							IsWaitingForData = false;
							SetAlert(AppStrings.Current.FileCouldNotBeRetrieved);
						}
					});
			}
		}

		public void View_Execute(object parameter)
		{
			if (string.IsNullOrEmpty(BinaryPath))
			{
				return;
			}

			try
			{
				// A URL answer is viewed by downloading it first; after the download this method
				// runs again with the stored local copy.
				if (BinaryPath.IsValidUrl())
				{
					FetchAnswerFromTargetUrl(BinaryPath);
				}
				else
				{
					AppConfig.Navigation.OpenFileAsync(
						BinaryPath,
						result =>
						{
							if (result.HasValue())
							{
								SetAlert(result);
							}
						});
				}
			}
			catch (Exception e)
			{
				AppConfig.Logger.Error(this, e);
				SetAlert(AppStrings.Current.ErrorOccurred);
			}
		}

		public void FetchAnswerFromTargetUrl(string targetUrl = null)
		{
			// Returns without downloading when there is no targetUrl attribute and the argument is
			// not a URL.
			if (!CaptureFromUrl && !targetUrl.IsValidUrl())
			{
				return;
			}

			if (!targetUrl.HasValue())
			{
				targetUrl = TargetUrl;
			}
			ParentVM.SetBusy(true, AppStrings.Current.Downloading);
			string tempFile = null;

			ThreadPool.QueueUserWorkItem(delegate
			{
				try
				{
					tempFile = AppConfig.TempFileCapturePath;
					// Query and fragment are cut off before taking the extension, so
					// ".../report.pdf?x=1" gives ".pdf", which replaces ".file" in the temporary
					// path.
					string ext = Path.GetExtension(targetUrl?.Split('?', '#')[0]);
					if (ext != null)
					{
						tempFile = tempFile.Replace(".file", ext);
					}

					// Data names in the URL are replaced against this question's form index before
					// the request is made.
					targetUrl = ParentVM?.FormController.FormDef.ReplaceDataNames(targetUrl, Model.FormIndex);

					using (var s = new WebDownload().OpenRead(new Uri(targetUrl)))
					using (var fs = AppConfig.FileSystem.FileOpen(tempFile, FileMode.Create))
					{
						int read;
						// The response is copied in 1 MB chunks until Read returns 0.
						byte[] b = new byte[1024*1024];
						while ((read = s.Read(b, 0, b.Length)) != 0)
						{
							fs.Write(b, 0, read);
						}

						fs.Flush();
						fs.Close();
					}

					DeleteSourceFile = true;
				}
				catch (Exception e)
				{
					// A null tempFile tells the finally block to skip storing and viewing.
					tempFile = null;
					e.Data["TargetUrl"] = targetUrl;
					AppConfig.Logger.Error("FileWidget.FetchAnswerFromUrl", e);
					SetAlert(AppStrings.Current.FileNotDownloaded);
				}
				finally
				{
					// Runs after success and failure alike: the busy indicator is cleared, and on
					// success the file is stored and shown on the UI thread.
					ParentVM?.Context.InvokeOnUiThread(
						delegate
						{
							ParentVM.SetBusy(false);
							if (tempFile != null)
							{
								SetBinaryData(tempFile);
								View_Execute(null);
							}
						});
				}
			});
		}

		#endregion
	}
}

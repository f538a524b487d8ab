/*
 * Presents a signature field whose answer names a PNG file in the form's data directory. The file
 * is produced by drawing on a canvas or, when not capturing from a URL, by loading the image named
 * in the answer. Canvas strokes set a flag and trigger a scheduler that saves the drawing through
 * SetBinaryData, which copies other files to the widget's own file name and saves the answer while
 * IgnoreDataChange is set. Answer changes made elsewhere reach FetchDynamicImage through
 * RefreshWidget and a second scheduler. SignatureIcon records loading and not-found states, which
 * lock or unlock the canvas.
 */
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Mobile.Models;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.UI;
using Synotec.Mobile.UI.Helpers;
using static Synotec.Mobile.UI.VirtualUI;
using Synotec.Mobile.Workers;
using NRosa;
using NRosa.Activity;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Core.Parser;
using NRosa.Form.Api;
using NRosa.Javarosa.Core.Model;
using NRosa.Javarosa.Core.Services;
using ServiceStack;
using ServiceStack.Text;
using System.IO;
using System.Timers;
using Synotec.Common.ServiceModel.Screens;

namespace Synotec.Mobile.Presenters.FormWidgets
{
	public class SignatureWidgetPR
		: BinaryWidgetPR<SignatureVWidget>
	{
		private BackgroundScheduler _drawingUpdatedScheduler;
		private BackgroundScheduler _dynamicImageScheduler;

		/// <summary>
		/// Falls back to black when the element sets no signatureColor attribute, and is null while
		/// there is no model.
		/// </summary>
		protected string SignatureColor => Model?.GetColorHexFromAttribute("signatureColor", "#000000");

		public SignatureWidgetPR(FormEntryPrompt model, FormPR parent)
			: base(model, parent)
		{
			// The file name is the data name plus a UTC stamp to the second; for example, "sig"
			// yields "sig" followed by twelve digits and ".png". Other files stored through
			// SetBinaryData are copied to this path.
			SignatureFileName =
				model.DataName + CoreTime.UtcNow.ToString("yyMMddHHmmss") + ".png";
			SignatureFilePath = Path.Combine(Parent.FormEntry.DataDirectory, SignatureFileName);

			// An existing stored image starts out read-only, which keeps the canvas disabled until
			// the answer is cleared.
			SignatureImageReadOnly = BinaryPath.HasValue() && AppConfig.FileSystem.FileExists(BinaryPath);

			if (IsDynamicImage)
			{
				_dynamicImageScheduler =
					parent.BgWorker.GetScheduler(FetchDynamicImage);
			}

			_drawingUpdatedScheduler = Parent?.BgWorker?.GetScheduler(HandleDrawingUpdated, 500);
		}

		protected override void InitialiseView()
		{
			base.InitialiseView();

			// The canvas accepts strokes only when the question, the image and the icon state all
			// allow it. Each stroke sets _isHandleDrawingUpdated before scheduling the save, which
			// stops SetBinaryData from redrawing the whole view while the canvas is the source.
			VView.SignatureCanvas.Set(
			                          enabledFn: v => !Model.IsReadOnly &&
			                                        !SignatureImageReadOnly &&
			                                        !SignatureIcon.HasValue(),
			                          drawBgPathFn: _ => BinaryPath,
			                          iconFn: _ => SignatureIcon,
			                          strokeColor: SignatureColor,
			                          drawingUpdated: _ => 
			                          {
				                          _isHandleDrawingUpdated = true;
				                          _drawingUpdatedScheduler?.Schedule();
			                          },
			                          saveFilePathOnDrawingUpdated: SignatureFilePath
			                         );

			if (IsDynamicImage && SignatureImageVisible)
			{
				FetchDynamicImage();
			}
		}

		protected override bool DisplayHorizontal
		{
			get => true;
		}

		public bool IsReadOnly
		{
			get => Model?.IsReadOnly == true || SignatureIcon == SystemIcon.Loading.ToString();
		}

		/// <summary>
		/// Clearing is blocked while loading or read-only, but a not-found icon still allows it.
		/// </summary>
		protected override bool CanClear =>
			IsReadOnly == false && (SignatureIcon == SystemIcon.NotFound.ToString() || !SignatureIcon.HasValue());

		/// <summary>
		/// Every field that does not capture from a URL is treated as dynamic.
		/// </summary>
		public bool IsDynamicImage => CaptureFromUrl == false;

		public string SignatureIcon { get; set; }

		public bool SignatureImageVisible
		{
			get => BinaryPath.HasValue();
		}

		public bool SignatureImageReadOnly { get; set; }

		public string SignatureFileName { get; set; }

		public string SignatureFilePath { get; set; }

		private bool _isHandleDrawingUpdated;

		/// <summary>
		/// The flag is reset in finally, so a failed save cannot leave later programmatic saves
		/// without a view update.
		/// </summary>
		private void HandleDrawingUpdated()
		{
			try
			{
				SetBinaryData(SignatureFileName);
			}
			finally
			{
				_isHandleDrawingUpdated = false;
			}
		}

		/// <summary>
		/// With an image on file the canvas is left alone; only an empty canvas is refreshed.
		/// </summary>
		protected override void UpdateBinaryUI()
		{
			if (!BinaryPath.HasValue())
			{
				VView.SignatureCanvas.UpdateUI();
			}
		}

		/// <summary>
		/// Unlocks the canvas and drops any icon. The canvas is cleared only when its view is
		/// visible, but the background path and white background are reset either way before the
		/// base clears the answer.
		/// </summary>
		public override void ClearAnswer()
		{
			SignatureImageReadOnly = false;
			SignatureIcon = null;
			if (IsVisible(VView))
			{
				VView.SignatureCanvas.Clear(clearBg: true);
			}

			VView.SignatureCanvas.DrawBgPath = null;
			VView.SignatureCanvas.BgColor = "#FFFFFF";
			base.ClearAnswer();
		}

		/// <summary>
		/// Skips when the widget is detached or when the name is unchanged. A path to any other
		/// existing file is copied into SignatureFilePath, so the answer names this widget's own
		/// file. IgnoreDataChange brackets the save so that RefreshWidget ignores the AnswerText
		/// change the save triggers.
		/// </summary>
		public override void SetBinaryData(string result)
		{
			if (Parent == null) return;
			if (result == _binaryName) return;

			if (result != SignatureFileName && AppConfig.FileSystem.FileExists(result))
			{
				AppConfig.FileSystem.FileCopy(result, SignatureFilePath);
				result = SignatureFileName;
			}

			_binaryName = result;
			IgnoreDataChange = true;
			Parent.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline);
			IgnoreDataChange = false;

			if (!_isHandleDrawingUpdated)
			{
				VView.UpdateUI();
			}
		}

		/// <summary>
		/// With no answer the widget is cleared, and a file already at BinaryPath is shown
		/// directly. Otherwise the loader's callback on the background worker discards results for
		/// a released model or a changed name; a download is resized, locked read-only and stored
		/// through SetBinaryData.
		/// </summary>
		private void FetchDynamicImage()
		{
			SignatureIcon = null;
			DeleteSourceFile = false;
			if (!Model.AnswerText.HasValue())
			{
				ClearAnswer();
				return;
			}

			_binaryName = Model.AnswerText;

			if (AppConfig.FileSystem.FileExists(BinaryPath))
			{
				VView.UpdateUI();
				return;
			}

			var filePath = FileLoader.RequestFilePath(_binaryName,
			                                          (path, uri) =>
			                                          {
				                                          Parent?.BgWorker.Schedule(() =>
				                                          {
					                                          if (Model == null) return;
					                                          if (_binaryName != uri) return;

					                                          if (path == FileLoader.FAILED)
					                                          {
						                                          ShowNotFoundIcon();
						                                          return;
					                                          }

					                                          SignatureIcon = null;
					                                          SignatureImageReadOnly = true;
					                                          VirtualUI.D.ResizeImageFile(path, Parent.ImgResizeTo);
					                                          SetBinaryData(path);
				                                          },
				                                           isPriority: false);
			                                          });

			// A returned value that is neither marker is treated as a ready file and stored
			// without the resize applied to downloads.
			switch (filePath)
			{
				case FileLoader.FAILED:
					ShowNotFoundIcon();
					break;
				case FileLoader.DOWNLOADING:
				{
					SignatureIcon = SystemIcon.Loading.ToString();
					VView.UpdateUI();
					break;
				}
				default:
				{
					SignatureImageReadOnly = true;
					SetBinaryData(filePath);
					break;
				}
			}
		}

		private void HandleDynamicImageTimerElapsed(object sender, ElapsedEventArgs e)
		{
			FetchDynamicImage();
		}

		/// <summary>
		/// Both branches clear the answer; forms whose DesignerRev is below 101 get no not-found
		/// icon.
		/// </summary>
		private void ShowNotFoundIcon()
		{
			if (Parent.Model.BaseConfig.DesignerRev < 101)
			{
				SignatureIcon = null;
				SetBinaryData(null);
				return;
			}

			SignatureIcon = SystemIcon.NotFound.ToString();
			SetBinaryData(null);
		}

		/// <summary>
		/// Base handling runs first. An answer change made elsewhere relocks the image for dynamic
		/// fields and queues a refetch with no explicit delay.
		/// </summary>
		public override void RefreshWidget(FormElementStateChange changeFlag = FormElementStateChange.None)
		{
			base.RefreshWidget(changeFlag);

			switch (changeFlag)
			{
				case FormElementStateChange.AnswerText:
					if (IgnoreDataChange)
						return;

					SignatureImageReadOnly = IsDynamicImage;
					_dynamicImageScheduler?.ScheduleOrRunNow(Parent.IsSavingCurrentScreen);
					VView.UpdateUI();
					break;
				default:
					break;
			}
		}

		public override void Dispose()
		{
			_dynamicImageScheduler?.Dispose();
			_dynamicImageScheduler = null;
			base.Dispose();
		}
	}
}

/*
 * Presents a sketch field whose answer names an image file the user draws on, optionally over a
 * background image. The answer may hold extra text after a '|', and only the part before it is
 * kept as _binaryName. FetchDynamicImage resolves a missing file through the file loader, while
 * CaptureTapped and ImageTapped stage a file and open the sketch capture view. GetAnswer reports
 * the name only once its file exists. Icon holds loading or not-found states, which make the
 * widget read-only or clearable and hide the hint text.
 */
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.UI;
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
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Timers;
using Synotec.Common.ServiceModel.Screens;
using Encoding = System.Text.Encoding;

namespace Synotec.Mobile.Presenters.FormWidgets
{
	public class SketchWidgetPR
		: BinaryWidgetPR<SketchVWidget>
	{
		private const int DYNAMIC_IMAGE_DELAY_MS = 500;

		private BackgroundScheduler _dynamicImageScheduler;

		public SketchWidgetPR(FormEntryPrompt model, FormPR parent)
			: base(model, parent)
		{
			if (IsDynamicImage)
			{
				_dynamicImageScheduler =
					parent.BgWorker.GetScheduler(FetchDynamicImage);
			}

			// When the referenced image is missing, the background name is dropped; the sketch
			// name is kept only for dynamic fields, so a later fetch can still download it.
			// IsDynamicImage is read after the background name is cleared.
			if (ImageVisible)
			{
				if (AppConfig.FileSystem.FileExists(ImagePath(null)) == false)
				{
					AppConfig.Logger.Debug($"Expected sketch image to exist: {_binaryName}");
					_backgroundBinaryName = null;
					if (!IsDynamicImage) _binaryName = null;
				}
			}
		}

		protected override void InitialiseView()
		{
			base.InitialiseView();
			VView.CreateLayout(DisplayHorizontal);
			// The capture button appears only when there is no image, nothing to clear, and
			// editing is allowed.
			VView.CaptureBtn.Set(size: ButtonSize,
			                     tapped: CaptureTapped,
			                     visibleFn: v => !CanClear && !IsReadOnly && !ImageVisible);
			// The image stays visible while an icon stands in for a missing or loading file.
			VView.Image
			     .Set(pathFn: ImagePath,
			          tapped: ImageTapped,
			          visibleFn: v => ImageVisible || Icon.HasValue(),
			          isReadOnlyFn: v => IsReadOnly,
			          iconFn: v => Icon);

			VView.InfoText.Set(textFn: v => IsReadOnly
				                              ? VirtualUI.T.TapOnImageHintViewOnly
				                              : VirtualUI.T.TapOnImageHint,
			                   visibleFn: v => ImageVisible && !Icon.HasValue());
		}

		/// <summary>
		/// The answer is split before fetching, so "a.png|more" requests "a.png"; without a '|',
		/// _binaryName is not changed here.
		/// </summary>
		public override void Initialise()
		{
			base.Initialise();

			if (Model.AnswerText.HasValue() && Model.AnswerText.Contains('|'))
			{
				_binaryName = Model.AnswerText.Split('|')[0];
			}

			if (ImageVisible)
			{
				FetchDynamicImage();
			}
		}

		public override void ClearAnswer()
		{
			Icon = null;
			base.ClearAnswer();
		}

		public string Icon { get; set; }

		/// <summary>
		/// A field with a background image is never dynamic, even when it does not capture from a
		/// URL.
		/// </summary>
		public bool IsDynamicImage => CaptureFromUrl == false && _backgroundBinaryName.IsNullOrEmpty();

		/// <summary>
		/// Because &amp;&amp; binds tighter than ||, clearing is allowed for a not-found icon, or
		/// when there is no icon and a sketch name is set, and never while read-only or loading.
		/// </summary>
		protected override bool CanClear =>
			IsReadOnly == false && (Icon == SystemIcon.NotFound.ToString() || !Icon.HasValue() && _binaryName.HasValue());

		public bool IsReadOnly
		{
			get => Icon == SystemIcon.Loading.ToString() || Model.IsReadOnly;
		}

		public bool ImageVisible
		{
			get => BinaryPath.HasValue() || BackgroundBinaryPath.HasValue();
		}

		/// <summary>
		/// Returns the sketch path, falling back to the background path.
		/// </summary>
		public string ImagePath(VImage v) => BinaryPath ?? BackgroundBinaryPath;

		protected override void UpdateBinaryUI()
		{
			VView.Image.UpdateUI();
		}

		/// <summary>
		/// Any background image is copied to the shared temp capture path, replacing an older file,
		/// and the capture view receives this widget and that path. A failed navigation shows an
		/// alert and clears IsWaitingForData; on success the flag stays set.
		/// </summary>
		public void CaptureTapped()
		{
			IsWaitingForData = true;
			var tempPath = AppConfig.TempImageCapturePath;
			if (BackgroundBinaryPath.HasValue() && AppConfig.FileSystem.FileExists(BackgroundBinaryPath))
			{
				if (AppConfig.FileSystem.FileExists(tempPath))
				{
					AppConfig.FileSystem.FileDelete(tempPath);
				}

				AppConfig.FileSystem.FileCopy(BackgroundBinaryPath, tempPath);
			}

			AppConfig.Navigation.Navigate(AppView.SketchCapture,
			                              new object[] { this,
			                              tempPath },
			                              success =>
			                              {
				                              if (success) return;
				                              Parent.ShowAlert(T.CouldNotCaptureImage);
				                              IsWaitingForData = false;
			                              });
		}

		/// <summary>
		/// A file already on disk only refreshes the view, and with neither a sketch nor a
		/// background name the answer is cleared. Otherwise the loader is asked for _binaryName;
		/// its background callback ignores results for a released model or a changed name, and
		/// resizes a successful download before storing it.
		/// </summary>
		public void FetchDynamicImage()
		{
			Icon = null;
			DeleteSourceFile = false;
			if (AppConfig.FileSystem.FileExists(ImagePath(null)))
			{
				VView.UpdateUI();
				return;
			}

			if (_binaryName.IsNullOrEmpty() && _backgroundBinaryName.IsNullOrEmpty())
			{
				SetBinaryData(null);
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
						                                          ShowNotFoundImage();
						                                          return;
					                                          }

					                                          VirtualUI.D.ResizeImageFile(path, Parent.ImgResizeTo);
					                                          Icon = null;
					                                          SetBinaryData(path);
				                                          },
				                                           isPriority: false);
			                                          });

			// A returned value that is neither marker is stored as it is, without the resize
			// applied to downloads.
			switch (filePath)
			{
				case FileLoader.FAILED:
					ShowNotFoundImage();
					break;
				
				case FileLoader.DOWNLOADING:
				{
					Icon = SystemIcon.Loading.ToString();
					VView.UpdateUI();
					break;
				}
				default:
				{
					Icon = null;
					SetBinaryData(filePath);
					break;
				}
			}
		}

		/// <summary>
		/// Both branches clear the data; forms whose DesignerRev is below 101 show no not-found
		/// icon.
		/// </summary>
		private void ShowNotFoundImage()
		{
			if (Parent.Model.BaseConfig.DesignerRev < 101)
			{
				Icon = null;
				SetBinaryData(null);
				return;
			}

			Icon = SystemIcon.NotFound.ToString();
			SetBinaryData(null);
		}

		/// <summary>
		/// Tapping does nothing while an icon is shown, and read-only sketches open in the image
		/// viewer instead of the editor.
		/// </summary>
		public void ImageTapped()
		{
			if (Icon.HasValue()) return;

			if (IsReadOnly)
			{
				AppConfig.Navigation.Navigate(AppView.ImageDisplay,
				                              new object[] { Model.LongText,
				                              BinaryPath },
				                              success =>
				                              {
					                              if (success) return;
					                              Parent.ShowAlert(T.CouldNotDisplayImage);
					                              IsWaitingForData = false;
				                              });
				return;
			}


			IsWaitingForData = true;
			if (BinaryPath.HasValue())
			{
				//Copy to a new name so the changes can be discarded if required.
				var dstExt = Path.GetExtension(BinaryPath);
				var dstPath = Path.GetDirectoryName(BinaryPath);

				// The new name is an 18-digit UTC stamp plus the old extension, placed in the same
				// directory; the old file is deleted and _binaryName then points at the copy.
				var newBinaryName = CoreTime.UtcNow.ToString("yyMMddHHmmssffffff") + dstExt;
				AppConfig.FileSystem.FileCopy(BinaryPath, dstPath + Path.DirectorySeparatorChar + newBinaryName);
				AppConfig.FileSystem.FileDelete(BinaryPath);

				_binaryName = newBinaryName;
			}
			else if (BackgroundBinaryPath.HasValue())
			{
				//Copy to a new name so the changes can be discarded if required.
				var dstExt = Path.GetExtension(BackgroundBinaryPath);
				// The new name is assigned before BinaryPath is read as the copy target.
				_binaryName = CoreTime.UtcNow.ToString("yyMMddHHmmssffffff") + dstExt;
				AppConfig.FileSystem.FileCopy(BackgroundBinaryPath, BinaryPath);
			}

			AppConfig.Navigation.Navigate(AppView.SketchCapture,
			                              new object[] { this,
			                              BinaryPath },
			                              success =>
			                              {
				                              if (success) return;
				                              Parent.ShowAlert(T.CouldNotCaptureImage);
				                              IsWaitingForData = false;
			                              });
		}

		/// <summary>
		/// A name whose file is not on disk yields no answer, so a pending or failed download saves
		/// nothing.
		/// </summary>
		public override IAnswerData GetAnswer()
		{
			StringData answer = null;

			if (_binaryName.HasValue() && AppConfig.FileSystem.FileExists(BinaryPath))
			{
				answer = new StringData(_binaryName);
			}

			return answer;
		}

		public override void RefreshWidget(FormElementStateChange changeFlag = FormElementStateChange.None)
		{
			base.RefreshWidget(changeFlag);

			switch (changeFlag)
			{
				// Uses the same '|' split as Initialise, so "a.png|more" gives "a.png", then
				// schedules the refetch with the parent's saving flag and the 500 ms delay.
				// Changes made by the widget's own saves are skipped while IgnoreDataChange is
				// set.
				case FormElementStateChange.AnswerText:
					if (IgnoreDataChange)
						return;

					_binaryName =
						Model.AnswerText.HasValue() && Model.AnswerText.Contains('|')
							? Model.AnswerText.Split('|')[0]
							: Model.AnswerText;
					_dynamicImageScheduler?.ScheduleOrRunNow(Parent.IsSavingCurrentScreen,
					                                         DYNAMIC_IMAGE_DELAY_MS);
					VView.UpdateUI();
					break;
			}
		}

		/// <summary>
		/// Disposes and clears the scheduler before base cleanup, so a repeated Dispose finds
		/// nothing to release.
		/// </summary>
		public override void Dispose()
		{
			_dynamicImageScheduler?.Dispose();
			_dynamicImageScheduler = null;
			base.Dispose();
		}
	}
}

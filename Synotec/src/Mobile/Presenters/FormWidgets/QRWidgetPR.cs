/*
 * Presents a form question whose text answer is shown as a QR code image. The code is generated on
 * Initialise, and again on a New_QUESTION change through a scheduler built from the parent's
 * background worker. Each image is written to a time-stamped file whose name becomes the stored
 * answer. An empty answer deletes the file and shows a not-found icon. An answer equal to the
 * current file name is left alone while that file exists.
 */
using Synotec.Mobile.Pages.FormWidgets;
using System.IO;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;
using static Synotec.Mobile.UI.VirtualUI;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Mobile.UI;
using ServiceStack.Common;

namespace Synotec.Mobile.Presenters.FormWidgets
{
	public class QRWidgetPR : BinaryWidgetPR<QRVWidget>
    {
        public string qrBackgroundColor;
        public string qrForegroundColor;
        public string Icon { get; set; }

		private BackgroundScheduler _dynamicQrScheduler;
		public QRWidgetPR(FormEntryPrompt model, FormPR parent) : base(model, parent)
		{
			_dynamicQrScheduler = parent.BgWorker.GetScheduler(GenerateQrCode, 500);

			// ?? supplies a white background and a black foreground only when the attribute lookup
			// yields null.
			qrBackgroundColor = Model.FormElement.Attributes["qrBackground"] ?? "#FFFFFF";
			qrForegroundColor = Model.FormElement.Attributes["qrForeground"] ?? "#000000";
		}

        protected override void InitialiseView()
        {
            base.InitialiseView();
			VView.CreateLayout();

			VView.QRImage.Set(size: 1000
                , pathFn: v => BinaryPath
                , visibleFn: v => true
                , isReadOnlyFn: v => IsReadOnly
                , iconFn: v => Icon);

            VView.UpdateUI(false);
		}

        public override void Initialise()
        {
            base.Initialise();
            GenerateQrCode();
        }

        public void GenerateQrCode()
        {
            if (Model.AnswerText.IsNullOrEmpty())
            {
                DeleteBinary();
                Icon = SystemIcon.NotFound.ToString();
                VView.UpdateUI(false);
                return;
            }
            else if (Model.AnswerText == _binaryName && AppConfig.FileSystem.FileExists(BinaryPath))
            {
                return;
            }

            Icon = string.Empty;
            var result = D.GetQrGenerator().GenerateQrCode(Model.AnswerText, qrBackgroundColor, qrForegroundColor);
            // An empty result means no image was produced, so the previous file and answer are
            // kept.
            if (result == string.Empty)
                return;

            // The generated file is resized to the parent's ImgResizeTo before SetBinaryData
            // copies it under a new name.
            D.ResizeImageFile(result, Parent.ImgResizeTo);
			SetBinaryData(result);
		}

		public override void RefreshWidget(NRosa.Core.Model.FormElementStateChange changeFlag)
        {
            base.RefreshWidget(changeFlag);
            if (changeFlag == NRosa.Core.Model.FormElementStateChange.New_QUESTION)
			{
				if (IgnoreDataChange) return;

                // While the parent is saving the current screen, generation runs at once instead
                // of being scheduled, so it is not left pending behind the save.
                _dynamicQrScheduler?.ScheduleOrRunNow(runNow: Parent.IsSavingCurrentScreen);
                VView.UpdateUI(false);
			}
        }

		protected override bool CanClear
        {
			get { return false; }
		}

		public bool ImageVisible
        {
			get { return Model != null && BinaryPath.HasValue(); }
		}

		public bool IsReadOnly
        {
			get { return Model.IsReadOnly; }
		}

		protected override void UpdateBinaryUI() {
            VView.QRImage.UpdateUI(false);
        }

        public override IAnswerData GetAnswer()
        {
            StringData result = null;
            // Returns null when there is no file name or the file is no longer on disk, so a
            // deleted image saves no answer.
            if (_binaryName.HasValue() && AppConfig.FileSystem.FileExists(BinaryPath))
            {
                result = new StringData(_binaryName);
            }
            return result;
		}

		public override void SetBinaryData(string result)
        {
			if (result.HasValue())
			{
				// A file that fails the size check raises an alert and returns before SetFile,
				// leaving the existing file and answer untouched.
				var sizeResult = IsFileTooLarge(result);
				if (sizeResult.Failed)
				{
					Parent.ShowAlert(sizeResult.Message);
					return;
				}
			}

			SetFile(result);
			IsWaitingForData = false;
            // IgnoreDataChange is held true around SaveAnswer so a New_QUESTION refresh raised by
            // this save returns early instead of scheduling another generation.
            IgnoreDataChange = true;
			Parent.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline, false, true, false);
			IgnoreDataChange = false;
			VView.UpdateUI(false);
		}

		protected override void SetFile(string filePath)
		{
			// Any previous file is deleted before a new name is chosen, so this method leaves at
			// most one file per widget.
			if (_binaryName != null)
			{
				DeleteBinary();
			}
			// Copy file
			if (filePath == null)
			{
				_binaryName = null;
			}
			else
			{
				var ext = System.IO.Path.GetExtension(filePath);
				// The name is the current time to the millionth of a second, followed by the
				// source file's extension.
				_binaryName = CoreTime.Now.ToString("yyMMddHHmmssffffff") + ext;
				var newPath = BinaryPath;
				AppConfig.FileSystem.FileCopy(filePath, newPath);
				if (DeleteSourceFile)
					AppConfig.FileSystem.FileDelete(filePath);
				if (CopyToGallery)
					D.CopyToGallery(Parent.Context, BinaryPath);
			}
		}

		public override void Dispose()
		{
			// Disposed and nulled before the base dispose, so the ?. calls in RefreshWidget then
			// do nothing.
			_dynamicQrScheduler?.Dispose();
			_dynamicQrScheduler = null;
			base.Dispose();
		}
	}
}

/*
 * Presents a form question answered with a video file, with capture, choose and play buttons.
 * Capture and choose set IsWaitingForData and navigate to an external screen. They clear the flag
 * and raise an alert when navigation reports failure, and they differ in whether the source file
 * is marked for deletion. Play opens the external player with the stored file path.
 */
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.UI;
using NRosa.Form.Api;
using ServiceStack.Common.Extensions;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    public class VideoWidgetPR : BinaryWidgetPR<VideoVWidget>
    {
        public VideoWidgetPR(FormEntryPrompt model, FormPR parent) : base(model, parent)
        {
            _isModelEnabled = !Model.IsReadOnlyIgnoreForce;
        }

        protected override void InitialiseView()
        {
            base.InitialiseView();
            VView.CreateLayout(DisplayHorizontal);

            // Capture and play are excluded when a web form is configured. Capture and choose are
            // disabled while CanClear is true, and choose is also disabled under ForceCapture.
            VView.CaptureBtn.Set(size: ButtonSize
                , enabledFn: v => !CanClear && !Model.IsReadOnly
                , visibleFn: v => !Model.IsReadOnly
                , excluded: AppConfig.WebForm != null, tapped: CaptureTapped);

            VView.ChooseBtn.Set(size: ButtonSize
                , enabledFn: v => !ForceCapture && !CanClear && !Model.IsReadOnly
                , visibleFn: v => !Model.IsReadOnly
                , tapped: ChooseTapped);

            VView.PlayBtn.Set(size: ButtonSize
                , enabledFn: v => _binaryName.HasValue()
                , visibleFn: v => !Model.IsReadOnlyIgnoreForce
                , excluded: AppConfig.WebForm != null, tapped: PlayTapped);
        }

        public void CaptureTapped()
        {
            IsWaitingForData = true;
            // Capture marks its source file for deletion and ChooseTapped does not, so a chosen
            // video's original stays where it was.
            DeleteSourceFile = true;
            _isCapture = true;

            // Only failure is handled in the callback; on success IsWaitingForData is left set
            // here.
            AppConfig.Navigation.Navigate(AppView.ExtVideoCapture, null, (success) =>
            {
                if (!success)
                {
                    Parent.ShowAlert(VirtualUI.T.CouldNotCaptureVideo);
                    IsWaitingForData = false;
                }
            });
        }

        public void ChooseTapped()
        {
            IsWaitingForData = true;
            DeleteSourceFile = false;
            _isCapture = false;

            AppConfig.Navigation.Navigate(AppView.ExtVideoSelect, null, (success) =>
            {
                if (!success)
                {
                    Parent.ShowAlert(VirtualUI.T.CouldNotChooseVideo);
                    IsWaitingForData = false;
                }
            });
        }

        public void PlayTapped()
        {
            // With no stored file path there is nothing to play, so the tap is ignored.
            if (BinaryPath.IsNullOrEmpty())
                return;

            AppConfig.Navigation.Navigate(AppView.ExtVideoPlay, new object[] { BinaryPath }, (success) =>
            {
                if (!success)
                {
                    Parent.ShowAlert(VirtualUI.T.CouldNotPlayVideo);
                    IsWaitingForData = false;
                }
            });
        }
    }
}

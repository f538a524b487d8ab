/*
 * Presents an audio answer widget that lets the user record new audio, pick an existing audio
 * file, or play back the stored one, each by navigating to an external view. The tap handlers set
 * the waiting and source-deletion flags before navigating. Their navigation callbacks handle only
 * failure, showing an alert and clearing the waiting flag. Button visibility and enablement are
 * lambdas over the read-only state, whether the answer can be cleared, and whether a binary name
 * is stored.
 */
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Pages.FormWidgets;
using static Synotec.Mobile.UI.VirtualUI;
using NRosa.Form.Api;
using ServiceStack.Common.Extensions;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    public class AudioWidgetPR : BinaryWidgetPR<AudioVWidget>
    {
        public AudioWidgetPR(FormEntryPrompt model, FormPR parent)
            : base(model, parent)
        {
            // The enabled flag uses IsReadOnlyIgnoreForce rather than IsReadOnly, the same check
            // that gates the play button below.
            this._isModelEnabled = !this.Model.IsReadOnlyIgnoreForce;
        }

        protected override void InitialiseView()
        {
            base.InitialiseView();

            this.VView.CreateLayout(this.DisplayHorizontal);
			// Record is hidden once an answer can be cleared, so recording and clearing are never
			// offered together; the button is excluded entirely when AppConfig.WebForm is set.
			this.VView.CaptureBtn.Set(visibleFn: v => !this.CanClear && !this.Model.IsReadOnly,
					enabledFn:v => !this.Model.IsReadOnly,
					tapped:this.CaptureTapped,
					size:ButtonSize,
					excluded: AppConfig.WebForm != null);
            // Choose is also hidden when ForceCapture is set, which leaves recording as the only
            // way to supply audio.
            this.VView.ChooseBtn.Set(visibleFn: v => !this.ForceCapture && !this.CanClear && !this.Model.IsReadOnly,
                enabledFn: v => !this.Model.IsReadOnly,
                tapped: this.ChooseTapped,
                size: ButtonSize);
			// Play appears whenever a binary name is stored, even on a read-only question, because
			// its enablement checks IsReadOnlyIgnoreForce instead of IsReadOnly.
			this.VView.PlayBtn.Set(visibleFn: v => SharedUtils.HasValue(this._binaryName),
				enabledFn: v=>!this.Model.IsReadOnlyIgnoreForce,
				tapped: this.PlayTapped,
				size: ButtonSize,
				excluded: AppConfig.WebForm != null);
        }

        /// <summary>
        /// Horizontal layouts get the shorter Stop label, and vertical layouts get the fuller
        /// wording; PlayStop_Text follows the same rule.
        /// </summary>
        public string CaptureStop_Text
        {
            get { return !this.DisplayHorizontal ? T.StopRecording : T.Stop; }
        }

        public string PlayStop_Text
        {
            get { return !this.DisplayHorizontal ? T.StopPlaying : T.Stop; }
        }

        public void CaptureTapped()
        {
            this.IsWaitingForData = true;
            // A fresh recording is flagged for source deletion, while ChooseTapped clears that
            // flag for a file the user picked.
            this.DeleteSourceFile = true;
            AppConfig.Navigation.Navigate(AppView.ExtAudioCapture, null, success =>
            {
                if (!success)
                {
                    this.Parent.ShowAlert(T.CouldNotCaptureAudio);
                    this.IsWaitingForData = false;
                }
            });
        }

        public void ChooseTapped()
        {
            this.IsWaitingForData = true;
            this.DeleteSourceFile = false;
            AppConfig.Navigation.Navigate(AppView.ExtAudioSelect, null, success =>
            {
                if (!success)
                {
                    this.Parent.ShowAlert(T.CouldNotChooseAudio);
                    this.IsWaitingForData = false;
                }
            });
        }

        public void PlayTapped()
        {
	        // With no stored path there is nothing to play, so it returns before navigating.
	        if (this.BinaryPath.IsNullOrEmpty()) return;
            AppConfig.Navigation.Navigate(AppView.ExtAudioPlay, new object[] { this.BinaryPath } , success =>
            {
                if (!success)
                {
                    this.Parent.ShowAlert(T.CouldNotPlayAudio);
					this.IsWaitingForData = false;
                }
            });
        }
    }
}

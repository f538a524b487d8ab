/*
 * Backs an audio question: the capture, choose and play buttons each navigate to an external audio
 * view. Storing the file, clearing it and saving the answer are inherited from BinaryWidgetVM.
 * Capture and choose set IsWaitingForData and DeleteSourceFile before navigating. Their callbacks
 * only handle failure, by resetting the wait flag and showing an alert, so on success the flag
 * stays set until the base SetBinaryData stores the file. Button visibility is computed from the
 * stored file name and the read-only state, so each override that can change either one re-raises
 * the three visibility properties.
 */
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.UI;
using NRosa.Core.Model;
using NRosa.Form.Api;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
	public class AudioWidgetVM : BinaryWidgetVM
	{
		#region Binding properties

		/// <summary>
		/// Capture and Choose hide once a file is stored (Clear_Visible true), so the user must
		/// clear before replacing; Choose also hides when the element forces capture.
		/// </summary>
		public bool Capture_Visible => !Clear_Visible && !Model.IsReadOnly;
		public bool Capture_Enabled => !Model.IsReadOnly;
		public string Capture_Text => DisplayHorizontal ? AppStrings.Current.Capture : AppStrings.Current.CaptureAudio;
		public string CaptureStop_Text => DisplayHorizontal ? AppStrings.Current.Stop : AppStrings.Current.StopRecording;
		public DelegateCommand Capture_Command { get; private set; }
		public string Choose_Text => DisplayHorizontal ? AppStrings.Current.Choose : AppStrings.Current.ChooseSound;
		public bool Choose_Visible => !ForceCapture && !Clear_Visible && !Model.IsReadOnly;
		public bool Choose_Enabled => !Model.IsReadOnly;
		public DelegateCommand Choose_Command { get; private set; }
		public bool Play_Visible => !string.IsNullOrEmpty(_binaryName);
		public bool Play_Enabled => !Model.IsReadOnlyIgnoreForce;
		public string Play_Text => DisplayHorizontal ? AppStrings.Current.Play : AppStrings.Current.PlayAudio;
		public string PlayStop_Text => DisplayHorizontal ? AppStrings.Current.Stop : AppStrings.Current.StopPlaying;
		public DelegateCommand Play_Command { get; private set; }
		#endregion

		public AudioWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent)
		{
			Capture_Command = new DelegateCommand(Capture_Execute);
			Choose_Command = new DelegateCommand(Choose_Execute);
			Play_Command = new DelegateCommand(Play_Execute);
			// The widget's own read-only flag uses the IgnoreForce variant, while the capture and
			// choose buttons check Model.IsReadOnly.
			IsReadOnly = model.IsReadOnlyIgnoreForce;
		}

		#region Action handlers

		public override void ClearAnswer()
		{
			base.ClearAnswer();
			RaisePropertyChanged("Capture_Visible");
			RaisePropertyChanged("Choose_Visible");
			RaisePropertyChanged("Play_Visible");
		}

		public override void SetBinaryData(string result)
		{
			base.SetBinaryData(result);
			RaisePropertyChanged("Capture_Visible");
			RaisePropertyChanged("Choose_Visible");
			RaisePropertyChanged("Play_Visible");
		}

		public override void RefreshWidget(FormElementStateChange changeFlag)
		{
			base.RefreshWidget(changeFlag);
			if (changeFlag == FormElementStateChange.Enabled)
			{
				RaisePropertyChanged("Capture_Visible");
				RaisePropertyChanged("Choose_Visible");
				RaisePropertyChanged("Play_Visible");
			}
		}

		public void Capture_Execute(object parameter)
		{
			IsWaitingForData = true;
			// A recording is a temporary file, so SetFile deletes the source after copying it; a
			// chosen file (Choose_Execute) is kept.
			DeleteSourceFile = true;
			AppConfig.Navigation.Navigate(
				AppView.ExtAudioCapture,
				null,
				success =>
				{
					if (!success)
					{
						SetAlert(AppStrings.Current.CouldNotCaptureAudio);
						IsWaitingForData = false;
					}
				});
		}

		public void Choose_Execute(object parameter)
		{
			IsWaitingForData = true;
			DeleteSourceFile = false;
			AppConfig.Navigation.Navigate(
				AppView.ExtAudioSelect,
				null,
				success =>
				{
					if (!success)
					{
						SetAlert(AppStrings.Current.CouldNotChooseAudio);
						IsWaitingForData = false;
					}
				});
		}

		public void Play_Execute(object parameter)
		{
			// Nothing to play when no file is stored, since BinaryPath is null then.
			if (BinaryPath.HasValue() == false)
			{
				return;
			}

			// Play leaves IsWaitingForData alone because it returns no data to the widget.
			AppConfig.Navigation.Navigate(
				AppView.ExtAudioPlay,
				new object[] {BinaryPath},
				success =>
				{
					if (!success)
					{
						SetAlert(AppStrings.Current.CouldNotPlayAudio);
					}
				});
		}
		#endregion
	}
}

/*
 * Handles a video question: recording a new video, picking an existing one, and playing back the
 * stored file, each through a separate view reached by navigation. Capture sets DeleteSourceFile
 * to true and Choose sets it to false. Both set the waiting flag, and on a failed navigation they
 * show an alert and clear it. Capture and Choose are shown only while Clear_Visible is false and
 * the model is editable. Play is shown once a binary name exists. Each answer change, and each
 * Enabled refresh, re-raises all three visibility properties.
 */
using NRosa.Common;
using NRosa.Form.Api;
using NRosa.Core.Services;
using NRosa.Core.Model.Data;
using Synotec.Common;
using Synotec.Common.Data.Forms;
using Synotec.Common.Utils;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
	public class VideoWidgetVM : BinaryWidgetVM
	{
		public VideoWidgetVM(FormEntryPrompt model, FormVM parent)
			: base(model, parent)
		{
			Capture_Command = new UI.DelegateCommand(Capture_Execute);
			Choose_Command = new UI.DelegateCommand(Choose_Execute);
			Play_Command = new UI.DelegateCommand(Play_Execute);
			// Read-only state comes from IsReadOnlyIgnoreForce, unlike most buttons, which check
			// Model.IsReadOnly.
			IsReadOnly = model.IsReadOnlyIgnoreForce;
		}

		#region Properties/Buttons

		public bool Capture_Visible
		{
			get { return !Clear_Visible && ! Model.IsReadOnly; }
		}

		public bool Capture_Enabled
		{
			get { return !Model.IsReadOnly; }
		}

		public string Capture_Text
		{
			// When DisplayHorizontal is true, the Capture string is used instead of CaptureVideo;
			// the Choose and Play labels follow the same pattern.
			get { return DisplayHorizontal ? AppStrings.Current.Capture : AppStrings.Current.CaptureVideo; }
		}

		public Synotec.Mobile.UI.DelegateCommand Capture_Command { get; private set; }

		public string Choose_Text
		{
			get { return DisplayHorizontal ? AppStrings.Current.Choose : AppStrings.Current.ChooseVideo; }
		}

		public bool Choose_Visible
		{
			// ForceCapture hides Choose, leaving Capture as the only way to supply a video.
			get { return !ForceCapture && !Clear_Visible && !Model.IsReadOnly; }
		}


		public bool Choose_Enabled
		{
			get { return !Model.IsReadOnly; }
		}

		public Synotec.Mobile.UI.DelegateCommand Choose_Command { get; private set; }

		/// <summary>
		/// Depends only on a stored binary name, not on read-only state.
		/// </summary>
		public bool Play_Visible
		{
			get { return (!string.IsNullOrEmpty(_binaryName)); }
		}

		public bool Play_Enabled
		{
			// Uses IsReadOnlyIgnoreForce, while the Capture and Choose buttons use IsReadOnly.
			get { return (!Model.IsReadOnlyIgnoreForce); }
		}

		public string Play_Text
		{
			get { return DisplayHorizontal ? AppStrings.Current.Play : AppStrings.Current.PlayVideo; }
		}

		public Synotec.Mobile.UI.DelegateCommand Play_Command { get; private set; }

		#endregion

		#region Overridden Methods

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

		public override void RefreshWidget(NRosa.Core.Model.FormElementStateChange changeFlag)
		{
			base.RefreshWidget(changeFlag);

			if (changeFlag == NRosa.Core.Model.FormElementStateChange.Enabled)
			{
				RaisePropertyChanged("Capture_Visible");
				RaisePropertyChanged("Choose_Visible");
				RaisePropertyChanged("Play_Visible");
			}
		}

		#endregion

		#region Commands 

		/// <summary>
		/// The waiting flag stays set after a successful navigation, until the captured data
		/// arrives.
		/// </summary>
		public void Capture_Execute(object parameter)
		{
			IsWaitingForData = true;
			DeleteSourceFile = true;
			_isCapture = true;

			AppConfig.Navigation.Navigate(Abstraction.AppView.ExtVideoCapture, null, success =>
			{
				if (! success)
				{
					SetAlert(AppStrings.Current.CouldNotCaptureVideo, true);
					IsWaitingForData = false;
				}
			});
		}

		public void Choose_Execute(object parameter)
		{
			IsWaitingForData = true;
			DeleteSourceFile = false;
			_isCapture = false;

			AppConfig.Navigation.Navigate(Abstraction.AppView.ExtVideoSelect, null, success =>
			{
				if (! success)
				{
					SetAlert(AppStrings.Current.CouldNotChooseVideo, true);
					IsWaitingForData = false;
				}
			});
		}

		/// <summary>
		/// Does nothing without a stored path, and does not set the waiting flag. A failed
		/// navigation only shows an alert.
		/// </summary>
		public void Play_Execute(object parameter)
		{
			if (! BinaryPath.HasValue())
				return;

			AppConfig.Navigation.Navigate(Abstraction.AppView.ExtVideoPlay, new object[] { BinaryPath }, success =>
			{
				if (! success)
				{
					SetAlert(AppStrings.Current.CouldNotPlayVideo, true);
				}
			});
		}

		#endregion
	}
}

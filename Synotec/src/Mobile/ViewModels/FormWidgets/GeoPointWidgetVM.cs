/*
 * Location widget that stores a position and an optional street address together as one serialized
 * answer string. Positions come from a GPS capture, from a map screen shared with neighbouring
 * location widgets, or from parsing the model's answer text; an address comes from reverse
 * geocoding the current position. The capture and geocode callbacks, SetBinaryData and
 * SetAddressData each end in one save path that updates Position and Address, rebuilds the display
 * text, saves the answer with IgnoreDataChange set and re-raises the button visibility properties,
 * which depend on whether a value is present.
 */
using System;
using System.Collections.Generic;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Mobile.UI;
using Synotec.Mobile.Abstraction;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
	public class GeoPointWidgetVM : BinaryWidgetVM
	{
		public GeoPointWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent)
		{
			GetGPSLocation_Command = new DelegateCommand(GetGPSLocation_Execute);
			GetMapLocation_Command = new DelegateCommand(GetMapLocation_Execute);
			LocationDisplay_Command = new DelegateCommand(LocationDisplay_Execute);
			FindAddress_Command = new DelegateCommand(FindAddress_Execute);
			IsWaitingForData = false;
			Position = GeoUtils.ToGeoPosition(Model.AnswerText);
			Address = GeoUtils.ToGeoAddress(Model.AnswerText);
			SetDisplayText();

			// MapsEnabled is only switched on when the appearance hint asks for maps and the
			// device has both an internet connection and map support; otherwise it stays false.
			if (Model.AppearanceHint != null && Model.AppearanceHint.Contains("maps"))
				MapsEnabled = AppConfig.DeviceInfo.HasInternetConn(ParentVM.Context) && AppConfig.Geo.HasMaps;
		}

		public bool MapsEnabled { get; set; }

		public GeoPosition Position { get; set; }

		public GeoAddress Address { get; set; }

		private void SetDisplayText()
		{
			// The address is added after a blank line only when addresses are enabled, not hidden
			// and present; both properties are raised because visibility is derived from the text.
			LocationDisplay_Text = Position != null ? Position.GetDisplayText(AppConfig.DeviceInfo.IsWide, AppConfig.Provider.MeasurementType, false) : string.Empty;
			if (AddressEnabled && HideAddress == false && Address != null)
				LocationDisplay_Text += "\n\n" + Address.GetDisplayText(AppConfig.DeviceInfo.IsWide);
			RaisePropertyChanged("LocationDisplay_Text");
			RaisePropertyChanged("LocationDisplay_Visible");
		}

		public override bool DisplayHorizontal { get { return base.DisplayHorizontal || (Model.AppearanceHint != null && Model.AppearanceHint.Contains("list")); } }

		public override bool Clear_Visible { get { return Model.IsReadOnly == false && LocationDisplay_Visible; } }

		public int Accuracy
		{
			get
			{
				// Defaults to 10 when the attribute is absent; TryParse overwrites the value, so
				// text that does not parse yields 0.
				var value = 10;
				if (Model.FormElement.Attributes.ContainsKey("accuracy"))
					int.TryParse(Model.FormElement.Attributes["accuracy"], out value);
				return value;
			}
		}

		public bool AddressEnabled
		{
			// Any non-empty value turns the option on, as for the two flags below.
			get { return Model.FormElement.Attributes.ContainsKey("addressEnabled") && string.IsNullOrEmpty(Model.FormElement.Attributes["addressEnabled"]) == false; }
		}

		public bool FastAcquisition
		{
			get { return Model.FormElement.Attributes.ContainsKey("fastAcquisition") && string.IsNullOrEmpty(Model.FormElement.Attributes["fastAcquisition"]) == false; }
		}

		public bool HideAddress
		{
			get { return Model.FormElement.Attributes.ContainsKey("hideAddress") && string.IsNullOrEmpty(Model.FormElement.Attributes["hideAddress"]) == false; }
		}

		public GeoMapType MapType => Model.FormElement.GetAttributeValueEnum("kind", GeoMapType.Standard);

		public bool LocationDisplay_Visible { get { return string.IsNullOrEmpty(LocationDisplay_Text) == false; } }

		public string LocationDisplay_Text { get; set; }

		public DelegateCommand LocationDisplay_Command { get; protected set; }

		public void LocationDisplay_Execute(object parameter)
		{
			// In maps mode, tapping the location reopens map capture; otherwise an existing
			// position is shown on a read-only map titled with the question and help text.
			if (MapsEnabled)
				GetMapLocation_Execute(null);
			else if (Position != null)
			{
				Position.Title = QuestionText_Text;
				Position.Subtitle = HelpText_Text;
				AppConfig.Navigation.Navigate(AppView.MapDisplay, new object[] { new List<GeoPosition> { Position }, QuestionText_Text, false, MapType });
			}
		}

		public bool GetMapLocation_Visible { get { return MapsEnabled && Clear_Visible == false && Model.IsReadOnly == false; } }

		public DelegateCommand GetMapLocation_Command { get; protected set; }

		public string GetMapLocation_Text { get { return DisplayHorizontal ? AppStrings.Current.Map : AppStrings.Current.GetMapLocation; } }

		public void GetMapLocation_Execute(object parameter)
		{
			// Collects the unbroken run of location widgets around this one so the map screen can
			// edit them together, e.g. widgets [text, geo, geo(this), geo, date] give indices 1 to
			// 3 and position 1.
			var locations = new List<GeoPointWidgetVM>();
			var ourIndex = ParentVM.CurrentWidgets.IndexOf(this);
			var lowerIndex = ourIndex;
			if (ourIndex > 0)
			{
				for (int index = ourIndex - 1; index >= 0; index--)
				{
					if ((ParentVM.CurrentWidgets[index] is GeoPointWidgetVM) == false)
						break;
					lowerIndex = index;
				}
			}
			var upperIndex = ourIndex;
			if (ourIndex < ParentVM.CurrentWidgets.Count - 1)
			{
				for (int index = ourIndex + 1; index < ParentVM.CurrentWidgets.Count; index++)
				{
					if ((ParentVM.CurrentWidgets[index] is GeoPointWidgetVM) == false)
						break;
					upperIndex = index;
				}
			}
			for (int index = lowerIndex; index <= upperIndex; index++)
				locations.Add(ParentVM.CurrentWidgets[index] as GeoPointWidgetVM);
			var position = locations.IndexOf(this);
			AppConfig.Navigation.Navigate(AppView.MapCapture, new object[] { locations, position, MapType });
		}

		public DelegateCommand GetGPSLocation_Command { get; protected set; }

		public string GetGPSLocation_Text { get { return DisplayHorizontal ? AppStrings.Current.GPS : AppStrings.Current.GetGPSLocation; } }

		public bool GetGPSLocation_Visible { get { return Clear_Visible == false && Model.IsReadOnly == false; } }

		public void GetGPSLocation_Execute(object parameter)
		{
			if (AppConfig.Geo.HasGPS == false)
			{
				ParentVM.SetAlert(AppStrings.Current.EnableGPS, true);
				return;
			}
			// The busy indicator stays on until HandleLocationCaptured runs; Accuracy and
			// FastAcquisition shape the capture request.
			IsWaitingForData = true;
			ParentVM.SetBusy(true, AppStrings.Current.CapturingGPS, false);
			AppConfig.Geo.CaptureLocation(HandleLocationCaptured, 30, Accuracy, !FastAcquisition, true, FastAcquisition);
		}

		private void HandleLocationCaptured(GeoPosition position)
		{
			if (ParentVM == null)
				return;
			ParentVM.SetBusy(false, string.Empty, false);
			IsWaitingForData = false;
			// A failed capture clears any stored position and address before alerting.
			if (position == null)
			{
				SetBinaryData(null);
				SetAlert(AppStrings.Current.GPSError, true);
				return;
			}
			var value = position.ToDataString();
			SetBinaryData(value);
		}

		public DelegateCommand FindAddress_Command { get; protected set; }

		public string FindAddress_Text { get { return AppStrings.Current.FindAddress; } }

		/// <summary>
		/// Offered only once a position exists and no address has been found yet.
		/// </summary>
		public bool FindAddress_Visible { get { return AddressEnabled && Position != null && Address == null && Model.IsReadOnly == false; } }

		public void FindAddress_Execute(object parameter)
		{
			if (Position == null)
				return;
			IsWaitingForData = true;
			ParentVM.SetBusy(true, AppStrings.Current.FindingAddress, false);
			AppConfig.Geo.ReverseGeocode(ParentVM.Context, Position, HandleReverseGeocode);
		}

		public void HandleReverseGeocode(GeoAddress result)
		{
			if (ParentVM == null)
				return;
			ParentVM.SetBusy(false, string.Empty, false);
			IsWaitingForData = false;
			if (result == null)
			{
				SetAddressData(null);
				SetAlert(AppStrings.Current.FindAddressFail, true);
				return;
			}
			SetAddressData(result);
		}

		public override void ClearAnswer()
		{
			// Both values are cleared before base.ClearAnswer, and the display and button
			// visibility are refreshed after it.
			Position = null;
			Address = null;
			base.ClearAnswer();
			SetDisplayText();
			RaisePropertyChanged("Clear_Visible");
			RaisePropertyChanged("GetMapLocation_Visible");
			RaisePropertyChanged("GetGPSLocation_Visible");
			RaisePropertyChanged("FindAddress_Visible");
		}

		public override IAnswerData GetAnswer()
		{
			if (Position == null)
				return null;
			// The address may be null; without a position there is no answer at all.
			return new GeoPointData(Position, Address);
		}

		public override void SetBinaryData(string result)
		{
			IsWaitingForData = false;
			Position = GeoUtils.ToGeoPosition(result);
			Address = GeoUtils.ToGeoAddress(result);
			SetDisplayText();
			// Position and address are parsed from the same string; saving under IgnoreDataChange
			// keeps the resulting refresh from calling back into this method.
			IgnoreDataChange = true;
			ParentVM.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline, false, true);
			IgnoreDataChange = false;
			RaisePropertyChanged("GetMapLocation_Visible");
			RaisePropertyChanged("GetGPSLocation_Visible");
			RaisePropertyChanged("Clear_Visible");
			RaisePropertyChanged("FindAddress_Visible");
		}

		public void SetAddressData(GeoAddress result)
		{
			IsWaitingForData = false;
			// The current position is kept and only the address is replaced before saving.
			Address = result;
			SetDisplayText();
			IgnoreDataChange = true;
			ParentVM.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline, false, true);
			IgnoreDataChange = false;
			RaisePropertyChanged("GetMapLocation_Visible");
			RaisePropertyChanged("GetGPSLocation_Visible");
			RaisePropertyChanged("Clear_Visible");
			RaisePropertyChanged("FindAddress_Visible");
		}

		public override void RefreshWidget(FormElementStateChange changeFlag)
		{
			base.RefreshWidget(changeFlag);
			// Visibility depends on IsReadOnly, so it is re-raised when the enabled state changes;
			// a data change reparses the model's answer text through SetBinaryData.
			if (changeFlag == FormElementStateChange.Enabled)
			{
				RaisePropertyChanged("GetMapLocation_Visible");
				RaisePropertyChanged("GetGPSLocation_Visible");
				RaisePropertyChanged("Clear_Visible");
				RaisePropertyChanged("FindAddress_Visible");
			}
			else if (changeFlag == FormElementStateChange.DataChange)
				SetBinaryData(Model.AnswerText);
		}
	}
}

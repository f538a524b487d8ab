/*
 * Presents a form question that captures a geographic point, optionally with a reverse-geocoded
 * address. The stored answer text is parsed into Position and Address when the presenter is built.
 * Each capture path (the GPS callback, the reverse-geocode callback and a value-change refresh)
 * sets those properties, rebuilds the display text, saves the answer through the parent form and
 * updates the view. The view's controls read this state through predicates, so their behaviour
 * follows CanClear, MapsEnabled and whether a position or address exists. Map taps open either a
 * capture screen covering neighbouring geo widgets or a display-only map.
 */
using System;
using System.Collections.Generic;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.UI;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;

namespace Synotec.Mobile.Presenters.FormWidgets
{
	/// <summary>
	/// Geo point widget presenter.
	/// </summary>
	public class GeoPointWidgetPR : BinaryWidgetPR<Synotec.Mobile.Pages.FormWidgets.GeoPointVWidget>
	{
		/// <summary>
		/// Built only by SetDisplayText and empty when there is no position; CanClear is driven by
		/// this text, not by Position itself.
		/// </summary>
		string _locationDisplayText;

		protected override bool DisplayHorizontal
		{
			// The "list" check is a plain substring test on the appearance hint.
			get { return (base.DisplayHorizontal || (Model.AppearanceHint != null && Model.AppearanceHint.Contains("list"))); }
		}

		protected override bool CanClear
		{
			get { return !Model.IsReadOnly && _locationDisplayText.HasValue(); }
		}

		#region ==========  Properties  ==========

		public bool MapsEnabled { get; set; }

		public GeoPosition Position { get; set; }

		public GeoAddress Address { get; set; }

		private int Accuracy
		{
			get
			{
				// Defaults to 10 when the attribute is absent, but int.TryParse writes 0 into
				// accuracy when the attribute is present and not an integer.
				int accuracy = 10;
				if (Model.FormElement.Attributes.ContainsKey("accuracy"))
				{
					int.TryParse(Model.FormElement.Attributes["accuracy"], out accuracy);
				}
				return accuracy;
			}
		}

		private string OverlayGeo
		{
			get { return Model.FormElement.GetAttributeValue("overlayGeo"); }
		}

		private bool AddressEnabled
		{
			// The attribute text is not read as a boolean; any value that passes HasValue turns
			// the feature on.
			get { return (Model.FormElement.Attributes.ContainsKey("addressEnabled") && Model.FormElement.Attributes["addressEnabled"].HasValue()); }
		}

		private bool HideAddress
		{
			get { return (Model.FormElement.Attributes.ContainsKey("hideAddress") && Model.FormElement.Attributes["hideAddress"].HasValue()); }
		}

		// Matching ignores case; a missing "kind", or one that names no GeoMapType member, gives
		// the standard map.
		private GeoMapType MapType => Model.FormElement.GetAttributeValueEnum("kind", GeoMapType.Standard);

		private string MapTileSourceUrl
		{
			get
			{
				// A tile source applies only to custom maps; for those, an empty attribute falls
				// back to the app-wide maps URL.
				if (MapType != GeoMapType.Custom)
				{
					return null;
				}
				string sourceUrl = Model.FormElement.GetAttributeValue("mapTileSourceUrl");
				return sourceUrl.HasValue() ? sourceUrl : AppConfig.Provider.GlobalAppMapsUrl;
			}
		}

		#endregion

		#region ==========  Init  ==========

		public GeoPointWidgetPR(FormEntryPrompt model, FormPR parent) : base(model, parent)
		{
			// Position, Address and then the display text must be set here in this order, because
			// CanClear and the view predicates read the display text.
			_binaryName = null;
			IsWaitingForData = false;
			Position = Model.AnswerText.ToGeoPosition();
			Address = Model.AnswerText.ToGeoAddress();
			SetDisplayText();

			// Determine if maps are usable.
			if (Model.AppearanceHint != null && Model.AppearanceHint.Contains("maps"))
			{
				// Connectivity is checked once, at construction; it is not rechecked later.
				// Without the "maps" hint, MapsEnabled keeps its default of false.
				MapsEnabled = (VirtualUI.D.HasInternetConn(Parent.Context) && AppConfig.Geo.HasMaps);
			}
		}

		protected override void InitialiseView()
		{
			base.InitialiseView();

			VView.CreateLayout(DisplayHorizontal);

			// Both capture buttons depend on !CanClear, so they stop applying once a location is
			// shown and come back after ClearAnswer.
			VView.GPSBtn.Set(null, null, null, null, ButtonSize, null, null, v => !CanClear && !Model.IsReadOnly, v => !Model.IsReadOnly, null, null, GPSTapped);
			VView.MapBtn.Set(null, null, null, null, ButtonSize, null, null, v => MapsEnabled && !CanClear && !Model.IsReadOnly, v => !Model.IsReadOnly, null, null, MapTapped);
			VView.LocationDisplay.Set(null, null, null, null, null, null, v => _locationDisplayText, null, v => !string.IsNullOrEmpty(_locationDisplayText), null, null, null, null, LocationDisplayTapped, null);
			// Finding an address needs the feature enabled, a captured position and no address
			// yet.
			VView.AddressBtn.Set(null, null, null, null, null, null, null, v => AddressEnabled && Position != null && Address == null && !Model.IsReadOnly, v => !Model.IsReadOnly, null, null, AddressTapped);
		}
		#endregion

		#region ==========  Methods  ==========

		private void SetDisplayText()
		{
			// With an address shown, the text is the position text, a blank line, then the address
			// text.
			this._locationDisplayText = (Position != null) ? Position.GetDisplayText(VirtualUI.D.IsWide, VirtualUI.P.MeasurementType) : string.Empty;
			if (AddressEnabled && !HideAddress && Address != null)
			{
				this._locationDisplayText += "\n\n" + Address.GetDisplayText(VirtualUI.D.IsWide);
			}
		}

		/// <summary>
		/// Triggered when the user taps on the location display. Can trigger map view.
		/// </summary>
		private void LocationDisplayTapped()
		{
			// With maps enabled, the tap opens capture. Otherwise, it opens a read-only map of
			// this single point, labelled with the widget's title and help text.
			if (this.MapsEnabled)
			{
				MapTapped();
				return;
			}

			if (this.Position == null)
			{
				return;
			}
			Position.Title = VView.TitleText.Text;
			Position.Subtitle = VView.HelpText.Text;

			var geoList = new List<GeoPosition>
			{
				Position
			};

			AppConfig.Navigation.Navigate(AppView.MapDisplay, new object[] { geoList, VView.TitleText.Text, false, MapType, MapTileSourceUrl, MappingUtils.EvaluateOverlayGeo(OverlayGeo, Model.EvalFormula) }, null);
		}

		private void MapTapped()
		{
			var geoList = new List<GeoPointWidgetPR>();

			// Collects the unbroken run of geo widgets around this one. For [Text, GeoA,
			// GeoB(this), GeoC, Text], start is 1 and end is 3, so geoList is [A, B, C] and
			// indexOfThis is 1.
			int currentPosition = Parent.CurrentWidgets.IndexOf(this);
			int start = currentPosition;
			if (currentPosition > 0)
			{
				for (int i = currentPosition - 1; i >= 0; i--)
				{
					if (!(Parent.CurrentWidgets[i] is GeoPointWidgetPR))
					{
						break;
					}
					start = i;
				}
			}
			int end = currentPosition;
			if (currentPosition < Parent.CurrentWidgets.Count - 1)
			{
				for (int i = currentPosition + 1; i < Parent.CurrentWidgets.Count; i++)
				{
					if (!(Parent.CurrentWidgets[i] is GeoPointWidgetPR))
					{
						break;
					}
					end = i;
				}
			}
			for (int i = start; i <= end; i++)
			{
				geoList.Add((GeoPointWidgetPR)Parent.CurrentWidgets[i]);
			}
			int indexOfThis = geoList.IndexOf(this);

			AppConfig.Navigation.Navigate(AppView.MapCapture, new object[] { geoList, indexOfThis, MapType, MapTileSourceUrl, MappingUtils.EvaluateOverlayGeo(OverlayGeo, Model.EvalFormula) }, null);
		}

		private void GPSTapped()
		{
			if (!AppConfig.Geo.HasGPS)
			{
				Parent.ShowAlert(VirtualUI.T.EnableGPS);
				return;
			}
			// The waiting flag and busy state are set before the asynchronous capture;
			// HandleLocationCaptured clears both.
			IsWaitingForData = true;
			Parent.SetBusy(true, VirtualUI.T.CapturingGPS, false, false, 0);
			AppConfig.Geo.CaptureLocation(HandleLocationCaptured, 30, Accuracy);
		}

		private void HandleLocationCaptured(GeoPosition position)
		{
			// Every step below goes through Parent, so the callback does nothing without one.
			if (Parent == null)
			{
				return;
			}
			IsWaitingForData = false;
			if (position == null)
			{
				// A failed capture also clears any previously stored point.
				SetBinaryData(null);
				Parent.SetBusy(false, string.Empty);
				Parent.ShowAlert(VirtualUI.T.GPSError);
				return;
			}
			// The position is serialised and passed through SetBinaryData, which parses it back
			// and saves it.
			string answer = position.ToDataString();
			SetBinaryData(answer);
			Parent.SetBusy(false, string.Empty);
		}

		private void HandleReverseGeocode(GeoAddress result)
		{
			if (Parent == null)
			{
				return;
			}
			Parent.SetBusy(false, string.Empty);
			IsWaitingForData = false;

			if (result == null)
			{
				// A failed lookup clears only the address; the captured position is kept.
				SetAddressData(null);
				Parent.ShowAlert(VirtualUI.T.FindAddressFail);
				return;
			}
			else
			{
				SetAddressData(result);
			}
		}

		private void AddressTapped()
		{
			if (Position == null)
			{
				return;
			}

			IsWaitingForData = true;
			Parent.SetBusy(true, VirtualUI.T.FindingAddress);
			AppConfig.Geo.ReverseGeocode(Parent.Context, Position, HandleReverseGeocode);
		}

		private void SetAddressData(GeoAddress result)
		{
			IsWaitingForData = false;
			Address = result;
			SetDisplayText();
			// IgnoreDataChange is true only while this widget's own SaveAnswer call runs.
			IgnoreDataChange = true;
			Parent.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline);
			IgnoreDataChange = false;
			VView.UpdateUI();
		}

		public override void ClearAnswer()
		{
			// The fields are cleared before the base call, so CanClear is already false by then.
			Position = null;
			Address = null;
			SetDisplayText();
			base.ClearAnswer();
		}

		public override IAnswerData GetAnswer()
		{
			// An address alone is never saved; with no position, the answer is null.
			if (Position == null)
			{
				return null;
			}
			return new GeoPointData(Position, Address);
		}

		public override void SetBinaryData(string result)
		{
			IsWaitingForData = false;
			// Both values are parsed from the same string, so an address is kept only if the
			// string carries one.
			Position = result.ToGeoPosition();
			Address = result.ToGeoAddress();
			SetDisplayText();
			IgnoreDataChange = true;
			Parent.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline);
			IgnoreDataChange = false;
			VView.UpdateUI();
		}

		public override void RefreshWidget(FormElementStateChange changeFlag)
		{
			base.RefreshWidget(changeFlag);
			// Only value changes re-read AnswerText; other state changes leave Position and
			// Address as they are.
			if (changeFlag == FormElementStateChange.VALUE_CHANGE)
			{
				SetBinaryData(Model.AnswerText);
			}
		}
		#endregion
	}
}

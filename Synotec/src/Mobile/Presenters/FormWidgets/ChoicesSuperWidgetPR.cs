/*
 * Runs a select question as one of three layouts and keeps the on-screen choices in step with the
 * saved answer. The layouts are a drop-down picker, a set of option buttons or checkboxes, and a
 * search box over a checkbox list with an optional scan button. Construction reads the form
 * element's attributes and loads any existing answer into _selectedChoices; InitialiseView then
 * builds the layout and runs FilterChoices, which fills FilteredChoices and hands it to
 * UpdateChoicesUI. Taps reach ItemSelected, which toggles _selectedChoices and schedules
 * SaveAnswer on the parent's background worker. RefreshWidget reacts to filter, value and
 * visibility changes. Most methods pick their branch by which named control (DropDown, OptionBtns,
 * SearchBox, ChoiceList) currently exists on the view.
 */
namespace Synotec.Mobile.Presenters.FormWidgets;

using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.UI;
using Synotec.Mobile.Workers;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Data.Helper;
using NRosa.Form.Api;
using ServiceStack.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

public class ChoicesSuperWidgetPR : FormWidgetPresenter<ChoiceVWidget>, IGetsExternalData
{
	/// <summary>
	/// Used as the default threshold when the form gives none, and as the cap on search matches
	/// shown at once.
	/// </summary>
	const int MAX_RESULTS_DISPLAY = 25;
	/// <summary>
	/// Delay applied after typing in the search box before refiltering, and the save delay for
	/// multi-select taps.
	/// </summary>
	public const int FILTER_DELAY_MS = 500;

	public ChoicesSuperWidgetPR(FormEntryPrompt model, FormPR parent)
		: base(model, parent)
	{
		// Must exist before ApplyAnswer, because ClearSelected looks choices up with
		// FilteredChoices.IndexOf.
		FilteredChoices = new();

		// While this flag is set, RefreshWidget returns at once, so changes raised while the
		// stored answer is loaded do not trigger clearing or refiltering.
		_isLoadingAnswer = true;
		ApplyAnswer();
		_isLoadingAnswer = false;

		// A threshold of 0, or a choice count above it, makes CreateView use the search layout
		// regardless of appearance hints.
		_threshold = Model.FormElement.GetAttributeValueInt("acthreshold", MAX_RESULTS_DISPLAY);
		// Lower-cased here; FilterChoices inserts the typed search into it and compiles it
		// case-insensitively.
		_optionalSearchRegex = Model.FormElement.GetAttributeValue("acregex")?.ToLower();
		_canBarcode = Model.FormElement.GetAttributeValueBool("canbarcode");
		_autoSelectSingle = Model.FormElement.GetAttributeValueBool("autoSelectSingle");
		if (Model.FormElement.Attributes.ContainsKey("optionColors"))
		{
			// Colors are matched by position in FilteredChoices. For example, "red|blue" colors
			// the first selected button red and the second blue; a third button falls back to the
			// default green.
			OptionColors = Model.FormElement.Attributes["optionColors"].Split('|');
		}
		if (Model.FormElement.Attributes.ContainsKey("optionBg"))
		{
			OptionBg = Model.FormElement.Attributes["optionBg"];
		}

		// When the widget gives no sortOrder, the None default lets FilterChoices fall through to
		// the data source's own sort order.
		SortOrder = Model.FormElement.FromJsonAttribute<RowSortOrder>("sortOrder", new RowSortOrder()
		{
			Type = RowSortType.None,
		});

		// Both schedulers run on the parent's background worker: one reruns FilterChoices, the
		// other persists the selection through SaveAnswer.
		this._filterScheduler = Parent.BgWorker.GetScheduler(FilterChoices);
		this._saveAnswerScheduler = Parent.BgWorker.GetScheduler(this.SaveAnswer);
	}

	/// <summary>
	/// Index 0 of the picker is a blank "nothing selected" row. ItemSelected treats 0 as a clear
	/// and subtracts one from any other index. In horizontal display the picker sits beside the
	/// question at AnswerWidth; otherwise it takes the full width below it.
	/// </summary>
	void CreateSpinner()
	{
		VPicker picker = new("DropDown")
		{
			FontSize = this._AnswerFontSize,
			EnabledFn = this.IsEnabled,
			SelectedIndex = -1,
			ItemsFn = GetPickerItems,
			SelectionChanged = (i, v) => ItemSelected(v)
		};

		if (DisplayHorizontal)
		{
			picker.Flex.Width = AnswerWidth;
			picker.Flex.Margin = new(0, 4, 4, 4);
			picker.TextAlign = Align.Right;
			VView.HeaderLayout.Add(picker);
		}
		else
		{
			picker.Flex.Width = 1f;
			VView.Add(picker);
		}
	}

	/// <summary>
	/// Vertical display gets a checkbox list. Horizontal display gets a wrapping row of buttons
	/// aligned to the end of the header, which SetOptionButtons fills later.
	/// </summary>
	void CreateListOfChoices()
	{
		if (!DisplayHorizontal)
		{
			VLayout<VCheckBoxListItem> list = new("ChoiceList")
			{
				Flex = { Direction = FlexDirection.Column }
			};
			VView.Add(list);
		}
		else
		{
			// Hides the question area when every child in it is invisible, so the buttons can use
			// the full row.
			VView.QuestionLayout.VisibleFn = (v) => v is not VLayout l || l.Children.Any(c => c.Visible);
			VView.QuestionLayout.Flex.Shrink = 0;

			// keeping question width nicely within area where choices are
			float[] titleSize = new float[2];
			float[] helpSize = new float[2];
			// The width is the larger of the title and help natural widths, capped at 60% of the
			// screen on wide devices or 50% otherwise, plus padding. For example, on a 400-wide
			// narrow screen with title 150 and help 250, the result is min(200, 250) = 200 plus
			// padding.
			VView.QuestionLayout.Flex.WidthFn = () =>
			{
				VView.TitleText.SelfSize(ref titleSize[0], ref titleSize[1]);
				VView.HelpText.SelfSize(ref helpSize[0], ref helpSize[1]);

				return
					MathF.Min((VirtualUI.D.IsWide ? 0.6f : 0.5f) * AppConfig.DeviceInfo.ScreenWidth, MathF.Max(titleSize[0], helpSize[0]))
					+ VView.QuestionLayout.Flex.Padding.Thickness(false);
			};

			VLayout<VButton> btns = new("OptionBtns")
			{
				Flex = { Margin = FlexExtensions.TopBottom(4), Justify = FlexAlign.End, Wrap = FlexWrap.Wrap, Width = 1f }
			};
			VView.HeaderLayout.Add((btns));
		}
	}

	/// <summary>
	/// Builds the search layout: a checkbox list for results, a search box that schedules
	/// FilterChoices after FILTER_DELAY_MS, an optional scan button, and a hidden MoreInfo label.
	/// UpdateChoicesUI fills that label with "more matches" or "no results" text.
	/// </summary>
	void CreateAutoCompleteSearch()
	{
		VLayout<VCheckBoxListItem> list = new("ChoiceList")
		{
			Flex = { Direction = FlexDirection.Column }
		};
		VView.Add(list);

		VTextBox textBox = new("SearchBox")
		{
			EnabledFn = this.IsEnabled,
			Placeholder =
				SharedUtils.HasValue(this.Model.PlaceholderText) ? this.Model.PlaceholderText
				: DisplayHorizontal ? VirtualUI.T.Search
				: VirtualUI.T.AutoCompleteHint,
			TextChanged = (_) => this._filterScheduler.Schedule(FILTER_DELAY_MS),
			Flex = { AlignSelf = FlexAlign.Center, Grow = 1f },
		};

		VLayout searchLayout = null;

		if (DisplayHorizontal)
		{
			textBox.Flex.Width = 0.4f;
			textBox.Flex.Margin = FlexExtensions.Bottom(5);
			VView.HeaderLayout.Add(textBox);
		}
		else
		{
			// In vertical display the box is wrapped in SearchLayout and inserted at index 1 of
			// the view, so the scan button can sit beside it on the same row.
			searchLayout = new()
			{
				Name = "SearchLayout",
				Children = { textBox },
			};
			searchLayout.Flex.Width = 1f;
			textBox.Flex.Grow = 1f;
			textBox.Flex.Margin = FlexExtensions.Left(5);
			VView.InsertAt(1, searchLayout);
		}

		if (this._canBarcode)
		{
			VButton barcodeBtn = new("BarcodeBtn")
			{
				BgColor = VirtualUI.S.Color_RedBtnBg,
				Size = this.ButtonSize,
				EnabledFn = this.IsEnabled,
				Text = DisplayHorizontal ? VirtualUI.T.Scan : VirtualUI.T.ScanBarcode,
				Tapped = ScanTapped,
				Flex = { AlignSelf = FlexAlign.Center, Margin = FlexExtensions.All(5), Shrink = 0 }
			};
			if (searchLayout is not null)
			{
				searchLayout.Add(barcodeBtn);
			}
			else
			{
				VView.HeaderLayout.Add(barcodeBtn);
			}
		}

		VLabel moreInfo = new("MoreInfo")
		{
			Visible = false,
			FontSize = VirtualUI.S.FontSize_S,
			FontStyle = FontStyle.Bold,
			TextAlign = Align.Middle,
			Flex = { Margin = FlexExtensions.TopBottom(8) }
		};
		VView.Add(moreInfo);
	}

	/// <summary>
	/// Each control is removed from both the view and its header because DisplayHorizontal decides
	/// which container holds it. SearchLayout is emptied before removal so the search box and scan
	/// button inside it go too.
	/// </summary>
	void ClearView()
	{
		VView.Remove(VView.DropDown);
		VView.Remove(VView.ChoiceList);
		VView.Remove(VView.OptionBtns);
		VView.Remove(VView.MoreInfo);
		VView.HeaderLayout.Remove(VView.DropDown);
		VView.HeaderLayout.Remove(VView.ChoiceList);
		VView.HeaderLayout.Remove(VView.OptionBtns);
		VView.HeaderLayout.Remove(VView.MoreInfo);

		if (VView.Find<VLayout>("SearchLayout") is VLayout searchLayout)
		{
			searchLayout.Clear();
			VView.Remove(searchLayout);
			VView.HeaderLayout.Remove(searchLayout);
		}
		// In horizontal display the search box lives directly in the header rather than inside
		// SearchLayout.
		VView.HeaderLayout.Remove(VView.SearchBox);
	}

	void CreateView()
	{
		// The appearance hint chooses the layout: "spinner" gives a picker, "choices" gives
		// buttons or checkboxes, and anything else gives the search layout.
		bool useSpinner = Model.AppearanceHint is not null && Model.AppearanceHint.Contains("spinner");
		bool useList = Model.AppearanceHint is not null && Model.AppearanceHint.Contains("choices");

		// Large or barcode-enabled questions always use search. For example, with a threshold of
		// 25, a "spinner" question with 30 choices gets the search layout.
		if (this._threshold == 0 || Model.SelectChoices.Count > this._threshold || this._canBarcode)
		{
			useSpinner = useList = false;
		}

		if (useSpinner)
		{
			CreateSpinner();
			VView.UpdateUI();
			return;
		}

		if (useList)
		{
			CreateListOfChoices();
			VView.UpdateUI();
			return;
		}

		CreateAutoCompleteSearch();
		VView.UpdateUI();
	}

	protected override void InitialiseView()
	{
		base.InitialiseView();
		// The view must exist before filtering, since FilterChoices branches on whether SearchBox
		// and ChoiceList are present.
		CreateView();
		FilterChoices();
	}

	public string[] OptionColors { get; set; }

	public string OptionBg { get; set; }

	/// <summary>
	/// True only when a checkbox list is shown, the question is single-select, and the element
	/// carries a "collapse" attribute; the attribute's value is not read.
	/// </summary>
	public bool CollapseOptionsOnSelected => this.VView?.ChoiceList is not null && !IsMultiSelect && Model.FormElement.Attributes.ContainsKey("collapse");

	/// <summary>
	/// Only the multi-select control is multi-select; everything else is treated as single-select.
	/// </summary>
	public bool IsMultiSelect => Model?.ControlType == Constants.CONTROL_SELECT_MULTI;

	SelectChoice _alwaysShowOption;
	/// <summary>
	/// Finds the choice whose value equals the question's always-show attribute. Currently selected
	/// choices are checked first, then all choices. Once found it is cached. While it is not found,
	/// every read searches again, and null is returned when there is no match or no attribute.
	/// </summary>
	public SelectChoice AlwaysShowOption
	{
		get
		{
			if (this._alwaysShowOption == null && !string.IsNullOrEmpty(Model.Question.AlwaysShowValueAttr))
			{
				// lets find it, as it will get removed from queries to begin with
				string alwaysShowVal = Model.Question.AlwaysShowValueAttr;

				if (this._selectedChoices != null)
				{
					foreach (SelectChoice choice in this._selectedChoices)
					{
						if (choice.Value() == alwaysShowVal)
						{
							this._alwaysShowOption = choice;
							break;
						}
					}
				}
				if (this._alwaysShowOption != null)
				{
					return this._alwaysShowOption;
				}
				foreach (SelectChoice c in Model.SelectChoices)
				{
					if (c.Value() == alwaysShowVal)
					{
						this._alwaysShowOption = c;
						break;
					}
				}
			}

			return this._alwaysShowOption;
		}
	}

	public bool IsWaitingForData { get; set; }

	public bool IsScannedText { get; set; }

	RowSortOrder SortOrder { get; set; }

	/// <summary>
	/// IsWaitingForData stays true while the scanner screen is open. A failed navigation resets it
	/// and shows an alert. A successful one sets IsScannedText so the next filter result may
	/// auto-select a single match.
	/// </summary>
	public void ScanTapped()
	{
		IsWaitingForData = true;
		AppConfig.Navigation.Navigate(AppView.BarcodeCapture, new object[] { new Action<string>(HandleBarCodeResult), BarcodeConfig.Default },
		(success) => // fails if could not load barcode view
		{
			if (!success)
			{
				this.IsWaitingForData = false;
				this.Parent.ShowAlert(VirtualUI.T.BarcodeScannerError);
			}
			else
			{
				this.IsScannedText = true;
			}
		});
	}

	/// <summary>
	/// A null code means nothing was scanned, so the search and choices are left unchanged.
	/// Otherwise the code becomes the search text, and filtering either runs now or is scheduled,
	/// depending on whether the parent is saving the current screen.
	/// </summary>
	public void HandleBarCodeResult(string scannedCode)
	{
		IsWaitingForData = false;
		if (scannedCode != null)
		{

			VView.SearchBox.Text = scannedCode;
			this._filterScheduler.ScheduleOrRunNow(Parent.IsSavingCurrentScreen);
		}
	}

	/// <summary>
	/// Position of the first selected choice within the currently filtered list. Returns -1 when
	/// nothing is selected or that choice has been filtered out.
	/// </summary>
	int GetSelectedIndex()
	{
		if (this._selectedChoices.Count > 0)
		{
			return FilteredChoices.IndexOf(this._selectedChoices[0]);
		}

		return -1;
	}

	public List<SelectChoice> FilteredChoices { get; set; }

	/// <summary>
	/// Builds the picker rows with a blank row first, marked selected when nothing is chosen. Every
	/// real choice is shifted down by one. For example, if the selection is at filtered index 2,
	/// selectedIdx is 3 and the row with i = 2 is marked.
	/// </summary>
	public List<VPickerItem> GetPickerItems(VPickerBase v)
	{
		List<VPickerItem> displayValues =
			new(FilteredChoices.Count + 1)
			{
				// nothing selected
				new VPickerItem
				{
					Index = -1,
					Text = string.Empty,
					Selected = this._selectedChoices.Count == 0
				},
			};

		// always one extra item here
		int selectedIdx = GetSelectedIndex() + 1;
		for (int i = 0; i < FilteredChoices.Count; i++)
		{
			displayValues.Add(new VPickerItem
			{
				Index = i,
				Text = Model.GetDisplayTextForChoice(FilteredChoices[i], RowDisplayPosition.Title),
				Selected = selectedIdx == i + 1
			});
		}
		return displayValues;
	}

	/// <summary>
	/// Reuses existing buttons by position and creates only the missing ones, then trims surplus
	/// buttons. A shorter filtered list therefore keeps the first buttons and relabels them.
	/// </summary>
	public void SetOptionButtons()
	{
		for (int i = 0; i < FilteredChoices.Count; i++)
		{
			// Copied because the for-loop variable is shared across iterations; capturing i in the
			// tap lambda would make every button see its final value.
			int idx = i;
			VButton btn = VView.OptionBtns.Count > i ? VView.OptionBtns[i] : null;
			if (btn == null)
			{
				// min width depending on screen size
				btn = new VButton
				{
					Index = i,
					Flex =
					{
							MinWidthFn = () => VirtualUI.D.IsWide ? 30 : MAX_RESULTS_DISPLAY
					}
				};
				VView.OptionBtns.Add(btn);
			}
			btn.Set(
					text: Model.GetDisplayTextForChoice(FilteredChoices[i], RowDisplayPosition.Title),
					// default when nothing xslifying it or nothing selected
					fontColor: "#FFFFFF",
					fontStyle: FontStyle.Bold,
					fontSize: DisplaySmall ? VirtualUI.S.FontSize_S : VirtualUI.S.FontSize_M,
					size: ButtonSize,
					enabledFn: this.IsEnabled,
					tapped: () => ItemSelected(idx)
			);

			// a little extra padding for last item
			if (i == FilteredChoices.Count - 1)
			{
				btn.Flex.Margin = new(2, 5, 4, 5);
			}
			else
			{
				btn.Flex.Margin = new(2, 5);
			}
			// updates option style when its selected or not
			SetSelectionUI(i);
		}
		// remove trailing buttons if needed
		while (VView.OptionBtns.Count > FilteredChoices.Count)
		{
			VView.OptionBtns.Remove(VView.OptionBtns[^1]);
		}
	}

	/// <summary>
	/// Applies the selected or unselected look to one filtered position. When selected is null it
	/// is computed from _selectedChoices.
	/// </summary>
	void SetSelectionUI(int filteredChoiceIdx, bool? selected = null)
	{
		selected ??= this._selectedChoices.Contains(FilteredChoices[filteredChoiceIdx]);

		if (VView.DropDown is not null)
		{
			if (!SharedUtils.IsTrue(selected))
			{
				// this can erase it when validation hits and we don't want, when just clearing single
				return;
			}
			// always one extra item here
			VView.DropDown.SelectedIndex = filteredChoiceIdx + 1;
		}
		else if (VView.OptionBtns is not null)
		{
			// Button styling: a selected button takes its OptionColors entry or green, and an
			// unselected one takes OptionBg or the unselected default. The font color is then
			// chosen for contrast.
			VButton btn = VView.OptionBtns[filteredChoiceIdx];
			// default
			btn.FontColor = "#FFFFFF";

			if (SharedUtils.IsTrue(selected))
			{
				if (this.OptionColors != null && this.OptionColors.Length > filteredChoiceIdx)
				{
					btn.BgColor = this.OptionColors[filteredChoiceIdx];
				}
				else // default
				{
					btn.BgColor = VirtualUI.S.Color_GreenBtnBg;
				}
			}
			else if (this.OptionBg != null)
			{
				btn.BgColor = this.OptionBg;
			}
			else // default
			{
				btn.BgColor = VirtualUI.S.Color_UnSelectedBg;
			}

			// this is so text visible if surrounded by the color, good for
			// names of states and flags
			string bg = VisibleColor(btn.BgColor) ? btn.BgColor
				: btn.ParentWhere(parent => VisibleColor(parent.BgColor))?.BgColor ?? "#FFFFFF";

			// The default white font is kept only when the button has its own visible background
			// that differs from white. Otherwise the font is black on an effective white
			// background and white on anything else. For example, with OptionBg "transparent" and
			// no colored ancestor, the text becomes black.
			if (VisibleColor(btn.BgColor) && btn.BgColor != btn.FontColor)
			{
				// allow it to set fontcolor again
				return;
			}
			btn.FontColor = bg == "#FFFFFF" ? "#000000" : "#FFFFFF";
		}
		else if (VView.ChoiceList.Count > filteredChoiceIdx)
		{
			// Only rows that exist are updated, since the list can be shorter than the index while
			// it is being rebuilt.
			VView.ChoiceList[filteredChoiceIdx].CheckBox.IsChecked = SharedUtils.IsTrue(selected);
		}
	}

	/// <summary>
	/// A color counts as visible when it is non-empty and not "transparent".
	/// </summary>
	private bool VisibleColor(string color)
	{
		return color.HasValue() && color != "transparent";
	}

	public void UpdateChoicesUI(List<SelectChoice> newChoices, string moreInfoText = null)
	{
		// The list is refilled in place rather than replaced, so the same FilteredChoices instance
		// is kept.
		FilteredChoices.Clear();
		FilteredChoices.AddRange(newChoices);

		bool autoSelect = false;
		// backwards compatibility -- by default prior to 104 this was on
		if (this.Parent.Model.BaseConfig.DesignerRev < 104)
		{
			// Older designs auto-select a lone result when nothing is selected, the question has
			// data source filters, and the search box is empty.
			autoSelect = newChoices.Count == 1 && this._selectedChoices.Count == 0
				&& Model.HasDataSourceFilters && !SharedUtils.HasValue(VView.SearchBox?.Text);
		}
		else
		{
			// Newer designs need the autoSelectSingle attribute and one result with nothing
			// selected. The question must also have only one choice overall, or the result must
			// come from a scan.
			autoSelect = this._autoSelectSingle && newChoices.Count == 1 && this._selectedChoices.Count == 0
				&& (this.Model.SelectChoices.Count == 1 || IsScannedText);
		}
		// Cleared after every update, so a scan influences only the filter run it triggered.
		IsScannedText = false;

		if (VView.DropDown is not null)
		{
			if (autoSelect) // not feasible ?
			{
				// Index 1 is used because picker index 0 is the blank row.
				ItemSelected(1, true);
			}
			VView.DropDown.SelectedIndex = GetSelectedIndex() + 1;
			VView.UpdateUI();
		}
		else if (VView.OptionBtns is not null)
		{
			// Buttons are built before auto-selecting, because SetSelectionUI indexes into
			// OptionBtns.
			SetOptionButtons();

			if (autoSelect)
			{
				ItemSelected(0, true);
			}

			VView.UpdateUI();
		}
		else
		{
			if (autoSelect)
			{
				ClearSelected(false);
				// With collapsing on, ItemSelected has already called UpdateChoicesUI again with
				// the collapsed list, so rebuilding here would redo that work.
				ItemSelected(0, true);

				if (CollapseOptionsOnSelected) return;
			}

			if (VView.MoreInfo is not null)
			{
				VView.MoreInfo.Text = moreInfoText;
				VView.MoreInfo.Visible = VView.MoreInfo.Text.HasValue();
			}

			// Every row is recreated from FilteredChoices, so row index equals filtered index for
			// taps and SetSelectionUI.
			VView.ChoiceList.Clear();
			for (int i = 0; i < FilteredChoices.Count; i++)
			{
				VView.ChoiceList.Add(GetChoicesListItem(i));
			}
			VView.UpdateUI();
		}
	}

	/// <summary>
	/// Toggles the choice at a filtered index, updates its look, and schedules a save. For the
	/// picker, index 0 clears the answer and other indices are shifted down by one first.
	/// </summary>
	public void ItemSelected(int choiceIdx, bool isAutoSelect = false)
	{
		if (VView.DropDown != null)
		{
			if (choiceIdx == 0)
			{
				ClearAnswer();
				return;
			}
			else
			{
				// offset the header item which just means nothing selected
				choiceIdx -= 1;
			}
		}

		// guard against fast clicking
		if (choiceIdx < 0 || choiceIdx >= FilteredChoices.Count || this._isFilteringChoices)
		{
			return;
		}

		// when this option is set i.e., options clear when an item is selected, cancel pending filter action
		if (CollapseOptionsOnSelected && this._selectedChoices.Count == 0)
		{
			// On the first selection, a pending filter is cancelled so it cannot replace the
			// collapsed list built further down.
			this._filterScheduler.Cancel();
		}

		// The save delay is 0 for auto-selection and 100 ms for single-select or collapsing;
		// multi-select waits FILTER_DELAY_MS so rapid taps can be grouped.
		int delay = isAutoSelect ? 0
					: CollapseOptionsOnSelected || !IsMultiSelect ? 100 : FILTER_DELAY_MS;
		try
		{
			SelectChoice choice = FilteredChoices[choiceIdx];

			// Tapping an already selected choice deselects it. With collapsing on, the list is
			// refiltered so the other options reappear.
			if (this._selectedChoices.Contains(choice))
			{
				this._selectedChoices.Remove(choice);
				SetSelectionUI(choiceIdx, false);

				this._saveAnswerScheduler.ScheduleOrRunNow(Parent.IsSavingCurrentScreen, delay);

				// refilter the choices for clear or showing all it we collapse
				// allow search to try and reenter it and select new one too
				if (CollapseOptionsOnSelected)
				{
					this._filterScheduler.ScheduleOrRunNow(Parent.IsSavingCurrentScreen, delay);
				}

				return;
			}

			if (!IsMultiSelect)
			{
				// Single-select drops any previous choice before adding the new one.
				ClearSelected(false);
			}
			this._selectedChoices.Add(choice);
			this.SetSelectionUI(choiceIdx, true);

			this._saveAnswerScheduler.ScheduleOrRunNow(Parent.IsSavingCurrentScreen, delay);

			// if we're collapsing on select, get rid of others right away, except always + selected one
			if (CollapseOptionsOnSelected && this._selectedChoices.Count > 0)
			{
				// The collapsed list holds the always-show option plus the first selected choice,
				// with no duplicate when they share a value.
				List<SelectChoice> selectables = new();
				// could be null
				if (this.AlwaysShowOption != null)
				{
					selectables.Add(this.AlwaysShowOption);
				}
				if (this.AlwaysShowOption == null || this.AlwaysShowOption.Value() != this._selectedChoices[0].Value())
				{
					selectables.Add(this._selectedChoices[0]);
				}
				this.UpdateChoicesUI(selectables);
			}
		}
		catch (Exception ex)
		{
			// Failures are logged with the form id, question text and index, and are not rethrown.
			ex.Data["Form"] = this.Parent.Model.Id;
			ex.Data["Question"] = Model.QuestionText;
			ex.Data["ItemSelected"] = choiceIdx;
			AppConfig.Logger.Error(ex, null, false, "ItemSelected");
		}
	}

	/// <summary>
	/// Returns true when the presence of SearchBox disagrees with the search rule from CreateView.
	/// For example, if choices grow from 10 to 40 with a threshold of 25, search is needed, no box
	/// exists, and the view must be rebuilt.
	/// </summary>
	bool ShouldChangeUI()
	{
		bool useAutoComplete = this._threshold == 0 || this.Model.SelectChoices.Count > this._threshold || this._canBarcode;
		return VView.SearchBox != null != useAutoComplete;
	}

	void FilterChoices()
	{
		// happens when screen changed or synced
		if (this.Parent == null) return;

		// A hidden question defers filtering by setting _filterOnVisible, which RefreshWidget acts
		// on once it becomes visible. Questions marked always invisible are filtered anyway.
		if (!IsVisible() && !Model.mTreeElement.AlwaysInvisible)
		{
			// mTreeElement.AlwaysInvisible = not relevant
			this._filterOnVisible = true;
			return;
		}
		else
		{
			this._filterOnVisible = false;
		}

		// so UI wont auto select before user sees anything on screen, when persisting this question
		this._isFilteringChoices = true;

		List<SelectChoice> filtered = new();
		List<SelectChoice> all = this.Model.SelectChoices;
		string moreText = String.Empty;
		string search = VView.SearchBox?.Text.HasValue() == true ? VView.SearchBox.Text.ToLowerSafe() : String.Empty;
		// There are three cases. Without a search box, a collapsed single selection shows only the
		// selected choices. Without a search box otherwise, all choices are shown, sorted. With a
		// search box, the list is the always-show option, then the selections, then matches.
		if (this.VView.SearchBox == null && CollapseOptionsOnSelected && this._selectedChoices.Count > 0)
		{
			foreach (var sel in this._selectedChoices)
			{
				filtered.Add(sel);
			}
		}
		else if (this.VView.SearchBox == null)
		{
			// Sort precedence: the widget's sortOrder, then the data source's sort order, then
			// title-text ordering for a vertical layout without a checkbox list.
			if (this.SortOrder.Type != RowSortType.None)
			{
				all.FastSort(Model.Question.DataSource.GetHeaderConfigs(), new List<RowSortOrder> { this.SortOrder }, Model.Question.DataSource.GetDateFormat());
			}
			else if (Model.Question.DataSource?.SortOrder?.Count > 0)
			{
				all.FastSort(Model.Question.DataSource.GetHeaderConfigs(), Model.Question.DataSource.SortOrder, Model.Question.DataSource.GetDateFormat());
			}
			else if (!DisplayHorizontal && this.VView.ChoiceList == null && Model.Question.DataSource is not null)
			{
				// sort here only -- always sort by display text not the column according to sortOrder
				all = all.OrderBy(c => Model.GetDisplayTextForChoice(c, RowDisplayPosition.Title)).ToList();
			}

			filtered.AddRange(all);
		}
		else // choices/autocomplete filter
		{
			// sort and limit to at most 25, so ui is responsive
			moreText = String.Empty;
			if (this.SortOrder.Type != RowSortType.None)
			{
				all.FastSort(Model.Question.DataSource.GetHeaderConfigs(), new List<RowSortOrder> { this.SortOrder }, Model.Question.DataSource.GetDateFormat());
			}
			else if (Model.Question.DataSource?.SortOrder?.Count > 0)
			{
				all.FastSort(Model.Question.DataSource.GetHeaderConfigs(), Model.Question.DataSource.SortOrder, Model.Question.DataSource.GetDateFormat());
			}
			else if (!DisplayHorizontal && this.VView.ChoiceList == null && Model.Question.DataSource is not null)
			{
				// sort here only -- always sort by display text not the column according to sortOrder
				all = all.OrderBy(c => Model.GetDisplayTextForChoice(c, RowDisplayPosition.Title)).ToList();
			}

			// With an empty search, the search layout shows only the always-show option and the
			// current selections.
			if (this.AlwaysShowOption != null)
			{
				filtered.Add(AlwaysShowOption);
			}
			foreach (var sel in this._selectedChoices)
			{
				if (this.AlwaysShowOption != null && sel.Value() == this.AlwaysShowOption.Value())
				{
					// dupe
					continue;
				}
				filtered.Add(sel);
			}

			if (search.HasValue() && search.Length >= 1)
			{
				// Selected choices and the always-show option are skipped in the loop below
				// because they were already added above.
				List<int> selectedIdx = this._selectedChoices.Select(sel => sel.Index).ToList();
				List<SelectChoice> matches = new();

				string optionalRegex = null;
				Regex filterInputRegex = null;
				if (this._optionalSearchRegex.HasValue())
				{
					// replace term with the search text as ${q} is a shortcut
					optionalRegex = this._optionalSearchRegex.InterpolateWithTerms(search);
					if (optionalRegex.HasValue())
					{
						filterInputRegex = new Regex(optionalRegex, RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
					}
				}

				for (int i = 0; i < all.Count; i++)
				{
					// The loop stops after 26 matches, which is enough to know there are more than
					// 25 without scanning the rest. For example, 40 real matches stop at 26, 25
					// are shown, and MoreMatches is set.
					if (matches.Count > MAX_RESULTS_DISPLAY) break;

					SelectChoice choice = all[i];
					if (selectedIdx.Contains(choice.Index)) continue;
					if (this.AlwaysShowOption != null && choice.Value() == this.AlwaysShowOption.Value()) continue;

					string value = string.Empty;

					// The raw choice value is searched only when a scan button exists, so scanned
					// codes can match values that are not displayed.
					if (this.VView.BarcodeBtn != null)
					{
						value = choice.Value() ?? String.Empty;
					}

					string text = Model.GetDisplayTextForChoice(choice, RowDisplayPosition.Title) ?? String.Empty;
					string subLeft = Model.GetDisplayTextForChoice(choice, RowDisplayPosition.SubLeft) ?? String.Empty;

					// performance for the autocomplete search -- cache labels so we
					// do not get them afresh for every key stroke?
					bool match = false;
					// Without a configured regex, matching is a case-insensitive substring test on
					// the value, title and sub-left texts.
					if (filterInputRegex is null)
					{
						match = value.ContainsIgnoreCase(search)
												|| text.ContainsIgnoreCase(search)
												|| subLeft.ContainsIgnoreCase(search);
					}
					else
					{
						match = filterInputRegex.IsMatch(value)
												|| filterInputRegex.IsMatch(text)
												|| filterInputRegex.IsMatch(subLeft);
					}

					if (match)
					{
						matches.Add(choice);
					}
				}
				// add any matches that we find -- is this even necessary? Ive made 300 opts test set, 
				// and this is fast enough, but for clarity, should we always match over all?
				if (matches.Count > 0)
				{
					for (int i = 0; i < Math.Min(MAX_RESULTS_DISPLAY, matches.Count); i++)
					{
						filtered.Add(matches[i]);
					}

					if (matches.Count > MAX_RESULTS_DISPLAY)
					{
						moreText = string.Format(VirtualUI.T.MoreMatches, MAX_RESULTS_DISPLAY);
					}
				}
				else if (filtered.Count == 0)
				{
					moreText = string.Format(VirtualUI.T.NoResults, MAX_RESULTS_DISPLAY);
				}
			}

			// A question with a single choice shows it even when nothing matched, so it can be
			// picked directly.
			if (filtered.Count == 0 && all.Count == 1)
			{
				// for responsiveness and lighter DOM that we do not
				// have always all visible when empty search. this way
				// we can select the closest/primary choice right away
				filtered.Add(all[0]);
			}
		}
		this._isFilteringChoices = false;
		UpdateChoicesUI(filtered, moreText);
	}

	public override void ClearAnswer()
	{
		ClearSelected(true);
	}

	/// <summary>
	/// Unmarks each selected choice that is visible, clears the selection, and resets the picker to
	/// its blank row. When saving is requested, the save runs on the background worker, with inline
	/// validation optionally switched off just for that save.
	/// </summary>
	void ClearSelected(bool saveAnswer, bool skipInlineValidation = false)
	{
		// unselect currently selected
		foreach (var choice in this._selectedChoices)
		{
			int idx = FilteredChoices.IndexOf(choice);
			if (idx > -1)
			{
				SetSelectionUI(idx, false);
			}
		}
		this._selectedChoices.Clear();
		if (VView?.DropDown is not null)
		{
			VView.DropDown.SelectedIndex = 0;
		}

		if (saveAnswer)
		{
			Parent.BgWorker.ScheduleOrRunNow(this.Parent.IsSavingCurrentScreen, () =>
			{
				if (skipInlineValidation)
				{
					_skipInlineValidation = true;
				}

				this.SaveAnswer();

				if (skipInlineValidation)
				{
					_skipInlineValidation = false;
				}

				VView?.UpdateUI();

			}, false);
		}
	}

	/// <summary>
	/// Selections are returned in the order of Model.SelectChoices rather than tap order; tap order
	/// is used only when the choice list is empty. Returns null when nothing is selected, otherwise
	/// one or many selections depending on IsMultiSelect.
	/// </summary>
	public override IAnswerData GetAnswer()
	{
		// retain sort order for logic to compare when executing insert relevant node order
		List<SelectChoice> all = Model.SelectChoices;

		IEnumerable<SelectChoice> selected = !all.HasValues() ? this._selectedChoices
		: all.Where(c => this._selectedChoices.Contains(c));

		List<Selection> selection = new();
		foreach (SelectChoice choice in selected.ToList())
		{
			selection.Add(new Selection(choice));
		}

		if (selection.Count > 0)
		{
			if (IsMultiSelect)
			{
				return new SelectMultiData(selection);
			}
			return new SelectOneData(selection[0]);
		}
		return null;
	}

	void SaveAnswer()
	{
		// RefreshWidget ignores ValueChanged while this is set, so the widget does not reload the
		// answer it is saving.
		IgnoreDataChange = true;
		this.Parent?.SaveAnswer(this.GetAnswer(), Model.FormIndex, ValidateConstraintsInline, false, true, false);
		IgnoreDataChange = false;
	}

	/// <summary>
	/// Rebuilds _selectedChoices from the stored answer by matching values against
	/// Model.SelectChoices. If the answer is of the wrong shape for single or multi select, nothing
	/// stays selected.
	/// </summary>
	protected virtual void ApplyAnswer()
	{
		ClearSelected(false);

		if (Model.AnswerValue == null || Model.AnswerValue.Value == null) return;

		if (IsMultiSelect)
		{
			// Each choice is added at most once, in SelectChoices order, whatever order the stored
			// selections have.
			if (!(Model.AnswerValue.Value is List<Selection> answeredSelect)) return;

			foreach (SelectChoice choice in Model.SelectChoices)
			{
				foreach (Selection sel in answeredSelect)
				{
					if (choice.Value() != sel.GetValue()) continue; // nope
					if (this._selectedChoices.Any(s => s.Value() == choice.Value())) continue; // already there

					this._selectedChoices.Add(choice);
				}
			}
		}
		else
		{
			if (!(Model.AnswerValue.Value is Selection answeredSelect)) return;

			foreach (SelectChoice choice in Model.SelectChoices)
			{
				// see if the elem is selected
				if (choice.Value() != answeredSelect.GetValue()) continue; // nope

				// make sure its not already added

				if (this._selectedChoices.Any(s => s.Value() == choice.Value())) break;

				this._selectedChoices.Add(choice);
				// in case the display data is being used in some way, update the object
				if (answeredSelect.choice == null)
				{
					answeredSelect.AttachChoice(choice);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Switched off only while ClearSelected saves with skipInlineValidation, as happens after
	/// another widget's filter changes this question.
	/// </summary>
	protected override bool ValidateConstraintsInline => !_skipInlineValidation && base.ValidateConstraintsInline;

	/// <summary>
	/// Ignored during construction. A filter change clears and saves the selection without inline
	/// validation, rebuilds the view if the layout rule now differs, and refilters. A value change
	/// from elsewhere reloads the answer and refilters. Other changes go to the base class, and a
	/// filter deferred while hidden runs once the widget becomes visible.
	/// </summary>
	public override void RefreshWidget(FormElementStateChange changeFlag)
	{
		if (this._isLoadingAnswer) return;

		if (changeFlag == FormElementStateChange.Filter)
		{
			ClearSelected(true, skipInlineValidation: true);

			// only lookup or autocomplete set might change from filters of other choices widgets
			if (ShouldChangeUI())
			{
				ClearView();
				this.CreateView();
			}

			this._filterScheduler.ScheduleOrRunNow(Parent.IsSavingCurrentScreen);
		}
		else if (changeFlag == FormElementStateChange.ValueChanged)
		{
			if (IgnoreDataChange) return;

			ApplyAnswer();
			this._filterScheduler.ScheduleOrRunNow(Parent.IsSavingCurrentScreen);
		}
		else
		{
			bool wasVisible = this.IsVisible();
			base.RefreshWidget(changeFlag);
			bool isNowVisible = this.IsVisible();

			if (wasVisible != isNowVisible && isNowVisible && this._filterOnVisible)
			{
				this._filterScheduler.ScheduleOrRunNow(Parent.IsSavingCurrentScreen, 5);
			}
		}
	}

	/// <summary>
	/// Both properties report no interaction, or column 0, when there is no model or data source.
	/// </summary>
	public InteractionType Interaction => Model == null || Model.Question.DataSource == null ? InteractionType.None : Model.Question.DataSource.Interaction;

	public int InteractColumn => Model == null || Model.Question.DataSource == null ? 0 : Model.Question.DataSource.InteractColumn;

	/// <summary>
	/// Without an interaction, tapping a label selects the choice. Otherwise the data source's
	/// interaction for that row is opened. Its callback passes an error text to show, or null when
	/// the screen was shown, in which case the parent skips its next view refresh.
	/// </summary>
	public virtual void ItemLabelTapped(object parameter)
	{
		if (Interaction == InteractionType.None)
		{
			ItemSelected((int)parameter);
			return;
		}

		IDataSource ds = Model.Question.DataSource;

		if (VView.DropDown != null)
		{
			// minus one spot for no selected
			parameter = (int)parameter - 1;
		}
		SelectChoice choice = this.FilteredChoices[(int)parameter];
		string label = Model.GetDisplayTextForChoice(choice, RowDisplayPosition.Title);

		AppConfig.Navigation.NavigateInteractionAsync(
				ds.GetInteractionForRow(choice),
				label,
				(result) => // onError
				{
					if (result != null) // something wrong
					{
						Parent.ShowAlert(result);
					}
					else // screen shown
					{
						this.Parent.SkipRefreshView = true;
					}
				});
	}

	/// <summary>
	/// Builds one checkbox row for a filtered index. Each text slot is filled only when the choice
	/// has text for that position. Tapping the checkbox toggles the choice, and tapping a label
	/// goes to ItemLabelTapped.
	/// </summary>
	protected VCheckBoxListItem GetChoicesListItem(int choiceIdx)
	{
		SelectChoice choice = FilteredChoices[choiceIdx];

		VCheckBoxListItem option = new();
		option.CheckBox.Set(isChecked: this._selectedChoices.Contains(choice),
										choiceIdx,
									change: _ => ItemSelected(choiceIdx),
									enabledFn: this.IsEnabled);

		string title = Model.GetDisplayTextForChoice(choice, RowDisplayPosition.Title);
		if (title.HasValue())
		{
			option.TitleLeft.Set(title,
				fontColor: VirtualUI.S.Color_TextDark,
				fontSize: this._AnswerFontSize,
				enabledFn: this.IsEnabled,
				tapped: () => this.ItemLabelTapped(choiceIdx)
			);
		}

		string titleRight = Model.GetDisplayTextForChoice(choice, RowDisplayPosition.TitleRight);
		if (titleRight.HasValue())
		{
			option.TitleRight.Set(titleRight,
				fontColor: VirtualUI.S.Color_TextDark,
				fontSize: this._AnswerFontSize,
				enabledFn: this.IsEnabled,
				tapped: () => this.ItemLabelTapped(choiceIdx)
			);
		}


		string subLeft = Model.GetDisplayTextForChoice(choice, RowDisplayPosition.SubLeft);
		if (subLeft.HasValue())
		{
			option.SubLeft.Set(subLeft,
				fontColor: VirtualUI.S.Color_TextLight,
				fontSize: VirtualUI.S.FontSize_S,
				enabledFn: this.IsEnabled,
				tapped: () => this.ItemLabelTapped(choiceIdx)
			);
		}

		string subRight = Model.GetDisplayTextForChoice(choice, RowDisplayPosition.SubRight);
		if (subRight.HasValue())
		{
			option.SubRight.Set(subRight,
				fontColor: VirtualUI.S.Color_TextLight,
				fontSize: VirtualUI.S.FontSize_S,
				enabledFn: this.IsEnabled,
				tapped: () => this.ItemLabelTapped(choiceIdx)
			);
		}

		string thumbUrl = Model.GetDisplayTextForChoice(choice, RowDisplayPosition.Thumb);
		if (thumbUrl.HasValue())
		{
			// RequestFilePath returns at once with a path, URL or status. The callback later swaps
			// in the finished file on the background worker, but only if the row still exists and
			// the uri still matches this thumbnail.
			string value = FileLoader.RequestFilePath(thumbUrl, (path, uri) =>
			{
				// when worker done
				this.Parent?.BgWorker.Schedule(() =>
				{
					if (this.Model == null || option?.Thumb == null) return;

					// still in context
					if (thumbUrl != uri) return;

					// always get fresh,
					SetImage(option.Thumb, path);
					option.Thumb.UpdateUI();

				}, isPriority: false);
			}, allowRetryOnFailure: false, noCache: false);

			// this could be a url or a local file path
			SetImage(option.Thumb, value);
		}

		if (title.HasValue() || titleRight.HasValue())
		{
			if (subLeft.IsNullOrEmpty() && subRight.IsNullOrEmpty())
			{
				// A title without any subtitle is centred vertically in its row.
				option.TitleContainer.Flex.AlignSelf = FlexAlign.Center;
			}
		}

		// For the vertical "choices" layout with a DataSource, per-row styles from the data source
		// replace the default title and sub-left styling.
		if (Model.AppearanceHint != null && Model.AppearanceHint.Contains("choices") && !DisplayHorizontal && Model.Question.DataSource is DataSource ds)
		{
			int titleIdx = ds.GetHeaderIndexForDisplayAt(RowDisplayPosition.Title);
			ScreenDesignFontStyle titleStyle = ds.GetStyleForRow(choice, titleIdx);
			if (title.HasValue() && titleIdx > -1 && titleStyle != null)
			{
				option.TitleLeft.Set(title,
					fontColor: titleStyle.Color ?? VirtualUI.S.Color_TextDark,
					fontStyle: titleStyle?.ToVTextStyle() ?? FontStyle.Normal,
					fontSize: titleStyle?.ToTextSize() ?? _AnswerFontSize,
					enabledFn: this.IsEnabled
				);
			}

			int subLeftIdx = ds.GetHeaderIndexForDisplayAt(RowDisplayPosition.SubLeft);
			ScreenDesignFontStyle subLeftStyle = ds.GetStyleForRow(choice, subLeftIdx);

			if (subLeft.HasValue() && subLeftIdx > -1 && subLeftStyle != null)
			{
				option.SubLeft.Set(subLeft,
					fontColor: subLeftStyle.Color ?? VirtualUI.S.Color_TextLight,
					fontStyle: subLeftStyle?.ToVTextStyle() ?? FontStyle.Normal,
					fontSize: subLeftStyle?.ToTextSize() ?? VirtualUI.S.FontSize_S,
					enabledFn: this.IsEnabled
				);
			}
		}

		option.ResolveExcludeds();

		return option;
	}

	/// <summary>
	/// Resets every source first so exactly one of Icon, Url or Path ends up set. The two status
	/// strings map to icons, a valid URL goes to Url, and anything else is treated as a local path.
	/// </summary>
	void SetImage(VImage thumb, string path)
	{
		thumb.Url = null;
		thumb.Icon = null;
		thumb.Path = null;
		thumb.Excluded = false;

		if (path == "FAILED")
		{
			thumb.Icon = SystemIcon.NotFound.ToString();
		}
		else if (path == "DOWNLOADING")
		{
			thumb.Icon = SystemIcon.Loading.ToString();
		}
		else if (path.IsValidUrl())
		{
			// take the path at face value instead?
			thumb.Url = path;
		}
		else
		{
			thumb.Path = path;
		}
	}

	public override void Dispose()
	{
		this._filterScheduler?.Dispose();
		this._filterScheduler = null;
		base.Dispose();
	}

	/// <summary>
	/// Set only inside the constructor while the stored answer is applied.
	/// </summary>
	bool _isLoadingAnswer;
	bool _canBarcode;
	bool _autoSelectSingle;
	int _threshold;
	BackgroundScheduler _filterScheduler, _saveAnswerScheduler;

	/// <summary>
	/// Current selection. Entries come from Model.SelectChoices or FilteredChoices and are compared
	/// with Contains and by value.
	/// </summary>
	List<SelectChoice> _selectedChoices = new List<SelectChoice>();

	/// <summary>
	/// _filterOnVisible records a filter deferred while hidden; _skipInlineValidation is read by
	/// ValidateConstraintsInline.
	/// </summary>
	bool _isFilteringChoices, _filterOnVisible, _skipInlineValidation;

	string _optionalSearchRegex = string.Empty;
}

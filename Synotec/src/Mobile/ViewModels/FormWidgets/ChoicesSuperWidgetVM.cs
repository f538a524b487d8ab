/*
 * Backs a single- or multi-select form question that shows its choices as a spinner, a tappable
 * choice list or a search-driven autocomplete list, picked in the constructor from the question's
 * appearance hint and element attributes. The constructor loads any saved answer into
 * `_selectedChoices` through `ApplyAnswer`, then builds `FilteredChoices` with `FilterChoices`.
 * User picks go through `ChoiceSelected_Execute`, which edits the shared selection list and saves
 * it through the parent form with `IgnoreDataChange` raised, so the refresh that the save causes
 * does not reload the answer. Typing in the search bar restarts a one-shot timer whose handler
 * posts `FilterChoices` back to the synchronization context captured when the text changed.
 * `RefreshWidget` clears or reapplies the selection and refilters when the form reports filter,
 * data or visibility changes.
 */
using System;
using System.Collections.Generic;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Data.Helper;
using System.Linq;
using NRosa.Form.Api;
using NRosa.Formmanager.View;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Mobile.UI;
using Synotec.Mobile.Models;
using Synotec.Mobile.Abstraction;
using Synotec.Common.ServiceModel.Screens;
using System.Text.RegularExpressions;
using System.Timers;

namespace Synotec.Mobile.ViewModels.FormWidgets
{

    #region Choices Widget - with search that can also be an autocomplete, dropdown list  OR spinner
    public class ChoicesSuperWidgetVM : QuestionWidgetVM, IGetsExternalData, IChoicesWidget
    {

        /// <summary>
        /// Cap on autocomplete matches shown, and also the default choice-count threshold when
        /// `acthreshold` is absent or set to -1.
        /// </summary>
        const int MAXRESULTSDISPLAY = 25;

        bool _isMultiSelect;
        /// <summary>
        /// True only while the constructor applies the saved answer, so that `RefreshWidget`
        /// callbacks raised during that load return at once.
        /// </summary>
        bool _isLoadingAnswer;
        /// <summary>
        /// Only created in search mode, so it stays null for spinner and choice-list widgets, and
        /// it is set back to null by `Dispose`.
        /// </summary>
        Timer _filterTimer;
        /// <summary>
        /// Captured by the `Search_Text` setter so the timer callback can run filtering on the
        /// thread that typed the text.
        /// </summary>
        System.Threading.SynchronizationContext _uiContext;
        UIElementConfig _alwaysShowOption;
        /// <summary>
        /// The current selection. `FilterChoices` puts these same instances into `FilteredChoices`,
        /// so `IndexOf` and `Contains` lookups against the visible list find them.
        /// </summary>
        List<UIElementConfig> _selectedChoices;
        string _optionalSearchRegex = string.Empty;
        string _moreMatchesText;
        /// <summary>
        /// Bumped by every `FilterChoices` call. An autocomplete scan that sees a higher value than
        /// its own ticket stops, because a newer filter has started.
        /// </summary>
        int _filterTicket;
        string _searchText = string.Empty;
        bool _isFilteringChoices;
        /// <summary>
        /// Set when filtering was skipped because the widget was hidden. `RefreshWidget` uses it to
        /// filter once the widget becomes visible.
        /// </summary>
        bool _filterOnVisible;
        RowSortOrder _sortOrder;
        /// <summary>
        /// True only while `RefreshWidget` clears the answer for a filter change. It turns off
        /// inline constraint validation for that save.
        /// </summary>
        bool _skipInlineValidation;
        
        public ChoicesSuperWidgetVM(FormEntryPrompt model, FormVM parent, bool isMultSelect) : base(model, parent)
        {
            _isMultiSelect = isMultSelect;
            ChoiceSelected_Command = new DelegateCommand(ChoiceSelected_Execute);
            GetBarcode_Command = new DelegateCommand(GetBarcode_Execute);
            FilteredChoices = new EnhancedObservableCollection<UIElementConfig>();
            _selectedChoices = new List<UIElementConfig>();
            DisplayAsSpinner = Model.AppearanceHint != null && Model.AppearanceHint.Contains("spinner");
            DisplayAsChoices = Model.AppearanceHint != null && Model.AppearanceHint.Contains("choices");
            // -1 marks "no threshold given" and is replaced by the default below.
            var displayLimit = -1;

            if (Model.FormElement.Attributes.ContainsKey("acthreshold"))
            {
                // `int.TryParse` writes 0 when it fails, so a non-numeric `acthreshold` ends up as
                // 0, and that forces search mode below.
                int.TryParse(Model.FormElement.Attributes["acthreshold"], out displayLimit);
            }

            if (displayLimit == -1)
            {
                displayLimit = MAXRESULTSDISPLAY;
            }

            if (Model.FormElement.Attributes.ContainsKey("acregex"))
            {
                // Lower-cased here; `FilterChoices` interpolates the search text into it to build
                // a case-insensitive regex.
                _optionalSearchRegex = Model.FormElement.Attributes["acregex"].ToLower();
            }

            // Falls back to the search bar when the threshold is 0, when there are too many
            // choices (for example 30 choices against the default 25), or when barcode scanning is
            // on, since a scanned code is fed in as search text.
            if (displayLimit == 0 || Model.SelectChoices.Count > displayLimit || GetBarcode_Visible)
            {
                DisplayAsChoices = DisplayAsSpinner = false;//::NOTE - MUST SET BOTH FALSE HERE OR WONT DISPLAY SEARCH BAR
            }

            // `ApplyAnswer` may lead to refresh callbacks; the flag makes `RefreshWidget` ignore
            // them until the selection is loaded.
            _isLoadingAnswer = true;
            ApplyAnswer();
            _isLoadingAnswer = false;

            if (DisplayAsSpinner || DisplayAsChoices)
            {
                Search_Visible = false;
                //Optional Colors for horizontal display
                if (DisplayAsChoices && DisplayHorizontal)
                {
                    if (Model.FormElement.Attributes.ContainsKey("optionColors"))
                    {
                        // Pipe-separated colors, given to rows by position in `FilterChoices`; an
                        // empty entry stays as an empty string because empty entries are kept.
                        OptionColors = Model.FormElement.Attributes["optionColors"].Split(new[] { '|' }, StringSplitOptions.None);
                    }
                    if (Model.FormElement.Attributes.ContainsKey("optionBg"))
                    {
                        UnSelectedColor = Model.FormElement.Attributes["optionBg"];
                    }
                }
                if (!string.IsNullOrEmpty(Model.PlaceholderText))
                {
                    Search_Hint = Model.PlaceholderText;
                }
                else
                {
                    Search_Hint = AppStrings.Current.ChooseOption;
                }
                FilterChoices();
            }
            else
            {
                // One-shot 500 ms timer: each edit restarts it, so filtering runs only after
                // typing pauses for half a second.
                _filterTimer = new Timer(500d) { AutoReset = false };
                _filterTimer.Elapsed += HandleFilterTimerElapsed;

                Search_Visible = true;
                if (!string.IsNullOrEmpty(Model.PlaceholderText))
                {
                    Search_Hint = Model.PlaceholderText;
                }
                else
                {
                    Search_Hint = DisplayHorizontal ? AppStrings.Current.Search : AppStrings.Current.AutoCompleteHint;
                }

                FilterChoices();
            }
        }

        /// <summary>
        /// `System.Timers.Timer` raises `Elapsed` on a thread-pool thread. With no captured
        /// context, filtering runs right there; otherwise it is posted to the captured context. The
        /// posted work checks `_filterTimer` again so a widget disposed in the meantime does not
        /// refilter.
        /// </summary>
        void HandleFilterTimerElapsed(object sender, ElapsedEventArgs e)
        {
            var context = _uiContext;
            if (context == null)
            {
                FilterChoices();
                return;
            }
            context.Post(_ =>
            {
                if (_filterTimer != null)
                {
                    FilterChoices();
                }
            }, null);
        }

        #region XAML Bindings : UI

        #region Options for list below search bar
        public bool DisplayAsSpinner { get; set; }
        public bool DisplayAsChoices { get; set; }
        public bool DisplayLabels
        {
            // Needs the hint to equal "list" exactly, while spinner and choices only need the hint
            // to contain their word.
            get { return Model.AppearanceHint != null && Model.AppearanceHint == "list"; }
        }

        #region Formatting
        public string[] OptionColors { get; set; }
        public string UnSelectedColor { get; set; }
        #endregion

        #region Search Bar
        public string Search_Text
        {
            get { return _searchText; }
            // Only a real change restarts the timer. Turning `Enabled` off and then on again
            // resets the 500 ms countdown. The context stored here is that of the caller, usually
            // the binding thread.
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    _uiContext = System.Threading.SynchronizationContext.Current;
                    _filterTimer.Enabled = false;//Reset filter timer (to prevent filtering too early)
                    _filterTimer.Enabled = true;
                }
            }

        }
        public bool Search_Visible { get; set; }
        public string Search_Hint { get; set; }
        #endregion

        #region App Action (Scan barcode,etc)
        public bool GetBarcode_Visible
        {
            // Only whether the attribute is present matters; its value is not read.
            get { return Model.FormElement.Attributes.ContainsKey("canbarcode"); }
        }
        public string GetBarcode_Text
        {
            get { return DisplayHorizontal ? AppStrings.Current.Scan : AppStrings.Current.ScanBarcode; }
        }
        public DelegateCommand GetBarcode_Command { get; set; }
        #endregion

        #region Show first item as separate control at top
        /// <summary>
        /// Collapsing applies only to single-select questions, and only in search mode or in a
        /// vertical choice list, never in a horizontal one.
        /// </summary>
        public bool CollapseOptionsOnSelected
        {
            get
            {
                return Model.FormElement.Attributes.ContainsKey("collapse")
                    && !_isMultiSelect
                    && (Search_Visible || (DisplayAsChoices && !DisplayHorizontal));
            }
        }

        public UIElementConfig AlwaysShowOption
        {
            get
            {
                // Resolved lazily and cached once found. An already-selected row with the matching
                // value is preferred, so the same instance appears in the list. Otherwise a new
                // unselected row is built from the model's choices. The result stays null when no
                // choice has that value.
                if (_alwaysShowOption == null && !string.IsNullOrEmpty(Model.Question.AlwaysShowValueAttr))
                {
                    var showOptValue = Model.Question.AlwaysShowValueAttr;
                    if (_selectedChoices != null)
                    {
                        foreach (var item in _selectedChoices)
                        {
                            if (item.Choice.Value() == showOptValue)
                            {
                                _alwaysShowOption = item;
                                break;
                            }
                        }
                    }
                    if (_alwaysShowOption != null)
                    {
                        return _alwaysShowOption;
                    }

                    foreach (var item in Model.SelectChoices)
                    {
                        if (item.Value() == showOptValue)
                        {
                            _alwaysShowOption = GetListOption(item, false);
                            break;
                        }
                    }
                }

                return _alwaysShowOption;
            }
        }
        #endregion

        public bool IsWaitingForData { get; set; }
        #region Commands

        #region Selected Choices
        public List<UIElementConfig> SelectedChoices
        {
            get { return _selectedChoices; }
        }

        public string SelectedChoice_Text
        {
            // For multi-select this is the earliest selection still held, since new picks are
            // appended.
            get { return SelectedChoices.Count > 0 ? SelectedChoices[0].Label_Text : string.Empty; }
        }

        #region Choices For Dropdown
        public int SelectedIndex
        {
            get
            {
                // Returns 0 when nothing is selected, and -1 when the selected row is not in the
                // current filtered list.
                return SelectedChoices.Count > 0 ? FilteredChoices.IndexOf(SelectedChoices[0]) : 0;
            }
        }

        public EnhancedObservableCollection<UIElementConfig> FilteredChoices { get; set; }
        #endregion

        #region Too Many Matches Message
        public string MoreMatches_Text
        {
            get { return _moreMatchesText; }
            // Raises both names because the visibility binding depends on the text.
            set
            {
                if (_moreMatchesText == value) return;
                _moreMatchesText = value;
                RaisePropertyChanged("MoreMatches_Text");
                RaisePropertyChanged("MoreMatches_Visible");
            }
        }
        public bool MoreMatches_Visible
        {
            get { return SharedUtils.HasValue(MoreMatches_Text); }
        }
        #endregion

        public bool Choices_Enabled
        {
            get { return Model != null && !Model.IsReadOnly; }
        }

        public string[] ChoiceLabels
        {
            get { return FilteredChoices.Select(choice => choice.Label_Text).ToArray(); }
        }

        /// <summary>
        /// Positions in `FilteredChoices` of rows that were just deselected; -1 entries appear for
        /// rows that were not visible.
        /// </summary>
        public List<int> LastUnSelected { get; set; }
        #endregion

        public DelegateCommand ChoiceSelected_Command { get; set; }
        #endregion

        #region Commands
        /// <summary>
        /// Opens the barcode screen with `HandleBarCodeResult` as its result callback. The
        /// completion callback only handles failure: it alerts and clears `IsWaitingForData`. On
        /// success the flag stays set here.
        /// </summary>
        public void GetBarcode_Execute(object parameter)
        {
            IsWaitingForData = true;
            AppConfig.Navigation.Navigate(AppView.BarcodeCapture, new object[] { new Action<string>(HandleBarCodeResult), BarcodeConfig.Default },
                success =>
                {
                    if (!success)
                    {
                        SetAlert(AppStrings.Current.BarcodeScannerError);
                        IsWaitingForData = false;
                    }
                }
            );
        }

        /// <summary>
        /// Writes the backing field instead of `Search_Text`, so the debounce timer is not started
        /// and filtering runs at once; the property change is raised afterwards so the search bar
        /// shows the code. A null code changes nothing.
        /// </summary>
        public void HandleBarCodeResult(string scannedCode)
        {
            if (scannedCode != null)
            {
                _searchText = scannedCode;
                FilterChoices();
                RaisePropertyChanged("Search_Text");
            }
        }

        /// <summary>
        /// `parameter` is a row index into `FilteredChoices`. Taps are ignored while a filter is
        /// rebuilding the list or when the index is out of range. In spinner mode, row 0 is the
        /// blank header row, so picking it clears the answer.
        /// </summary>
        public virtual void ChoiceSelected_Execute(object parameter)
        {
            int index = (int)parameter;
            if (index < 0 || index >= FilteredChoices.Count || _isFilteringChoices)
            {
                return;
            }
            if (DisplayAsSpinner && index == 0)
            {
                ClearAnswer();
                return;
            }

            try
            {

                // Tapping a row that is already selected deselects it, in both single- and
                // multi-select modes.
                if (FilteredChoices[index].IsSelected)
                {
                    FilteredChoices[index].IsSelected = false;
                    _selectedChoices.Remove(FilteredChoices[index]);

                    RaisePropertyChanged("SelectedChoice_Text");

                    // `IgnoreDataChange` spans the save so that the `RefreshWidget(None)`
                    // triggered by it returns early instead of clearing and reapplying the
                    // selection.
                    IgnoreDataChange = true;
                    ParentVM.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline, false, true);
                    IgnoreDataChange = false;

                    // Brings back the full list after the only shown (collapsed) row is
                    // deselected.
                    if (CollapseOptionsOnSelected)
                    {
                        FilterChoices();
                    }
                }
                else
                {
                    // Single-select drops earlier picks first and records their rows so the view
                    // can redraw them. Multi-select keeps them and only adds.
                    LastUnSelected = new List<int>();
                    if (!_isMultiSelect)
                    {
                        foreach (var item in _selectedChoices)
                        {
                            LastUnSelected.Add(FilteredChoices.IndexOf(item));
                            item.IsSelected = false;
                        }
                        _selectedChoices.Clear();
                    }
                    FilteredChoices[index].IsSelected = true;
                    _selectedChoices.Add(FilteredChoices[index]);

                    RaisePropertyChanged("LastUnSelected");
                    RaisePropertyChanged("SelectedChoice_Text");

                    IgnoreDataChange = true;
                    ParentVM.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline, false, true);
                    IgnoreDataChange = false;

                    // Shrinks the list to the new pick, with `AlwaysShowOption` ahead of it when
                    // set. For example, choosing B from A to Z shows just [B], or [X, B] when X is
                    // the always-shown value.
                    if (CollapseOptionsOnSelected && _selectedChoices.Count > 0)
                    {
                        lock (FilteredChoices)
                        {
                            MoreMatches_Text = string.Empty;
                            var filteredList = new List<UIElementConfig>() { _selectedChoices[0] };
                            if (AlwaysShowOption != null)
                            {
                                filteredList.Insert(0, AlwaysShowOption);
                            }
                            FilteredChoices.Replace(filteredList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Context is attached to the exception and it is logged, not rethrown, so a bad
                // tap leaves the widget running.
                ex.Data["Form"] = ParentVM.Model.Id;
                ex.Data["Question"] = Model.QuestionText;
                ex.Data["ChoiceSelected_Exec"] = parameter;
                AppConfig.Logger.Error(this, ex);
            }

        }
        #endregion

        RowSortOrder SortOrder
        {
            get
            {
                // Parsed once from the `sortOrder` JSON attribute; the default has type `None`,
                // which means "not set".
                if (_sortOrder == null)
                {
                    _sortOrder = Model.FormElement.FromJsonAttribute<RowSortOrder>("sortOrder", new RowSortOrder() { Type = RowSortType.None });
                }
                return _sortOrder;
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds `FilteredChoices` in one of three ways: selected rows only (collapsed, no
        /// search), every choice sorted (spinner or choice list), or autocomplete matches for the
        /// search text. It then adds the spinner header row, may auto-select a lone row, and swaps
        /// the list in one `Replace` call.
        /// </summary>
        void FilterChoices()
        {
            // Hidden widgets defer the work and mark `_filterOnVisible`, except elements that are
            // always invisible, which filter anyway.
            if (!IsVisible && !Model.mTreeElement.AlwaysInvisible)
            {
                _filterOnVisible = true;
                return;//Don't apply the choice filter yet - no reason to sort if we are not displaying the list
            }
            _filterOnVisible = false;
            _isFilteringChoices = true;

            // Claims a ticket so that a later call can make this autocomplete scan give up.
            int ticket = ++_filterTicket;
            var displayChoices = new List<UIElementConfig>();
            MoreMatches_Text = string.Empty;

            var choices = Model.SelectChoices;
            // Collapsed non-search mode shows only the current selections.
            if (!Search_Visible && CollapseOptionsOnSelected && _selectedChoices.Count > 0)
            {
                foreach (var item in _selectedChoices)
                {
                    displayChoices.Add(item);
                }
            }
            else if (!Search_Visible)
            {
                // Sort precedence: the widget's own `sortOrder` attribute, then the data source's
                // sort order, then alphabetical by title text, which a horizontal choice list
                // skips.
                if (Model.Question.DataSource != null)
                {
                    var headers = Model.Question.DataSource.GetHeaderConfigs();
                    if (SortOrder.Type != RowSortType.None)
                    {
                        choices.FastSort(headers, new List<RowSortOrder>(){ SortOrder }, Model.Question.DataSource.GetDateFormat());
                    }
                    else if (Model.Question.DataSource.SortOrder != null && Model.Question.DataSource.SortOrder.Count > 0)
                    {
                        choices.FastSort(headers, Model.Question.DataSource.SortOrder, Model.Question.DataSource.GetDateFormat());
                    }
                    else if (!DisplayHorizontal || !DisplayAsChoices)
                    {
                        // `OrderBy(...).ToList()` builds a new list, so the model's own choice
                        // order is left as it was.
                        choices = choices.OrderBy(c => Model.GetDisplayTextForChoice(c, RowDisplayPosition.Title))//Always alpha sort when not explicit sort order
                                    .ToList();
                    }
                }
                for (int i = 0; i < choices.Count; i++)
                {
                    SelectChoice choice = choices[i];
                    // Reuses the selected instance, matched by choice index, so its selected state
                    // and identity carry into the new list.
                    UIElementConfig firstChecked = _selectedChoices.FirstOrDefault(s => s.Index == choice.Index);
                    if (firstChecked != null)
                    {
                        displayChoices.Add(firstChecked);
                    }
                    else
                    {
                        displayChoices.Add(GetListOption(choice, false));
                    }
                    // Colors go by row position. For example, "a|b" with three rows colors rows 0
                    // and 1, and row 2 keeps its default selected color.
                    if (OptionColors != null && OptionColors.Length > i)
                    {
                        displayChoices.Last().SelectedColor = OptionColors[i];
                    }
                    if (UnSelectedColor != null)
                    {
                        displayChoices.Last().BgColor = UnSelectedColor;
                    }
                }
            }
            else//autocomplete
            {
                // Autocomplete order: the always-shown option, then the current selections without
                // it, then search matches.
                if (AlwaysShowOption != null)
                {
                    displayChoices.Add(AlwaysShowOption);
                }
                foreach (var item in _selectedChoices)
                {
                    if (AlwaysShowOption == null || item.Choice.Value != AlwaysShowOption.Choice.Value)
                    {
                        displayChoices.Add(item);
                    }
                }
                if (_searchText.HasValue() && _searchText.Length >= 1)
                {
                    //Ensure all return options are NOT the same as already selected
                    var selectedindexes = _selectedChoices.Select(sel => sel.Index).ToList();
                    var showingBarcodeValue = GetBarcode_Visible;
                    var filter = _searchText.ToLowerSafe();
                    var filteredChoices = new List<SelectChoice>();
                    Regex regex = null;
                    if (_optionalSearchRegex.HasValue())
                    {
                        // When a regex attribute is set, the regex built from it replaces the
                        // plain substring test. If the interpolated text is empty, no regex is
                        // built and the substring test is used.
                        var regExttxt = FormulaUtils.InterpolateWithTerms(_optionalSearchRegex, filter);
                        if (regExttxt.HasValue())
                        {
                            regex = new Regex(regExttxt, RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                        }
                    }
                    foreach (var item in choices)
                    {
                        // A newer `FilterChoices` call has started; this scan's results would be
                        // stale.
                        if (ticket < _filterTicket)
                        {
                            return;//Abandon this filter task
                        }
                        // Stops once `MAXRESULTSDISPLAY` + 1 matches are found. With the default
                        // 25, 26 are collected, only 25 are shown, and the 26th only triggers the
                        // "more matches" message.
                        if (filteredChoices.Count > MAXRESULTSDISPLAY)
                        {
                            break;
                        }
                        if (!selectedindexes.Contains(item.Index))
                        {
                            if (AlwaysShowOption == null || item.Value != AlwaysShowOption.Choice.Value)
                            {
                                var code = string.Empty;
                                // The choice value itself is only searched when barcode scanning
                                // is on, so a scanned code can match it.
                                if (showingBarcodeValue)
                                {
                                    code = item.Value() ?? string.Empty;
                                }
                                var title = Model.GetDisplayTextForChoice(item, RowDisplayPosition.Title) ?? string.Empty;
                                var sub = Model.GetDisplayTextForChoice(item, RowDisplayPosition.SubLeft) ?? string.Empty;
                                var hasMatch = false;

                                if (regex != null)
                                {
                                    // Any one of value, title or sub-text matching is enough.
                                    hasMatch = regex.IsMatch(code) || regex.IsMatch(title) || regex.IsMatch(sub);
                                }
                                else
                                {
                                    hasMatch = code.ContainsIgnoreCase(filter)
                                                    || title.ContainsIgnoreCase(filter)
                                                    || sub.ContainsIgnoreCase(filter);
                                }
                                if (hasMatch)
                                {
                                    filteredChoices.Add(item);
                                }
                            }                            
                        }
                    }
                    if (filteredChoices.Count > 0)
                    {
                        for (int i = 0; i < Math.Min(MAXRESULTSDISPLAY, filteredChoices.Count); i++)
                        {
                            displayChoices.Add(GetListOption(filteredChoices[i], false));
                        }
                        if (filteredChoices.Count > MAXRESULTSDISPLAY)
                        {
                            MoreMatches_Text = string.Format(AppStrings.Current.MoreMatches, MAXRESULTSDISPLAY);
                        }
                    }
                    else if (displayChoices.Count == 0)
                    {
                        MoreMatches_Text = string.Format(AppStrings.Current.NoResults, MAXRESULTSDISPLAY);
                    }
                }
                // With no search text and nothing else to show, a data source that returned a
                // single row still shows that row.
                if (displayChoices.Count == 0 && choices.Count == 1)
                {
                    displayChoices.Add(GetListOption(choices[0], false));//Just show the returned value since it's an exact match
                }
            }
            // Offset of the first real row: 1 in spinner mode because of the blank header row,
            // otherwise 0.
            int spinnerOffset = DisplayAsSpinner ? 1 : 0;
            //insert spinner title cell
            if (DisplayAsSpinner)
            {
                // Header row with `Index` -1 and empty text; `ChoiceSelected_Execute` and
                // `ItemSelected_Execute` both treat row 0 specially in spinner mode.
                displayChoices.Insert(0, new UIElementConfig() { Label_Text = string.Empty, Index = -1 });
            }
            // Auto-selects when the list holds exactly one real row, nothing is selected, the
            // question has data source filters and the search is empty. For example, a spinner
            // list [header, X] has a count of 2 = 1 + 1.
            var doAutoselect = displayChoices.Count == (1 + spinnerOffset)
                           && _selectedChoices.Count == 0
                           && Model.HasDataSourceFilters
                           && string.IsNullOrEmpty(Search_Text);
            if (doAutoselect)
            {
                // Flagged before the swap so the row shows as selected once published.
                displayChoices[spinnerOffset].IsSelected = true;
            }
            // Same lock as the collapse path in `ChoiceSelected_Execute`, so the two replacements
            // do not interleave.
            lock (FilteredChoices)
            {
                FilteredChoices.Replace(displayChoices);
            }

            // Cleared before auto-select because `ChoiceSelected_Execute` ignores taps while
            // filtering.
            _isFilteringChoices = false;
            if (doAutoselect)
            {
                // The flag is reset first so that `ChoiceSelected_Execute` takes its select
                // branch, adding the row to `_selectedChoices` and saving, instead of toggling it
                // off.
                FilteredChoices[spinnerOffset].IsSelected = false;
                ChoiceSelected_Execute(spinnerOffset);
            }
            RaisePropertyChanged("SelectedChoice_Text");
        }

        public override void ClearAnswer()
        {
            ClearSelected(true);
        }

        /// <summary>
        /// With `saveAnswer` false only local state is reset; `RefreshWidget` uses this before
        /// reapplying the stored answer.
        /// </summary>
        void ClearSelected(bool saveAnswer)
        {
            LastUnSelected = new List<int>();
            foreach (var item in _selectedChoices)
            {
                LastUnSelected.Add(FilteredChoices.IndexOf(item));
                item.IsSelected = false;
            }
            _selectedChoices.Clear();
            if (saveAnswer)
            {
                // Clearing through the base class is what saves the cleared answer.
                base.ClearAnswer();
            }
            RaisePropertyChanged("LastUnSelected");
            RaisePropertyChanged("SelectedChoice_Text");
        }

        /// <summary>
        /// When the visible list has rows, only selections that are present in it are returned, in
        /// list order; otherwise the raw selection list is used. Returns null when nothing is
        /// selected, `SelectOneData` for the first selection in single-select mode, and
        /// `SelectMultiData` otherwise.
        /// </summary>
        public override IAnswerData GetAnswer()
        {
            List<Selection> selections = new List<Selection>();

            IEnumerable<UIElementConfig> list = FilteredChoices.HasValues()
                ? FilteredChoices.Where(c => _selectedChoices.Contains(c))
                : _selectedChoices;

            foreach (var choice in list)
            {
                selections.Add(new Selection(choice.Choice));
            }
            if (selections.Count > 0)
            {
                return _isMultiSelect
                    ? new SelectMultiData(selections)
                    : new SelectOneData(selections[0]);
            }

            return null;
        }

        #region Get/Apply Answer
        /// <summary>
        /// Rebuilds `_selectedChoices` from the model's stored answer by matching choice values. An
        /// answer of an unexpected type leaves the selection empty.
        /// </summary>
        protected virtual void ApplyAnswer()
        {
            _selectedChoices.Clear();

            if (Model.AnswerValue != null && Model.AnswerValue.Value != null)
            {
                if (_isMultiSelect)
                {
                    var data = Model.AnswerValue.Value as List<Selection>;
                    if (data == null)
                    {
                        return;
                    }
                    // Loops over the model's choices, so multi-select rows come back in choice
                    // order, not in answer order. A value seen twice is added only once.
                    foreach (var choice in Model.SelectChoices)
                    {
                        foreach (var incomingItem in data)
                        {
                            if (choice.Value() == incomingItem.GetValue())
                            {
                                if (!_selectedChoices.Any(s => s.Choice != null && s.Choice.Value == choice.Value))
                                {
                                    _selectedChoices.Add(GetListOption(choice, true));
                                }
                            }
                        }
                    }
                }
                else
                {
                    var data = Model.AnswerValue.Value as Selection;
                    if (data == null)
                    {
                        return;
                    }
                    foreach (var choice in Model.SelectChoices)
                    {
                        if (choice.Value() == data.GetValue())
                        {
                            if (_selectedChoices.Any(s => s.Choice != null && s.Choice.Value == choice.Value))
                            {
                                break;//Duplicate select choice - stop without an exception
                            }
                            _selectedChoices.Add(GetListOption(choice, true));
                            // Attaches the matched choice to the stored selection when it lacks
                            // one.
                            if (data.choice == null)
                            {
                                data.AttachChoice(choice);
                            }
                            break;
                        }
                    }
                }
            }
        }
        #endregion
        #region Widget Experience

        protected override bool ValidateConstraintsInline
        {
            get
            {
                // Turned off during a filter-driven clear so that emptying the answer does not
                // trigger inline constraint validation.
                return !_skipInlineValidation && base.ValidateConstraintsInline;
            }
        }

        /// <summary>
        /// Filter changes clear the answer and refilter. Plain data changes reload the selection
        /// and refilter, unless this widget caused them. Every other change goes to the base class,
        /// then filters if the widget just became visible with a deferred filter.
        /// </summary>
        public override void RefreshWidget(FormElementStateChange changeFlag)
        {
            // Ignores refreshes raised while the constructor is still loading the answer.
            if (_isLoadingAnswer)
            {
                return;
            }
            if (changeFlag == FormElementStateChange.Filter)
            {

                _skipInlineValidation = true;
                ClearAnswer();
                _skipInlineValidation = false;
                FilterChoices();
                return;
            }
            if (changeFlag == FormElementStateChange.None)
            {
                if (IgnoreDataChange)
                {
                    return;
                }
                //If we have chained dropdowns, the options might have changed - just needs to rerun the filter logic to check
                ClearSelected(false);
                ApplyAnswer();
                FilterChoices();
                return;
            }
            // Visibility is sampled before the base refresh so that a hidden-to-visible change can
            // be detected.
            bool wasVisible = IsVisible;
            base.RefreshWidget(changeFlag);

            if (wasVisible != IsVisible && IsVisible && _filterOnVisible)
            {
                FilterChoices();
            }
        }
        #endregion

        #region Interactions
        public InteractionType Interaction
        {
            get{
                return Model == null || Model.Question.DataSource == null ? InteractionType.None : Model.Question.DataSource.Interaction;
            }
        }
        public int InteractColumn
        {
            get
            {
                return Model == null || Model.Question.DataSource == null ? 0 : Model.Question.DataSource.InteractColumn;
            }
        }


        #region Commands
        public DelegateCommand ItemSelected_Command { get; set; }

        /// <summary>
        /// Opens the data source's interaction for the tapped row, with the row's title as the
        /// source text. A non-empty result is shown as an alert; an empty one sets
        /// `SkipRefreshView` on the parent form. Does nothing when the data source has no
        /// interaction.
        /// </summary>
        public virtual void ItemSelected_Execute(object parameter)
        {
            if (Interaction == InteractionType.None)
            {
                return;
            }
            var ds = Model.Question.DataSource;
            var index = (int)parameter;
            //The title cell used as an extra spinner holder at position 0 has no row to interact with
            if (DisplayAsSpinner && index == 0)
            {
                return;
            }
            var config = FilteredChoices[index];
            var source = config.Label_Text;
            AppConfig.Navigation.NavigateInteractionAsync(
                ds.GetInteractionForRow(config.Choice),
                   source,
                   result =>
                   {
                       if (result.HasValue())
                       {
                           SetAlert(result);
                       }
                       else
                       {
                           ParentVM.SkipRefreshView = true;
                       }
                   })
            ;

        }
        #endregion
        #endregion
        #endregion

        #region Helpers
        /// <summary>
        /// Builds one display row for a choice: texts for each display position come from the
        /// model, colors start at fixed defaults (`FilterChoices` may override them), and `Index`
        /// copies the choice index used for matching selections.
        /// </summary>
        protected UIElementConfig GetListOption(SelectChoice choice, bool isSelected)
        {
            //Don't add DataOptions to this - use DisplayFields on the SelectChoice.GetDisplayValue
            var result = new UIElementConfig()
            {
                IsSelected = isSelected,
                Index = choice.Index,
                Label_Text = Model.GetDisplayTextForChoice(choice, RowDisplayPosition.Title),
                LabelRight_Text = Model.GetDisplayTextForChoice(choice, RowDisplayPosition.TitleRight),
                SubLeft_Text = Model.GetDisplayTextForChoice(choice, RowDisplayPosition.SubLeft),
                SubRight_Text = Model.GetDisplayTextForChoice(choice, RowDisplayPosition.SubRight),
                Thumb_Url = Model.GetDisplayTextForChoice(choice, RowDisplayPosition.Thumb),
                Choice = choice,
                SelectedColor = "#00d900",
                BgColor = AppConfig.Styles.Color_UnSelectedBg,
                TextColor = "#ffffff"
            };

            // Per-row title and sub-text styles only apply to vertical choice lists whose data
            // source is the concrete `DataSource` type.
            if (DisplayAsChoices && !DisplayHorizontal)
            {
                var ds = Model.Question.DataSource as DataSource;
                if (ds != null)
                {
                    int titleIndex = ds.GetHeaderIndexForDisplayAt(RowDisplayPosition.Title);
                    int subIndex = ds.GetHeaderIndexForDisplayAt(RowDisplayPosition.SubLeft);
                    result.Label_Style = ds.GetStyleForRow(choice, titleIndex);
                    result.SubLeft_Style = ds.GetStyleForRow(choice, subIndex);
                }
            }
            
            return result;
        }
        #endregion


        public override void Dispose()
        {
            // Stops the timer and unhooks the handler before dropping it. A callback already
            // posted sees the null field and skips filtering.
            if (_filterTimer != null)
            {
                _filterTimer.Stop();
                _filterTimer.Elapsed -= HandleFilterTimerElapsed;
                _filterTimer = null;
            }
            base.Dispose();
        }

    }
    #endregion

}

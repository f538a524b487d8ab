/*
 * Backs a listing screen. It loads rows from the screen's first data source, sorts and optionally
 * groups them, and turns them into UIElementConfig items in FilteredItems, shown one page at a
 * time or as search results. Initialise resolves the screen model and its layout controls,
 * downloads the data source, works out a default filter and subscribes to messenger-hub messages
 * that reload the rows. Reload queues Load on the thread pool. Load loads the rows, SetBindIndexes
 * works out column indexes and sort order, and SetupItems sorts the rows and fills the first page.
 * Typing search text restarts a one-shot timer that runs FilterChoices. SetupItems, FilterChoices
 * and the page commands share the paging fields _currentPage, _pageSize and _disablePaging.
 */
using Synotec.Common;
using Synotec.Common.Chart;
using Synotec.Common.ServiceModel;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;
using Synotec.Mobile.Workers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using TinyMessenger;
using Timer = System.Timers.Timer;

namespace Synotec.Mobile.ViewModels
{
    /// <summary>
    /// Initialise must run before the other members, because they read Model, DataSource, RowLine
    /// and FilterBar, which it sets.
    /// </summary>
    public class ListingVM : ScreenViewModelBase<ListingScreen>
    {
        /// <summary>
        /// These subscription tokens are kept so UnSubscribeFromMessengerHub can detach the
        /// handlers registered in Initialise.
        /// </summary>
        TinyMessageSubscriptionToken _dsUpdateStartToken;
        TinyMessageSubscriptionToken _dsUpdateEndToken;
        TinyMessageSubscriptionToken _filtersToken;

        /// <summary>
        /// Read from the data source only while null, replaced by FilterState messages, and cleared
        /// when loading fails with a DataSourceFilterException.
        /// </summary>
        List<RowFormula> _userFilters;
        /// <summary>
        /// Comes from a target formula passed as the second Initialise parameter, or else from
        /// FilterBar.DefaultFilter; GetAllFilters appends it after the user filters.
        /// </summary>
        RowFormula _defaultFilter;
        /// <summary>
        /// Holds either the row found for StartAtKey or the last tapped row; PrepareInteraction
        /// substitutes this row's values into interaction values.
        /// </summary>
        RowData _lastSelected;
        /// <summary>
        /// Caps the number of search results shown and also sets the initial page size.
        /// </summary>
        const int _maxResultsDisplayed = 50;

        public bool IsUserInteracting { get; set; }

        /// <summary>
        /// Placeholder inside FilterBar.SearchRegex that FilterChoices replaces with the escaped,
        /// lower-cased search text.
        /// </summary>
        const string REGEXSEARCHTERMPARAMETER = "{{this}}";

        /// <summary>
        /// When false, SetupItems and a cleared search show every row through FilterChoices instead
        /// of a page.
        /// </summary>
        bool _usePaging;
        bool _disablePaging; //when a search is active, it will leave page size unmodified

        /// <summary>
        /// FilteredItems is created here so the locks on it and the page commands always have an
        /// instance to work on, even before the first load.
        /// </summary>
        public ListingVM()
        {
            _usePaging = true;
            _disablePaging = !_usePaging;
            _currentPage = 0;
            _pageSize = _maxResultsDisplayed;
            ItemSelected_Command = new DelegateCommand(ItemSelected_Execute);
            Filter_Command = new DelegateCommand(Filter_Execute);
            NextPage_Command = new DelegateCommand(NextPage_Execute);
            PreviousPage_Command = new DelegateCommand(PreviousPage_Execute);
            FilteredItems = new EnhancedObservableCollection<UIElementConfig>();
        }

        /// <summary>
        /// parameters[0] must be the screen's Guid; parameters[1], if present, is a string that is
        /// either a target formula or a row key to start at.
        /// </summary>
        public override void Initialise(object[] parameters)
        {
            base.Initialise(parameters);
            IsUserInteracting = false;
            Model = Screen.Get<ListingScreen>((Guid)parameters[0]);
            _titleBar = Model.Layout.GetTitleBar();
            FilterBar = Model.Layout.GetFilterBar();
            RowLine = Model.Layout.GetRowLine();
            // Only the first data source id is used; if the download or the filter read fails, a
            // critical error is set and the method returns before any message subscription is
            // made.
            try
            {
                Guid dsId = Model.DataSourceIds[0];
                DataSource = TransferScheduler.CheckAndDownloadDataSource(dsId);

                // Filters are read from storage only once, so a repeated Initialise keeps the
                // in-memory filters.
                if (_userFilters == null) { _userFilters = DataSource.ReadFilters(); }
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error(this, ex);
                SetCriticalError(ex.Message);
                return;
            }

            if (parameters.Length > 1 && parameters[1] != null)
            {
                string param = parameters[1] as string;
                // A string matching FormulaUtils.RegexTarget becomes the default filter; any other
                // string is treated as the key of the row to scroll to.
                if (FormulaUtils.RegexTarget.IsMatch(param))
                {
                    _defaultFilter = new RowFormula(param, FormulaPlaceholderType.Target, null);
                }
                else
                {
                    StartAtKey = param;
                }
            }

            // The filter bar's configured default is only used when no formula parameter was
            // passed, and it is built against the data source headers.
            if (_defaultFilter == null && !string.IsNullOrEmpty(FilterBar.DefaultFilter))
            {
                _defaultFilter = new RowFormula(FilterBar.DefaultFilter, FormulaPlaceholderType.This, DataSource.Headers);
            }

            SetTitleBar();
            // Unsubscribing first means calling Initialise again leaves exactly one handler per
            // message type instead of stacking duplicates.
            UnSubscribeFromMessengerHub();

            // Every handler ignores messages for other data sources by comparing DataSourceId.
            _dsUpdateStartToken = AppConfig.MessengerHub.Subscribe<DSUpdateStartMessage>((DSUpdateStartMessage m) =>
            {
                if (m.DataSourceId != DataSource.Id) return;
                SetBusy(true, AppStrings.Current.Loading, false);
            });

            _dsUpdateEndToken = AppConfig.MessengerHub.Subscribe<DSUpdateEndMessage>((DSUpdateEndMessage m) =>
            {
                if (m.DataSourceId != DataSource.Id) return;
                if (!string.IsNullOrWhiteSpace(m.ErrorMessage))
                {
                    SetAlert(AppStrings.Current.DataSourceUpdateError.FormatWith(m.ErrorMessage), true);
                }
                // Rows are reloaded only when the update actually changed the data; the busy
                // indicator is cleared either way, even if Load throws.
                if (m.DataSourceChanged)
                {
                    try
                    {
                        Load();
                    }
                    catch (Exception ex)
                    {
                        AppConfig.Logger.Error("ListingVM.DSUpdateEnd", ex);
                    }
                }
                SetBusy(false, null, false);
            });

            // A filter change replaces the user filters, reloads the rows and then persists the
            // filters; afterwards the busy indicator stays on only when IsLoaded is false.
            _filtersToken = AppConfig.MessengerHub.Subscribe<FilterState>((FilterState m) =>
            {
                if (m.DataSourceId != DataSource.Id) return;
                _userFilters = m.Filters;
                try
                {
                    Load();
                    DataSource.WriteFilters(_userFilters);
                }
                catch (Exception ex)
                {
                    AppConfig.Logger.Error("ListingVM.FilterState", ex);
                }
                SetBusy(!IsLoaded, AppStrings.Current.Loading, false);
            });
        }

        /// <summary>
        /// Returns false without loading when the base refuses, or when a background refresh
        /// arrives while the user is typing a search, so the list is not replaced under them.
        /// </summary>
        public override bool Reload(bool callerIsBackground, bool force)
        {
            if (!base.Reload(callerIsBackground, force)) { return false; }
            if (IsUserInteracting && callerIsBackground) return false;
            SetBusy(true, AppStrings.Current.Loading, false);
            // Load runs on a thread-pool thread, which is why it sends its UI updates through
            // Context.InvokeOnUiThread.
            ThreadPool.QueueUserWorkItem((object p) =>
            {
                Load();
            });
            return true;
        }

        /// <summary>
        /// Builds the set of columns to load. It starts from the screen's bound columns, then adds
        /// the title column (column 1 if unbound) and the columns used by display-style rules. When
        /// tapping a row opens a detail screen bound to the same data source, that screen's columns
        /// are added too, so the loaded rows can fill it.
        /// </summary>
        public void Load()
        {
            List<int> dsCols = Model.GetDSColumnBinds(DataSource.Headers);
            int titCol = RowLine.DSTitleBind.HasValue ? RowLine.DSTitleBind.Value : 1;
            dsCols.AddIfNotExists(titCol);
            dsCols = DataSource.GetDisplayRuleBinds(dsCols); //include columns bound to display style rules

            if (RowLine.Interaction != null && RowLine.Interaction.InteractionType == InteractionType.OpenScreen)
            {
                DetailScreen detScr = Screen.GetLatest<DetailScreen>(RowLine.Interaction.GetOpenKey());
                if (detScr != null && detScr.ScreenType == ScreenType.Detail && detScr.GetBindingSourceId() == DataSource.Id)
                {
                    List<int> detCols = detScr.GetDSColumnBinds(DataSource.Headers);
                    if (detCols != null)
                    {
                        foreach (int bindCol in detCols) { dsCols.AddIfNotExists(bindCol); }
                    }
                }
            }

            try
            {
                // The rows must be loaded before SetBindIndexes and SetupItems, because both read
                // DataSource.Headers and DataSource.Rows.
                DataSource.LoadRows(dsCols, false, GetAllFilters());
                SetBindIndexes();
                SetupItems();

                IsLoaded = true;
                Context.InvokeOnUiThread(() =>
                {
                    SetBusy(false, null, false);
                    RaisePropertyChanged(nameof(IsLoaded));
                });
            }
            catch (Exception ex)
            {
                IsLoaded = false;
                // A filter that the data source rejects is cleared and saved as an empty list, so
                // the next load does not fail on the same filters again.
                if (ex is DataSourceFilterException)
                {
                    _userFilters?.Clear();
                    DataSource.WriteFilters(_userFilters ?? new List<RowFormula>());
                }
                Context.InvokeOnUiThread(() => { SetCriticalError(ex.Message, ex); });
            }
        }

        /// <summary>
        /// User filters come first and the default filter is added last. The default is skipped
        /// only when OverrideDefaultFilter is set to true; a null or false value keeps it.
        /// </summary>
        List<RowFormula> GetAllFilters()
        {
            List<RowFormula> allFilters = new List<RowFormula>();
            if (_userFilters != null) { allFilters.AddRange(_userFilters); }
            if (_defaultFilter != null)
            {
                if (!FilterBar.OverrideDefaultFilter.HasValue || !FilterBar.OverrideDefaultFilter.Value)
                {
                    allFilters.Add(_defaultFilter);
                }
            }
            return allFilters;
        }

        /// <summary>
        /// Turns the row line's column binds into column indexes, with -1 marking a missing or
        /// invalid bind. It also picks the text styles, the row background, the sort order and the
        /// grouping.
        /// </summary>
        void SetBindIndexes()
        {
            GroupBy = null;
            TitleColumnIndex = DataSource.GetColumnIndexIfInRange(RowLine.DSTitleBind); //invalid bind index will have value -1
            TitleStyle = RowLine.DSTitleStyle ?? new ScreenDesignFontStyle();
            TitleRightColumnIndex = DataSource.GetColumnIndexIfInRange(RowLine.DSTitleRightBind);
            TitleRightStyle = RowLine.DSTitleRightStyle;
            SubLeftColumnIndex = DataSource.GetColumnIndexIfInRange(RowLine.DSSubtitleBind);
            SubLeftStyle = RowLine.DSSubtitleStyle;
            SubRightColumnIndex = DataSource.GetColumnIndexIfInRange(RowLine.DSSubtitleRightBind);
            SubRightStyle = RowLine.DSSubtitleRightStyle;
            ThumbColumnIndex = DataSource.GetColumnIndexIfInRange(RowLine.DSThumbnailBind);
            ThumbColumnType = ThumbColumnIndex != -1 ? DataSource.Headers[ThumbColumnIndex].DataType : ItemDataType.String;
            DefaultRowBg = !string.IsNullOrEmpty(RowLine.DSRowBg) ? RowLine.DSRowBg : "FFFFFF";
            OrderBy = FilterBar.DSOrderBind ?? RowLine.DSOrderBind;
            // With no configured sort, rows are sorted ascending on the first valid column among
            // title, title right, subtitle and subtitle right, else column 1. For example, title =
            // -1 and title right = 3 gives header 3.
            if (OrderBy == null)
            {
                OrderBy = new RowSortOrder() { Type = RowSortType.Asc };
                OrderBy.Header = TitleColumnIndex != -1 ? TitleColumnIndex
                    : (TitleRightColumnIndex != -1 ? TitleRightColumnIndex
                    : (SubLeftColumnIndex != -1 ? SubLeftColumnIndex
                    : (SubRightColumnIndex != -1 ? SubRightColumnIndex
                    :1)));
            }
            // The chosen header is checked against the data source, and an out-of-range value
            // falls back to column 0.
            int orderIndex = DataSource.GetColumnIndexIfInRange(OrderBy.Header);
            OrderBy.Header = orderIndex != -1 ? orderIndex : 0;
            // The filter bar's grouping takes precedence over the row line's grouping column,
            // which is always sorted ascending; a header at or beyond the header count drops
            // grouping.
            GroupBy = FilterBar.DSGroupBind;
            if (GroupBy == null)
            {
                if (RowLine.DSGroupByBind.HasValue) { GroupBy = new RowSortOrder() { Header = RowLine.DSGroupByBind.Value, Type = RowSortType.Asc }; }
            }
            if (GroupBy != null && GroupBy.Header >= DataSource.Headers.Count) { GroupBy = null; }

            DefaultGroupBg = !string.IsNullOrEmpty(FilterBar.DSGroupBg) ? FilterBar.DSGroupBg : AppConfig.Styles.Color_QuestionTextBg;
            GroupByStyle = FilterBar.DSGroupStyle;
            // When no group style is configured, group headers use large, bold, dark text.
            if (GroupByStyle == null)
            {
                GroupByStyle = new ScreenDesignFontStyle
                {
                    Size = ScreenDesignFontSize.Large,
                    Color = AppConfig.Styles.Color_TextDark,
                    Decor = ScreenDesignFontDecor.Bold
                };
            }
        }

        /// <summary>
        /// Sorts all rows, recreates the search timer and shows the first batch of items; Load
        /// calls it after SetBindIndexes, and Search_Text expects the timer it creates.
        /// </summary>
        public void SetupItems()
        {
            List<RowSortOrder> sortOrder = new List<RowSortOrder> { OrderBy };
            if (GroupBy != null)
            {
                // By default the group key is inserted before the order key, so rows of one group
                // stay together; "Order then Group" puts the order key first instead.
                int grInd = FilterBar.SortPriority == "Order then Group" ? 1 : 0;
                sortOrder.Insert(grInd, GroupBy);
            }
            DataSource.Rows.FastSort(DataSource.Headers, sortOrder, DataSource.GetDateFormat());

            // The old handler is detached before the timer is replaced, so one pause in typing
            // fires only the new timer's handler.
            if (_filterTimer != null) { _filterTimer.Elapsed -= HandleElapsed; }
            _filterTimer = new Timer(500) { AutoReset = false };
            _filterTimer.Elapsed += HandleElapsed;
            // The start key is applied only on the first setup. The page is the row index divided
            // by the page size, so row 120 with a page size of 50 opens page 2.
            if (_firstRun && !string.IsNullOrEmpty(StartAtKey))
            {
                //display page holding the selected Key when paging is active or start at key
                _lastSelected = DataSource.Rows.FirstOrDefault(i => i.GetValue() == StartAtKey);
                if (_lastSelected != null)
                {
                    int rowInd = DataSource.Rows.IndexOf(_lastSelected);
                    _currentPage = rowInd / _pageSize;
                }
            }
            _firstRun = false;

            // A page past the first is shown directly. Page 0 goes through PreviousPage_Execute,
            // which keeps the page at 0 and resets _disablePaging, or through FilterChoices when
            // paging is off.
            if (_currentPage > 0)
            {
                int index = _currentPage * _pageSize;
                var rows = DataSource.Rows.Skip(index).Take(_pageSize).ToArray();
                List<UIElementConfig> pageItems = new List<UIElementConfig>(rows.Length);
                for (int i = 0; i < rows.Length; i++)
                {
                    pageItems.Add(GetUIElementForItem(rows[i], i));
                }
                // FilteredItems is replaced from worker and timer threads, so each replacement is
                // done under a lock on the collection.
                lock (FilteredItems) { FilteredItems.Replace(pageItems); }
            }
            else
            {
                if (_usePaging) { PreviousPage_Execute(null); }
                else { FilterChoices(); }
            }
        }

        #region Filters

        /// <summary>
        /// Never null through the setter's equality check; FilterChoices still guards against null.
        /// </summary>
        string _searchText = string.Empty;

        /// <summary>
        /// Runs on a timer thread once the 500 ms timer started by Search_Text elapses.
        /// </summary>
        private void HandleElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            FilterChoices();
        }

        /// <summary>
        /// Replaces the This placeholders in the value with the values of _lastSelected. It returns
        /// a new interaction, so the configured RowLine interaction is never rewritten.
        /// </summary>
        protected override ScreenDesignInteraction PrepareInteraction(ScreenDesignInteraction interaction, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                bool serializeUsingConfig = interaction.OpensScreenWithFormulaParameter();
                value = FormulaUtils.ReplaceWithRowValues(value, _lastSelected, DataSource.Headers,
                    FormulaPlaceholderType.This, serializeUsingConfig);
            }
            return new ScreenDesignInteraction
            {
                InteractionType = interaction.InteractionType,
                InteractScreen = interaction.InteractScreen,
                InteractValue = value
            };
        }

        /// <summary>
        /// Does nothing while a critical error is shown. A screen that never loaded is
        /// force-reloaded as a foreground caller; otherwise the busy indicator is cleared and
        /// IsLoaded is raised again so the view refreshes.
        /// </summary>
        public override void OnResume()
        {
            if (!HasCriticalError)
            {
                base.OnResume();
                IsUserInteracting = false;
                if (!IsLoaded) { Reload(false, true); }
                else
                {
                    SetBusy(false, null, false);
                    RaisePropertyChanged(nameof(IsLoaded));
                }
            }
        }

        public DataSource DataSource { get; set; }
        public bool IsLoaded { get; set; }

        /// <summary>
        /// False whenever the model, layout, row line or its interaction is missing, or the
        /// interaction type is None.
        /// </summary>
        public bool InteractionEnabled
        {
            get {
                if (Model == null || Model.Layout == null || Model.Layout.GetRowLine() == null) { return false; }
                if (Model.Layout.GetRowLine().Interaction == null) { return false; }
                return Model.Layout.GetRowLine().Interaction.InteractionType != InteractionType.None;
            }
        }

        public string EmptyList_Text
        {
            get { return string.Format(AppStrings.Current.ScreenIsEmpty, Title); }
        }

        public string StartAtKey { get; set; }

        #endregion Filters

        #region ItemSelected

        public ListingDesignControl FilterBar { get; private set; }

        public bool Filter_Visible { get { return FilterBar != null && FilterBar.AllowFilter == true; } }

        public string Filter_Text { get { return AppStrings.Current.Filter; } }

        public DelegateCommand Filter_Command { get; private set; }

        /// <summary>
        /// Opens the filter view with this data source's id and the current user filter list.
        /// </summary>
        public void Filter_Execute(object parameter)
        {
            AppConfig.Navigation.Navigate(AppView.Filter, new object[] { DataSource.Id, new FilterState { Filters = _userFilters } });
        }

        /// <summary>
        /// Switching the timer off and on restarts its 500 ms countdown, so FilterChoices runs only
        /// after typing pauses. Setting IsUserInteracting makes Reload turn away background
        /// refreshes.
        /// </summary>
        public string Search_Text
        {
            get { return _searchText; }
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    _filterTimer.Enabled = false;
                    _filterTimer.Enabled = true;
                    IsUserInteracting = true;
                }
            }
        }

        /// <summary>
        /// Each filter adds ", " plus its header name, and Substring(2) removes the leading
        /// separator, so Name and City give "Filter: Name, City". A single filter with an empty
        /// name leaves only ", ", which falls back to the default hint.
        /// </summary>
        public virtual string Search_Hint
        {
            get
            {
                if (_userFilters != null && _userFilters.Count > 0)
                {
                    string colNames = string.Empty;
                    foreach (var filter in _userFilters) { colNames += $", {filter.HeaderName}"; }
                    if (colNames.Length > 2) { return $"{AppStrings.Current.Filter}: {colNames.Substring(2)}"; }
                }
                return AppStrings.Current.AutoCompleteHint;
            }
        }

        /// <summary>
        /// Each FilterChoices run takes a new ticket. An older run that sees a higher ticket
        /// returns without touching FilteredItems.
        /// </summary>
        int _filterTicket; //Tracks the most recent, so we don't display outdated results.
        Timer _filterTimer;

        /// <summary>
        /// Needs at least two characters of search text; anything shorter, including a cleared box,
        /// returns to normal page display. While a search is active, _disablePaging hides the page
        /// buttons.
        /// </summary>
        void FilterChoices()
        {
            int currTicket = ++_filterTicket;
            List<UIElementConfig> newItems = new List<UIElementConfig>();
            MoreMatches_Text = string.Empty;
            _disablePaging = true; //will keep pageSize unmodified

            if (_searchText != null && _searchText.Length >= 2)
            {
                string searchText = _searchText.ToLowerSafe();
                // Distinct collapses repeated indexes, such as several unbound columns that are
                // all -1.
                List<int> searchViscolumns = new List<int> { TitleColumnIndex, TitleRightColumnIndex, SubLeftColumnIndex, SubRightColumnIndex };
                searchViscolumns = searchViscolumns.Distinct().ToList();
                List<RowData> searchedRows = new List<RowData>();
                // The plain substring pass runs only when no search regex is configured. It stops
                // after collecting 51 rows, one more than the cap, so more matches can be
                // reported.
                if (!FilterBar.SearchRegex.HasValue())
                { // if search regex for the filter doesn't have any value, we look for the matching rows
                    foreach (RowData row in DataSource.Rows)
                    {
                        if (currTicket < _filterTicket) return; //There has been another go that started after this one.
                        if (searchedRows.Count > _maxResultsDisplayed) { break; }
                        if (row.MatchesText(searchText, searchViscolumns))
                        {
                            searchedRows.Add(row);
                        }
                    }
                }
                //Evaluating a regex object expressed in the validation configuration, which can be committed as a like-to-like match
                Regex validationRegx = !string.IsNullOrEmpty(FilterBar.SearchRegex) ? new Regex(FilterBar.SearchRegex.Replace(REGEXSEARCHTERMPARAMETER, Regex.Escape(searchText)), RegexOptions.IgnoreCase | RegexOptions.Compiled)
                    //by default any word of the search text is a match
                    : new Regex(@"(" + string.Join("|", searchText.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Regex.Escape)) + ")", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                List<(int Occur, int Length, RowData row)> results = new List<(int Occur, int Length, RowData row)>();
                // results is still empty here, so this checks whether the plain pass left room
                // under the cap of 50.
                if (results.Count + searchedRows.Count <= _maxResultsDisplayed)
                {
                    foreach (RowData row in DataSource.Rows)
                    {
                        if (currTicket < _filterTicket) return; //There has been another go that started after this one.
                        // Rows already found by the plain pass are skipped by comparing their key
                        // values, so no row is listed twice.
                        if (searchedRows.Any(i => i.GetValue() == row.GetValue())) continue; //Avoid duplicates
                        var m = row.RegexMatches(validationRegx, searchViscolumns);
                        if (m.HasValues())
                        {
                            // Each regex hit records how many matches the row had and the length
                            // of its longest match.
                            results.Add((m.Count(), m.Max(match => match.Length), row));
                        }
                    }
                }

                #region <<Search results in relevance order>>
                // Regex hits go after the plain matches, longest match first and then most
                // matches. For example, a row with a 5-character match ranks above a row with four
                // 3-character matches.
                searchedRows.AddRange(results.OrderByDescending(m => m.Length).ThenByDescending(m => m.Occur).Select(m => m.row)); //relevance order
                #endregion

                // At most 50 items are shown; the 51st row only triggers the "more matches" text.
                if (searchedRows.Count > 0)
                {
                    for (int i = 0; i < Math.Min(_maxResultsDisplayed, searchedRows.Count); i++)
                    {
                        newItems.Add(GetUIElementForItem(searchedRows[i], i));
                    }
                    if (searchedRows.Count > _maxResultsDisplayed)
                    {
                        MoreMatches_Text = string.Format(AppStrings.Current.MoreMatches, _maxResultsDisplayed);
                    }
                }
            }
            else
            {
                //The Clear Button on the search box has been clicked
                _disablePaging = !_usePaging;
                // With paging on, PreviousPage_Execute shows the first page and the method returns
                // before replacing FilteredItems with the empty list.
                _currentPage = 0;
                if (_usePaging) { PreviousPage_Execute(null); return; }
            }

            lock (FilteredItems) { FilteredItems.Replace(newItems); }
        }
        #endregion Filters

        #region Items Display

        /// <summary>
        /// _currentPage is zero-based; _pageSize stays at the initial 50 set in the constructor.
        /// </summary>
        private int _currentPage;
        private int _pageSize;
        /// <summary>
        /// Cleared after the first SetupItems, so StartAtKey picks the page only once.
        /// </summary>
        private bool _firstRun = true;

        public ListingDesignControl RowLine { get; private set; }

        public RowSortOrder OrderBy { get; private set; }

        public RowSortOrder GroupBy { get; private set; }

        public int TitleColumnIndex { get; private set; }

        public int TitleRightColumnIndex { get; private set; }

        public int SubLeftColumnIndex { get; private set; }

        public int SubRightColumnIndex { get; private set; }

        public int ThumbColumnIndex { get; private set; }

        public ItemDataType ThumbColumnType { get; private set; }

        public ScreenDesignFontStyle TitleStyle { get; private set; }

        public ScreenDesignFontStyle TitleRightStyle { get; private set; }

        public ScreenDesignFontStyle SubLeftStyle { get; private set; }

        public ScreenDesignFontStyle SubRightStyle { get; private set; }

        public ScreenDesignFontStyle GroupByStyle { get; private set; }

        public EnhancedObservableCollection<UIElementConfig> FilteredItems { get; private set; }

        public string MoreMatches_Text { get; set; }

        public DelegateCommand ItemSelected_Command { get; set; }

        /// <summary>
        /// The parameter is an index into FilteredItems, the same value GetUIElementForItem stores
        /// in Index. The value passed on is the literal InteractValue if set, else the cell at
        /// InteractValueBind, else an empty string, plus the cell in the sort column.
        /// </summary>
        public virtual void ItemSelected_Execute(object parameter)
        {
            if (RowLine.Interaction == null) { return; }
            if (RowLine.Interaction.InteractionType == InteractionType.None) { return; }
            int o = (int)parameter;
            // _lastSelected is set before RunInteraction, so PrepareInteraction reads the tapped
            // row.
            _lastSelected = FilteredItems[o].DSItem;
            bool hasValue = RowLine.Interaction.InteractValue.HasValue();
            string optValue = hasValue ? RowLine.Interaction.InteractValue : RowLine.Interaction.InteractValueBind.HasValue
                ? _lastSelected.Data[RowLine.Interaction.InteractValueBind.Value] : string.Empty;

            RunInteraction(RowLine.Interaction, optValue, _lastSelected.Data[OrderBy.Header]);
        }

        string DefaultRowBg { get; set; }

        /// <summary>
        /// index is the item's position in the current page or result list, not in the data source,
        /// and is stored only when rows are interactive.
        /// </summary>
        UIElementConfig GetUIElementForItem(RowData item, int index)
        {
            UIElementConfig ui = new UIElementConfig { DSItem = item };
            // Conditional styles are switched off only when the title bar is a
            // ListingDesignControl with DSDisableCondStyles set to true.
            bool disableCondStyles = (_titleBar as ListingDesignControl)?.DSDisableCondStyles == true;
            if (DataSource != null)
            {
                var ds = DataSource;
                ui.Label_Text = item.CellString(TitleColumnIndex).ConvertNewLines();
                ui.Label_Style = ds.GetStyleForRow(item, TitleColumnIndex, TitleStyle, disableCondStyles);
                ui.LabelRight_Text = item.CellString(TitleRightColumnIndex).ConvertNewLines();
                ui.LabelRight_Style = ds.GetStyleForRow(item, TitleRightColumnIndex, TitleRightStyle, disableCondStyles);
                ui.SubLeft_Text = item.CellString(SubLeftColumnIndex).ConvertNewLines();
                ui.SubLeft_Style = ds.GetStyleForRow(item, SubLeftColumnIndex, SubLeftStyle, disableCondStyles);
                ui.SubRight_Text = item.CellString(SubRightColumnIndex).ConvertNewLines();
                ui.SubRight_Style = ds.GetStyleForRow(item, SubRightColumnIndex, SubRightStyle, disableCondStyles);
                // A thumbnail is added only for a column index above 0, which excludes both
                // unbound columns (-1) and column 0. Icon columns give an icon name; every other
                // type is turned into a hyperlink.
                if (ThumbColumnIndex > 0)
                {
                    string val = item.CellString(ThumbColumnIndex);
                    if (ThumbColumnType == ItemDataType.Icon) { ui.Thumb_Icon = val; }
                    else { ui.Thumb_Url = val.GetHyperlink(); }
                }
                ui.BgColor = GetRowBackgroundColor(item);
            }
            else
            {
                ui.Label_Text = item.GetLabel();
            }

            if (InteractionEnabled)
            {
                ui.HasInteraction = true;
                ui.Index = index;
            }
            return ui;
        }

        /// <summary>
        /// Uses DefaultRowBg unless a background column is bound; otherwise the data source picks
        /// the row's colour, with DefaultRowBg as the fallback.
        /// </summary>
        public string GetRowBackgroundColor(RowData item)
        {
            if (!RowLine.DSRowBgBind.HasValue)
            {
                return DefaultRowBg;
            }
            return DataSource.GetColourForRow(item, RowLine.DSRowBgBind.Value, DefaultRowBg);
        }

        string DefaultGroupBg { get; set; }

        /// <summary>
        /// Applies the conditional colour from the group column only when the group's conditional
        /// target is Background, so GroupBy must be non-null in that case.
        /// </summary>
        public string GetGroupByBackgroundColor(RowData item)
        {
            if (FilterBar.GroupConditionalTarget != ScreenDesignStyleTarget.Background) // if target is not Background
            {
                return DefaultGroupBg;
            }
            return DataSource.GetColourForRow(item, GroupBy.Header, DefaultGroupBg);
        }

        /// <summary>
        /// Applies conditional text styling to group headers only when the target is Foreground;
        /// otherwise the fixed GroupByStyle is returned.
        /// </summary>
        public ScreenDesignFontStyle GetGroupByStyle(RowData item)
        {
            bool disableCondStyles = (_titleBar as ListingDesignControl)?.DSDisableCondStyles == true;
            if (FilterBar.GroupConditionalTarget != ScreenDesignStyleTarget.Foreground)
            {
                return GroupByStyle;
            }
            return DataSource.GetStyleForRow(item, GroupBy.Header, GroupByStyle, disableCondStyles);
        }

        public string NextPage_Text { get { return AppStrings.Current.ViewNext; } }

        /// <summary>
        /// Visible while rows remain past the current page. With 120 rows and a page size of 50,
        /// page 1 shows it (120 &gt; 100) and page 2 does not (120 &gt; 150 is false).
        /// </summary>
        public bool NextPage_Visible { get { return !_disablePaging && DataSource.Rows.Count > (_currentPage + 1) * _pageSize; } }

        public DelegateCommand NextPage_Command { get; set; }

        /// <summary>
        /// Clearing _disablePaging brings the page buttons back. The start index is clamped to the
        /// row count, so stepping past the end yields an empty page instead of skipping beyond the
        /// list.
        /// </summary>
        public virtual void NextPage_Execute(object parameter)
        {
            _disablePaging = false;
            _currentPage++;
            int startIndex = Math.Min(_currentPage * _pageSize, DataSource.Rows.Count);
            var rows = DataSource.Rows.Skip(startIndex).Take(_pageSize).ToArray();
            List<UIElementConfig> pageItems = new List<UIElementConfig>(rows.Length);
            for (int i = 0; i < rows.Length; i++) { pageItems.Add(GetUIElementForItem(rows[i], i)); }
            lock (FilteredItems) { FilteredItems.Replace(pageItems); }
        }

        public string PreviousPage_Text { get { return AppStrings.Current.ViewPrevious; } }

        public bool PreviousPage_Visible { get { return !_disablePaging && _currentPage > 0; } }

        public DelegateCommand PreviousPage_Command { get; set; }

        /// <summary>
        /// Clamps at page 0, which is why SetupItems and FilterChoices call it from page 0 to
        /// redisplay the first page.
        /// </summary>
        public virtual void PreviousPage_Execute(object parameter)
        {
            _disablePaging = false;
            _currentPage = Math.Max(_currentPage - 1, 0);
            int startIndex = _currentPage * _pageSize;
            var rows = DataSource.Rows.Skip(startIndex).Take(_pageSize).ToArray();
            List<UIElementConfig> pageItems = new List<UIElementConfig>(rows.Length);
            for (int i = 0; i < rows.Length; i++) { pageItems.Add(GetUIElementForItem(rows[i], i)); }
            lock (FilteredItems) { FilteredItems.Replace(pageItems); }
        }
        #endregion Items Display

        #region IDisposable

        /// <summary>
        /// Each token is removed and then nulled, so calling this again, as Initialise and Dispose
        /// both do, is a no-op.
        /// </summary>
        private void UnSubscribeFromMessengerHub()
        {
            if (_dsUpdateStartToken != null)
            {
                AppConfig.MessengerHub.Unsubscribe<DSUpdateStartMessage>(_dsUpdateStartToken);
                _dsUpdateStartToken = null;
            }
            if (_dsUpdateEndToken != null)
            {
                AppConfig.MessengerHub.Unsubscribe<DSUpdateEndMessage>(_dsUpdateEndToken);
                _dsUpdateEndToken = null;
            }
            if (_filtersToken != null)
            {
                AppConfig.MessengerHub.Unsubscribe<FilterState>(_filtersToken);
                _filtersToken = null;
            }
        }

        /// <summary>
        /// The timer is detached, stopped and released before the messenger subscriptions are
        /// removed and the base class is disposed.
        /// </summary>
        public override void Dispose()
        {
            if (_filterTimer != null)
            {
                _filterTimer.Elapsed -= HandleElapsed;
                _filterTimer.Stop();
                _filterTimer.Dispose();
                _filterTimer = null;
            }
            UnSubscribeFromMessengerHub();
            base.Dispose();
        }

        #endregion IDisposable
    }
}

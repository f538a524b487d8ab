/*
 * Drives a list screen over one data source, and supports live search. InitialiseModel resolves
 * the screen, its filter bar and row-line designs, the data source and the filters, then
 * subscribes to hub messages that reload the list. Load reads the rows with all active filters,
 * resolves column indexes, and sorts the rows by order and group. It then runs FilterRows, which
 * narrows the rows by the search text and hands them to UpdateListUI. UpdateListUI builds
 * FilteredRows, the flat list the list view draws, with group headers inserted. GetListItem turns
 * each FilteredRows entry into a list item, and ItemTapped runs the row-line interaction for the
 * tapped entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Synotec.Common;
using Synotec.Mobile.Models;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Pages;
using Synotec.Mobile.UI;
using Synotec.Mobile.Workers;
using ServiceStack.Text;
using TinyMessenger;

namespace Synotec.Mobile.Presenters
{
    public class ListingPR : ScreenPresenterBase<ListingScreen, ListingVPage>
    {
        /// <summary>
        /// Hub subscription tokens are kept so UnSubscribeFromMessengerHub can remove them; without
        /// this, a second InitialiseModel or Dispose would leave handlers firing on a dead
        /// presenter.
        /// </summary>
        TinyMessageSubscriptionToken _dsUpdateStartToken;
        TinyMessageSubscriptionToken _dsUpdateEndToken;
        TinyMessageSubscriptionToken _filtersToken;

        /// <summary>
        /// Set when the search text changes and cleared in OnResume; while it is true,
        /// ReloadInternal refuses background reloads so the list does not change under the user's
        /// typing.
        /// </summary>
        public bool IsUserInteracting { get; set; }

        /// <summary>
        /// Read from the data source's stored filters, replaced by each matching FilterState
        /// message, written back after Load, and cleared and re-saved when Load hits a
        /// DataSourceFilterException.
        /// </summary>
        List<RowFormula> _userFilters;
        /// <summary>
        /// Comes from a target formula passed as the second launch parameter, or else from the
        /// filter bar's DefaultFilter; GetAllFilters leaves it out when OverrideDefaultFilter is
        /// true.
        /// </summary>
        RowFormula _defaultFilter;

        /// <summary>
        /// The row whose values PrepareInteraction substitutes into an interaction value; it is set
        /// on tap, or from StartAtKey on the first SetupItems.
        /// </summary>
        RowData _lastSelected;
        bool _disableCondStyles;

        /// <summary>
        /// Caps search results; FilterRows hands up to one extra row to UpdateListUI so it can tell
        /// there were more matches and show the MoreMatches text.
        /// </summary>
        const int _maxResultsDisplayed = 50;
        /// <summary>
        /// Placeholder in FilterBar.SearchRegex that is replaced by the escaped, lower-cased search
        /// text.
        /// </summary>
        const string REGEXSEARCHTERMPARAMETER = "{{this}}";

        /// <summary>
        /// Debounce delay: each keystroke reschedules FilterRows this many milliseconds ahead.
        /// </summary>
        public const int FILTER_DELAY_MS = 500;

        public ListingPR()
        {
            // Created here so the visibility lambdas set up in InitialisePage can read Count
            // before any Load has run.
            FilteredRows = new List<RowData>();
        }

        BackgroundScheduler _filterScheduler;
        /// <summary>
        /// parameters[0] must be the screen Guid (the cast throws otherwise), and the optional
        /// parameters[1] is either a target formula or a row key.
        /// </summary>
        protected override void InitialiseModel(params object[] parameters)
        {
            base.InitialiseModel(parameters); 

            // FilterRows runs through this scheduler, so search filtering happens off the calling
            // thread and repeated Schedule calls delay it.
            _filterScheduler = BgWorker.GetScheduler(FilterRows);

            IsUserInteracting=false;
            Model = Screen.Get<ListingScreen>((Guid) parameters[0]);
            FilterBar = Model.Layout.GetFilterBar();
            RowLine = Model.Layout.GetRowLine();
            var navDesign = GetNavBarDesign() as ListingDesignControl;
            // The flag is passed to every GetStyleForRow call to switch off conditional cell
            // styles.
            if (navDesign != null)
                _disableCondStyles = navDesign.DSDisableCondStyles.IsTrue();

            try
            {
                // Only the first data source id is used. Any failure while fetching it is logged
                // and shown as a critical error, and the method returns before subscribing to any
                // messages.
                Guid dsId = Model.DataSourceIds[0];
                DataSource = TransferScheduler.CheckAndDownloadDataSource(dsId);

                // Use filters from persister?
                if(_userFilters == null)
                    _userFilters = DataSource.ReadFilters();
                
            }
            catch (Exception x)
            {
                AppConfig.Logger.Error(x);
                ShowCriticalError(x.Message, x);
                return;
            }

            if (parameters.Length > 1 && parameters[1] != null)
            {
                // Parameter can also be key 
                string formulaOrKey = parameters[1] as string;
                // A string that matches the target-placeholder pattern becomes the default filter;
                // any other string is taken as the key of the row to start at.
                if (FormulaUtils.RegexTarget.IsMatch(formulaOrKey))
                    _defaultFilter = new RowFormula(formulaOrKey, FormulaPlaceholderType.Target);
                else
                    StartAtKey = formulaOrKey;
            }

            // The filter bar's default only applies when the launch parameter did not already
            // supply a filter; it is built with the This placeholder resolved against the data
            // source headers.
            if(_defaultFilter == null && FilterBar.DefaultFilter.HasValue())            
                _defaultFilter = new RowFormula(FilterBar.DefaultFilter, FormulaPlaceholderType.This, DataSource.Headers);

            // Drops any earlier subscriptions first so re-initialising never leaves two handlers
            // per message.
            UnSubscribeFromMessengerHub();
            _dsUpdateStartToken = AppConfig.MessengerHub.Subscribe<DSUpdateStartMessage>((m)=>
            {
                // Messages for other data sources are ignored; the same check guards all three
                // handlers.
                if (m.DataSourceId != DataSource.Id)
                    return;

                SetBusy(true, VirtualUI.T.Loading);
            });

            _dsUpdateEndToken = AppConfig.MessengerHub.Subscribe<DSUpdateEndMessage>((m)=>
            {
                if (m.DataSourceId != DataSource.Id)
                    return;

                // Update errors are shown to the user, but the list is only rebuilt when the
                // message says the data actually changed. A Load failure here is logged, and the
                // busy state is cleared either way.
                if (!string.IsNullOrWhiteSpace(m.ErrorMessage))
                    ShowAlert(string.Format(VirtualUI.T.DataSourceUpdateError, m.ErrorMessage));

                if(m.DataSourceChanged)
                {
                    try
                    {
                        Load();
                    }
                    catch(Exception x)
                    {
                        AppConfig.Logger.Error(x);
                    }
                }

                SetBusy(false);
            });

            _filtersToken = AppConfig.MessengerHub.Subscribe<FilterState>((m) =>
            {
                if (m.DataSourceId != DataSource.Id)
                    return;
            
                // The new filter set replaces the old one completely. It is then used by Load
                // through GetAllFilters and saved only after Load returns.
                _userFilters = m.Filters;

                try
                {
                Load();
                DataSource.WriteFilters(_userFilters);
                }
                catch (Exception x)
                {
                    AppConfig.Logger.Error(x);
                }

                // Busy stays on when Load did not leave the list loaded, for example after a
                // critical error.
                SetBusy(!IsLoaded, VirtualUI.T.Loading);
            });
        }

        /// <summary>
        /// Makes SetupItems apply StartAtKey only on the first load, so later reloads do not move
        /// the selection back.
        /// </summary>
        bool _firstRun = true;
        protected override void InitialisePage()
        {
            base.InitialisePage();

            Page.SearchBox.Set(placeholderFn:SearchHint, textChanged:(_)=>
            {
                // Each change pushes the filter run FILTER_DELAY_MS further out, so typing quickly
                // produces one FilterRows call after the pause.
                _filterScheduler.Schedule(FILTER_DELAY_MS);
                IsUserInteracting = true;
            });
            Page.FilterBtn.Set(
                visibleFn: v => FilterBar != null && FilterBar.AllowFilter.IsTrue(), 
                tapped: ()=>AppConfig.Navigation.Navigate(AppView.Filter, DataSource.Id, new FilterState{Filters=_userFilters})
            );

            // The list view and the empty placeholder are shown or hidden purely by whether
            // FilteredRows has entries.
            Page.ItemsList.Set(GetListItem, ItemTapped, visibleFn: v=>FilteredRows.Count > 0);      
            Page.EmptyList.VisibleFn = v => FilteredRows.Count == 0;
            Page.EmptyList.Title.TextFn = v=>string.Format(VirtualUI.T.ScreenIsEmpty, Title);
            Page.EmptyList.Icon.Icon = SystemIcon.List.ToString();
        }

        protected override ScreenDesignControlBase GetNavBarDesign()
        {
            return Model?.Layout.GetTitleBar();
        }
        
        /// <summary>
        /// Returns false without loading when the base class declines, or when a background caller
        /// would disturb a user who is typing. Otherwise it shows the busy state and loads
        /// synchronously.
        /// </summary>
        protected override bool ReloadInternal(bool callerIsBackground, bool force)
        {
            if(!base.ReloadInternal(callerIsBackground, force))
                return false;

            if (IsUserInteracting && callerIsBackground)
                return false;

            SetBusy(true, VirtualUI.T.Loading);

            Load();

            return true;
        }

        /// <summary>
        /// The order of steps matters. SetBindIndexes needs the loaded headers, SetupItems sorts by
        /// the OrderBy and GroupBy it sets, and IsLoaded must be true before FilterRows publishes
        /// the list. Any exception marks a critical error, which makes OnResume return early
        /// afterwards.
        /// </summary>
        public void Load()
        {            
            try
            {
                List<int> dsBinds = Model.GetDSColumnBinds(DataSource.Headers);
                // When the row line has no title bind, column 1 is used as the title bind.
                int titleBind = RowLine.DSTitleBind != null ? RowLine.DSTitleBind.Value : 1;
                dsBinds.AddIfNotExists(titleBind);  // Ensure Title bind gets loaded - it is used for ordering

                // The column list is widened with the columns that display rules need, so
                // conditional styles and colours have their data loaded.
                dsBinds = DataSource.GetDisplayRuleBinds(dsBinds);
                DataSource.LoadRows(dsBinds, filters:GetAllFilters());
                SetBindIndexes();
                SetupItems();
                IsLoaded=true;
                FilterRows();
                SetBusy(false);
            }
            catch (Exception x)
            {
                HasCriticalError=true;
                IsLoaded=false;
                // A filter that the data source rejects is cleared and the empty set is persisted,
                // so the same stored filter does not fail again on the next open.
                if (x is DataSourceFilterException)
                {
                    _userFilters?.Clear();
                    DataSource.WriteFilters(_userFilters ?? new List<RowFormula>());
                }
                ShowCriticalError(x.Message, x);
            }
        }

        /// <summary>
        /// User filters come first and the default filter is appended last. For example, two user
        /// filters and a default filter with OverrideDefaultFilter null give three filters; with it
        /// set to true they give two.
        /// </summary>
        List<RowFormula> GetAllFilters()
        {
            var filters = new List<RowFormula>();
            if (_userFilters != null)
                filters.AddRange(_userFilters);

            if (_defaultFilter != null)
            {
                if(FilterBar.OverrideDefaultFilter==null || !FilterBar.OverrideDefaultFilter.Value)
                    filters.Add(_defaultFilter);
            }

            return filters;
        }

        void SetBindIndexes()
        {
            // GroupBy is cleared up front so a stale grouping from a previous load cannot survive
            // if the new configuration has none.
            GroupBy = null;
          
            // An index of -1 means the bind is missing or outside the header range, and every
            // consumer below skips that slot.
            TitleColumnIndex = DataSource.GetColumnIndexIfInRange(RowLine.DSTitleBind);
            TitleStyle = RowLine.DSTitleStyle ?? new ScreenDesignFontStyle();

            TitleRightColumnIndex = DataSource.GetColumnIndexIfInRange(RowLine.DSTitleRightBind);
            TitleRightStyle = RowLine.DSTitleRightStyle;

            SubLeftColumnIndex = DataSource.GetColumnIndexIfInRange(RowLine.DSSubtitleBind);
            SubLeftStyle = RowLine.DSSubtitleStyle;

            SubRightColumnIndex = DataSource.GetColumnIndexIfInRange(RowLine.DSSubtitleRightBind);
            SubRightStyle = RowLine.DSSubtitleRightStyle;

            ThumbColumnIndex = DataSource.GetColumnIndexIfInRange(RowLine.DSThumbnailBind);
            // The thumbnail type comes from the header only when the column is valid; otherwise it
            // falls back to plain text.
            ThumbColumnType = ThumbColumnIndex != -1 ? DataSource.Headers[ThumbColumnIndex].DataType : ItemDataType.String;
            // If screen blindly asks for ImageHyperlink info for row data and bind is bad, it wont exist causing a crash
            // If we react to bind on load, safely set type to text - so we wont ask for it and crash

            DefaultRowBg = RowLine.DSRowBg.HasValue() ? RowLine.DSRowBg : "FFFFFF";

            // Important - when no OrderBy is set, set it to exist on Title
            OrderBy = FilterBar.DSOrderBind ?? RowLine.DSOrderBind;
            // With no configured order, rows sort ascending on the first displayed column, taken
            // in the order title, title right, subtitle left, subtitle right, else column 1. For
            // example, title -1 and title right 3 give column 3.
            if (OrderBy == null)
            {
                OrderBy = new RowSortOrder {Type = RowSortType.Asc};

                // Try to sort by first displayed element
                OrderBy.Header = TitleColumnIndex != -1 ? TitleColumnIndex :
                    (TitleRightColumnIndex != -1 ? TitleRightColumnIndex
                        : (SubLeftColumnIndex != -1 ? SubLeftColumnIndex
                            : (SubRightColumnIndex != -1 ? SubRightColumnIndex : 1)));
            }
            // An order column outside the headers falls back to column 0, so sorting and
            // ItemTapped always index a real column.
            int orderIndex = DataSource.GetColumnIndexIfInRange(OrderBy.Header);
            OrderBy.Header = orderIndex != -1 ? orderIndex : 0;

            GroupBy = FilterBar.DSGroupBind;
            // The filter bar's grouping wins; the row line's group bind is used only as an
            // ascending fallback.
            if (GroupBy == null)
            {
                if (RowLine.DSGroupByBind != null)
                    GroupBy = new RowSortOrder { Header = RowLine.DSGroupByBind.Value, Type = RowSortType.Asc };
            }
            // A group column past the last header disables grouping rather than letting
            // UpdateListUI index beyond the row data.
            if (GroupBy != null && GroupBy.Header >= DataSource.Headers.Count)
                GroupBy = null;

            // Group rows get the designer's background or the question-text colour, and bold large
            // dark text unless a group style is configured.
            DefaultGroupBg = FilterBar.DSGroupBg.HasValue() ? FilterBar.DSGroupBg : VirtualUI.S.Color_QuestionTextBg;
            GroupByStyle = FilterBar.DSGroupStyle;
            if (GroupByStyle == null)
            {
                GroupByStyle = new ScreenDesignFontStyle
                {
                    Size = ScreenDesignFontSize.Large,
                    Color = VirtualUI.S.Color_TextDark,
                    Decor = ScreenDesignFontDecor.Bold
                };
            }
        }

        /// <summary>
        /// Sorts DataSource.Rows in place. Grouping normally comes first, so each group forms one
        /// contiguous run, which UpdateListUI relies on to emit one header per run. For example,
        /// [OrderBy] with the group inserted at 0 gives [GroupBy, OrderBy]; "Order then Group"
        /// inserts it at 1 instead.
        /// </summary>
        void SetupItems()
        {
            // Collect ordering
            var sortOrder = new List<RowSortOrder> { OrderBy };
            if (GroupBy != null)
            {
                int groupIndex = FilterBar.SortPriority == "Order then Group" ? 1 : 0;
                sortOrder.Insert(groupIndex, GroupBy);
            }

            // Order the list
            DataSource.Rows.FastSort(DataSource.Headers, sortOrder, DataSource.GetDateFormat());

            // The start row is located by its key value once, after the first sort; no match
            // leaves _lastSelected null.
            if (_firstRun && !string.IsNullOrEmpty(StartAtKey))
                _lastSelected = DataSource.Rows.FirstOrDefault(i => i.Value() == StartAtKey);

            _firstRun = false;
        }

        /// <summary>
        /// Rebuilds FilteredRows under a lock on the list itself. A header entry with Index -1 is
        /// inserted each time the group value differs from the previous row's, and it shares that
        /// row's Data so GetListItem can read the group title from it. For example, group values A,
        /// A, B give [header A, row, row, header B, row].
        /// </summary>
        void UpdateListUI(List<RowData> rows, bool enforceMaxResults)
        {
            lock (FilteredRows)
            {
                FilteredRows.Clear();

                // The extra 50 slots of capacity leave room for the inserted group headers.
                int cap = rows.Count + (GroupBy != null ? _maxResultsDisplayed : 0);
                if (FilteredRows.Capacity < cap)
                    FilteredRows.Capacity = cap;

                string lastGroupTitle = null;
                foreach (RowData item in rows)
                {
                    if (GroupBy != null)
                    {
                        // A null group value is treated as an empty string, so rows with null and
                        // empty values fall under one header.
                        string groupTitle = item.Data[GroupBy.Header] ?? string.Empty;
                        if (lastGroupTitle != groupTitle)
                        {
                            lastGroupTitle = groupTitle;
                            FilteredRows.Add(new RowData { Index = -1, Data = item.Data });
                        }
                    }

                    FilteredRows.Add(item);
                }
            }

            // The count includes group header entries. With 51 search rows and no grouping, the
            // last one is dropped, 50 are shown, and the MoreMatches text appears.
            if (enforceMaxResults && FilteredRows.Count > _maxResultsDisplayed)
            {
                FilteredRows.RemoveAt(FilteredRows.Count - 1);
                Page.MoreInfo.Text = string.Format(VirtualUI.T.MoreMatches, _maxResultsDisplayed);
                Page.MoreInfo.Visible = true;
            }
            else
            {
                Page.MoreInfo.Text = string.Empty;
                Page.MoreInfo.Visible = false;
            }
            
            Page.ItemsList.ReloadData(FilteredRows);
            Page.EmptyList.UpdateUI();
        }
        
        /// <summary>
        /// Substitutes values from the last selected row into the interaction value, encoding them
        /// when the target screen takes a formula parameter. It returns a new interaction, so the
        /// shared design object is never altered.
        /// </summary>
        protected override ScreenDesignInteraction PrepareInteraction(ScreenDesignInteraction interaction, string value)
		{
		    if (!string.IsNullOrEmpty(value))
		    {
                var encode = interaction.OpensScreenWithFormulaParameter();
                value = value.ReplaceWithRowValues(_lastSelected, DataSource.Headers, encodeScreenValues: encode);
            }

		    return new ScreenDesignInteraction {InteractionType = interaction.InteractionType,
                                                InteractScreen = interaction.InteractScreen,
                                                InteractValue = value};
		}

        // Called when this item is about to display
        public override void OnResume()
        {
            // After a critical error the screen stays as it is; even the base resume is skipped.
            if (HasCriticalError)
                return;
            
            base.OnResume();

            // Returning to the screen ends the typing session, so background reloads are allowed
            // again.
            IsUserInteracting=false;
            if(!IsLoaded)
                Reload(false);
            else
                SetBusy(false);

            Page.UpdateUI();
        }

        public DataSource DataSource { get; set; }
        public bool IsLoaded { get; set; }
      
        // RowData Key: set optionally from launching screen (for example from News screen NCD table)
        public string StartAtKey { get; set; }
        public ListingDesignControl FilterBar { get; private set; }

        /// <summary>
        /// Lists the header names of the active user filters. For example, filters on Country and
        /// City build ", Country, City", and Substring(2) strips the leading separator to give
        /// "Filter: Country, City".
        /// </summary>
        public string SearchHint(VTextBox v)
        {
            if(_userFilters != null && _userFilters.Count > 0)
            {
                string filters = string.Empty;
                foreach (var f in _userFilters)                    
                    filters += ", " + f.HeaderName;

                if (filters.Length > 2)
                    return VirtualUI.T.Filter + ": " + filters.Substring(2);
            }

            return VirtualUI.T.AutoCompleteHint;
        }

        /// <summary>
        /// Runs on the filter scheduler. Empty search text shows every row with no cap. Otherwise
        /// the first pass collects word-start matches when no custom regex is set. The second pass
        /// adds the remaining regex matches, ranked, and the combined list is cut to 51 entries for
        /// UpdateListUI.
        /// </summary>
        void FilterRows()
        {
            if (!Page.SearchBox.Text.HasValue())
            {
                UpdateListUI(DataSource.Rows, false);
                return;
            }
            
            // Each run takes a new ticket. A run that sees a higher ticket knows a newer search
            // has started and abandons its work without touching the UI.
            int ticket = ++_filterTicket;

            string toMatch = Page.SearchBox.Text.ToLowerSafe();
            // Searching is limited to the four displayed text columns, with duplicates such as
            // repeated -1 entries removed.
            List<int> onlyInCols = new List<int> {TitleColumnIndex, TitleRightColumnIndex, SubLeftColumnIndex, SubRightColumnIndex};
            onlyInCols = onlyInCols.Distinct().ToList();

            var output = new List<RowData>();

            /////////////////////////////////////////////////////////////////
            // 1. Matches that start from word boundry (^ - start of string, start of word, start of CSV value)
            if (!FilterBar.SearchRegex.HasValue())
            {
                foreach (RowData i in DataSource.Rows)
                {
                    if (ticket < _filterTicket)
                        return; //Obsolete task

                    // The first pass stops once it holds 51 rows, one more than the display limit.
                    if (output.Count > _maxResultsDisplayed)
                        break;

                    if (i.MatchesText(toMatch, onlyInCols))
                        output.Add(i);
                }
            }
            
            /////////////////////////////////////////////////////////////////
            // 2. Contains any words
            Regex regex = !string.IsNullOrEmpty(FilterBar.SearchRegex)
                            ? new Regex(FilterBar.SearchRegex.Replace(REGEXSEARCHTERMPARAMETER, Regex.Escape(toMatch)),
                                    RegexOptions.Compiled | RegexOptions.IgnoreCase)
                            : new Regex("(" + string.Join("|", toMatch.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Regex.Escape)) + ")",
                                RegexOptions.Compiled | RegexOptions.IgnoreCase);

            var matches = new List<(int matchCount, int longestMatch, RowData item)>();

            // matches is still empty here, so the second pass runs only while the first pass has
            // found at most 50 rows.
            if (output.Count + matches.Count <= _maxResultsDisplayed)
            {
                foreach (RowData item in DataSource.Rows)
                {
                    if (ticket < _filterTicket)
                        return; //Obsolete task - generous post-loop check


                    // Rows already found by the first pass are skipped so they are not listed
                    // twice.
                    if (!output.Any(i => i.Equals(item)))
                    {
                        var rowMatches = item.RegexMatches(regex, onlyInCols);

                        if (rowMatches.HasValues())
                            matches.Add((rowMatches.Count(),
                                rowMatches.Max(m => m.Length),
                                item));
                    }
                }
            }

            // Sort by length and count of matched values
            // Ensures that Australia is at the top of the list when searching for A
            // and also when searching for AUS
            output.AddRange(matches.OrderByDescending(m => m.Item2)
                                    .ThenByDescending(m => m.Item1)
                                    .Select(m => m.item));

            // One entry over the limit is kept so UpdateListUI can detect that more matches exist.
            UpdateListUI(output.Take(_maxResultsDisplayed + 1).ToList(), true);
        }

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
        public List<RowData> FilteredRows { get; private set; }
        /// <summary>
        /// True only when the row line has an interaction other than None; GetListItem uses it to
        /// add the forward arrow.
        /// </summary>
        public bool InteractionEnabled 
        {
            get
            {
                if (Model == null || Model.Layout == null)
                    return false;

                var row = Model.Layout.GetRowLine();
                if (row == null || row.Interaction == null)
                    return false;

                return Model.Layout.GetRowLine().Interaction.InteractionType != InteractionType.None;
            }
        }

        /// <summary>
        /// Taps outside FilteredRows, or when the row line has no interaction, do nothing. A
        /// literal InteractValue takes precedence over the value from InteractValueBind, and the
        /// tapped row's order-column value is passed along too.
        /// </summary>
        public void ItemTapped(VListView v, int position)
        {
            if(position < 0 || position >= FilteredRows.Count ||
                RowLine.Interaction == null				|| 
                RowLine.Interaction.InteractionType == InteractionType.None)
                return;

            _lastSelected = FilteredRows[position];

            string bindValue = string.Empty;
            if (RowLine.Interaction.InteractValue.HasValue())
                bindValue = RowLine.Interaction.InteractValue;
            else if (RowLine.Interaction.InteractValueBind != null)
                bindValue = _lastSelected.Data[RowLine.Interaction.InteractValueBind.Value];

            RunInteraction(RowLine.Interaction, bindValue, _lastSelected.Data[OrderBy.Header]);
        }

        /// <summary>
        /// Incremented only by FilterRows; see the ticket check there.
        /// </summary>
        int _filterTicket;
        string DefaultRowBg { get; set; }
        /// <summary>
        /// Group header entries (Index -1) show only the group title with the group style and
        /// colour. Data rows fill each of the four text slots whose column index is valid, using
        /// per-row conditional styles, and may add a thumbnail and a forward arrow.
        /// </summary>
        VListItem GetListItem(int index)
        {
            var item = new VListItem();

            RowData d = FilteredRows[index];
            if (d.Index == -1)
            {
                // Group item
                item.BgColor = GetGroupByBackgroundColor(d);
                item.TitleLeft.Set(text: d.Data[GroupBy.Header]).ApplyDesignStyle(GetGroupByStyle(d), VirtualUI.S.FontSize_M, 2);
                item.ResolveExcludeds();
                return item;
            }

            item.BgColor = GetRowBackgroundColor(d);

            DataSource ds = DataSource;

            if (TitleColumnIndex > -1)
            {
                var thisStyle = ds.GetStyleForRow(d, TitleColumnIndex, TitleStyle, _disableCondStyles);
                item.TitleLeft.Set(text: d.CellString(TitleColumnIndex).ConvertNewLines()).ApplyDesignStyle(thisStyle, VirtualUI.S.FontSize_M, 2);
            }

            if (TitleRightColumnIndex > -1)
            {
                var thisStyle = ds.GetStyleForRow(d, TitleRightColumnIndex, TitleRightStyle, _disableCondStyles);
                item.TitleRight.Set(text: d.CellString(TitleRightColumnIndex).ConvertNewLines()).ApplyDesignStyle(thisStyle, VirtualUI.S.FontSize_M, 2);
            }

            if (SubLeftColumnIndex > -1)
            {
                var thisStyle = ds.GetStyleForRow(d, SubLeftColumnIndex, SubLeftStyle, _disableCondStyles);
                item.SubLeft.Set(text: d.CellString(SubLeftColumnIndex).ConvertNewLines()).ApplyDesignStyle(thisStyle, VirtualUI.S.FontSize_S, 1);
            }

            if (SubRightColumnIndex > -1)
            {
                var thisStyle = ds.GetStyleForRow(d, SubRightColumnIndex, SubRightStyle, _disableCondStyles);
                item.SubRight.Set(text: d.CellString(SubRightColumnIndex).ConvertNewLines()).ApplyDesignStyle(thisStyle, VirtualUI.S.FontSize_S, 1);
            }
            
            if (ThumbColumnIndex > 0)
            {
                string thumbData = d.CellString(ThumbColumnIndex);

                // For icon columns the cell text is used as the icon name; any other type is read
                // as a hyperlink to an image.
                if (ThumbColumnType == ItemDataType.Icon)
                    item.Thumb.Icon = thumbData;
                else
                {
                    var thumbUrl = item.Thumb.Url = thumbData.GetHyperlink();
                    if (thumbUrl.HasValue())
                    {
                        // The request returns a path right away, which SetImage handles, and may
                        // call back later when the file arrives. The callback hops to the
                        // background worker and then to the UI thread. It drops results whose uri
                        // is not the one requested and reloads the whole list so the new image is
                        // drawn.
                        string thumbPath = FileLoader.RequestFilePath(thumbUrl, (path, uri) =>
                        {
                            BgWorker?.Schedule(() =>
                            {
                                if (Model == null || item?.Thumb == null)
                                    return;

                                if (thumbUrl != uri)
                                    return; //Another thumb request for fast scrolling listview

                                Context?.QueueOnUiThread(() =>
                                {
                                    if (Page == null)
                                        return;

                                    item.Thumb.Icon = null;
                                    SetImage(item.Thumb, path);
                                    item.RequestLayout();
                                    Page.ItemsList.ReloadData(FilteredRows);
                                });
                            });
                        }, allowRetryOnFailure:false);

                        SetImage(item.Thumb, thumbPath);
                    }
                }
            }

            if (InteractionEnabled)
            {
                item.ThumbRight.Set(icon: SystemIcon.Forward.ToString());
                // Narrows the right padding to 2 to make room for the forward arrow.
                item.Flex.Padding = new FlexSpacing(item.Flex.Padding.Left, item.Flex.Padding.Top, 2, item.Flex.Padding.Bottom);
            }

            item.ResolveExcludeds();
            return item;
        }

        /// <summary>
        /// Clears Path, Url and Icon first so nothing from an earlier state lingers. The marker
        /// "FAILED" shows a not-found icon, "DOWNLOADING" shows a loading icon, and a valid URL
        /// goes to Url. Any other string is kept as a local file path.
        /// </summary>
        void SetImage(VImage thumb, string path)
        {
            thumb.Path = path;
            thumb.Url = null;
            thumb.Icon = null;

            if (path == "FAILED")
            {
                thumb.Icon = SystemIcon.NotFound.ToString();
                thumb.Path = null;
            }
            else if (path == "DOWNLOADING")
            {
                thumb.Icon = SystemIcon.Loading.ToString();
                thumb.Path = null;
            }
            else if (path.IsValidUrl())
            {
                thumb.Url = path;
                thumb.Path = null;
            }
        }

        /// <summary>
        /// Without a background bind every row uses DefaultRowBg (the designer colour or "FFFFFF");
        /// with one, the data source picks a colour from that column and falls back to the default.
        /// </summary>
        public string GetRowBackgroundColor(RowData item)
        {            
            return !RowLine.DSRowBgBind.HasValue ? DefaultRowBg : DataSource.GetColourForRow(item, RowLine.DSRowBgBind.Value, DefaultRowBg);
        }

        string DefaultGroupBg { get; set; }
        /// <summary>
        /// Conditional colouring of group headers applies only when the filter bar targets the
        /// background; otherwise every header gets the same colour.
        /// </summary>
        public string GetGroupByBackgroundColor(RowData item)
        {
            if (FilterBar.GroupConditionalTarget != ScreenDesignStyleTarget.Background)
                return DefaultGroupBg;

            return DataSource.GetColourForRow(item, GroupBy.Header, DefaultGroupBg);
        }
        /// <summary>
        /// Conditional text styles for group headers apply only when the target is the foreground,
        /// and they still respect _disableCondStyles.
        /// </summary>
        public ScreenDesignFontStyle GetGroupByStyle(RowData item)
        {
            if(FilterBar.GroupConditionalTarget != ScreenDesignStyleTarget.Foreground)
                return GroupByStyle;

            return DataSource.GetStyleForRow(item, GroupBy.Header, GroupByStyle, _disableCondStyles);
        }

        /// <summary>
        /// Each token is nulled after removal, so repeated calls, as from InitialiseModel and then
        /// Dispose, are harmless.
        /// </summary>
        void UnSubscribeFromMessengerHub()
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

        public override void Dispose()
        {
            // The scheduler is stopped first so no queued FilterRows runs against a presenter
            // whose subscriptions and base state are being torn down.
            _filterScheduler?.Dispose();
            _filterScheduler = null;

            UnSubscribeFromMessengerHub();

            base.Dispose();
        }
    }
}

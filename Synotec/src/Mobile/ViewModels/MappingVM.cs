/*
 * Shows the rows of one data source as map pins and lets the user search, filter and open a pin's
 * interaction. Initialise resolves the screen design, downloads the data source and subscribes to
 * hub messages. Load gathers the needed column binds, loads the filtered rows and fills
 * FilteredItems. Typing in Search_Text restarts a one-second timer whose elapsed handler narrows
 * FilteredItems on a timer thread. CalloutOpened_Execute records the selected row, which
 * ItemSelected_Execute and PrepareInteraction read. Dispose must run to stop the timer and drop
 * the three subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NRosa.Core.Model.Instance;
using Synotec.Common;
using Synotec.Common.ServiceModel.Entries;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;
using Synotec.Mobile.Workers;
using TinyMessenger;
using Synotec.Mobile.Abstraction;
using System.Timers;
using ServiceStack.Text;
using System.Text.RegularExpressions;

namespace Synotec.Mobile.ViewModels
{
    public class MappingVM : ScreenViewModelBase<MappingScreen>
    {
        /// <summary>
        /// Hub subscription tokens, kept so UnSubscribeFromMessengerHub can remove them before
        /// resubscribing or on Dispose.
        /// </summary>
        TinyMessageSubscriptionToken _dsUpdateStartToken;
        TinyMessageSubscriptionToken _dsUpdateEndToken;
		TinyMessageSubscriptionToken _filtersToken;
        /// <summary>
        /// Set while the user types a search; a background Reload is skipped while it is true, and
        /// OnResume clears it.
        /// </summary>
        public bool IsUserInteracting { get; set; }

        public MappingDesignControl PinControl { get; set; }

        /// <summary>
        /// Filters chosen on the filter screen, persisted through DataSource.WriteFilters and
        /// combined with _defaultFilter by GetAllFilters.
        /// </summary>
        List<RowFormula> _userFilters;
		RowFormula _defaultFilter;
		public object PreviousMapLocationData { get; set; }
        /// <summary>
        /// Row whose callout was opened last; null until CalloutOpened_Execute runs, so
        /// ItemSelected_Execute depends on that call coming first.
        /// </summary>
        RowData _lastSelected;

		/// <summary>
		/// Placeholder in FilterBar.SearchRegex that FilterChoices replaces with the escaped search
		/// text.
		/// </summary>
		const string REGEXSEARCHTERMPARAMETER = "{{this}}";

        public MappingVM()
            : base()
        {
            FilteredItems = new EnhancedObservableCollection<RowData>();
            ItemSelected_Command = new DelegateCommand(ItemSelected_Execute);
            Filter_Command = new DelegateCommand(Filter_Execute);
        }

        public override void Initialise(object[] parameters)
        {
            base.Initialise(parameters);

            IsUserInteracting = false;

            // parameters[0] must be the screen's Guid; the cast throws if it is missing or of
            // another type.
            Model = Screen.Get<MappingScreen>((Guid)parameters[0]);
            _titleBar = Model.Layout.GetTitleBar();
            FilterBar = Model.Layout.GetFilterBar();
            PinControl = Model.Layout.GetPin();

            try
            {
                // Only the first data source id is used. Any failure here leaves the view in a
                // critical error and returns before the title bar and the hub subscriptions are
                // set up.
                var dsKey = Model.DataSourceIds[0];
                DataSource = TransferScheduler.CheckAndDownloadDataSource(dsKey);
				_userFilters = DataSource.ReadFilters();
            }
            catch (Exception ex)
			{
				AppConfig.Logger.Error(this, ex);
				SetCriticalError(ex.Message);
                return;
            }

            // An optional second parameter is either a target formula, which becomes the default
            // filter, or otherwise a key stored as StartAtKey.
            if (parameters.Length > 1 && parameters[1] != null)
            {
                var p = parameters[1] as string;
                if (FormulaUtils.RegexTarget.IsMatch(p))
                {
                    _defaultFilter = new RowFormula(p, FormulaPlaceholderType.Target);
                }
                else
                {
                    StartAtKey = p;
                }
            }

			// A formula passed in the parameters takes precedence over the designer's default
			// filter.
			if (_defaultFilter == null && !string.IsNullOrEmpty(FilterBar.DefaultFilter))
			{
                _defaultFilter = new RowFormula(FilterBar.DefaultFilter, FormulaPlaceholderType.This, DataSource.Headers);
            }

            SetTitleBar();

            // Dropping any earlier tokens first keeps a repeated Initialise from leaving duplicate
            // handlers on the hub.
            UnSubscribeFromMessengerHub();

            // Every handler ignores messages that name another data source.
            _dsUpdateStartToken = AppConfig.MessengerHub.Subscribe<DSUpdateStartMessage>((m) =>
            {
                if (m.DataSourceId != DataSource.Id)
                    return;

                SetBusy(true, AppStrings.Current.Loading);
            });

            _dsUpdateEndToken = AppConfig.MessengerHub.Subscribe<DSUpdateEndMessage>((m) =>
            {
                if (m.DataSourceId != DataSource.Id)
                    return;

                if (!string.IsNullOrWhiteSpace(m.ErrorMessage))
                    SetAlert(AppStrings.Current.DataSourceUpdateError.FormatWith(m.ErrorMessage));

                // Rows are reloaded only when the update changed the data; busy is cleared in both
                // cases.
                if (m.DataSourceChanged)
                {
                    try
                    {
                        Load();
                    }
                    catch (Exception e)
                    {
						AppConfig.Logger.Error("MappingVM.DSUpdateEnd", e);
                    }
                }
				SetBusy(false);
            });

            _filtersToken = AppConfig.MessengerHub.Subscribe<FilterState>((m) =>
            {
                if (m.DataSourceId != DataSource.Id)
                    return;

				// The new filters are written only after Load; if Load throws, WriteFilters is
				// skipped because it sits in the same try block.
				_userFilters = m.Filters;

				try
				{
					Load();
					DataSource.WriteFilters(_userFilters);
				}
				catch (Exception ex)
				{
                    AppConfig.Logger.Error("MappingVM.FilterState", ex);
                }

				// Leaves the busy indicator on when Load did not succeed.
				SetBusy(!IsLoaded, AppStrings.Current.Loading);
			});
        }

         /// <summary>
         /// Returns false when the base throttle rejects the call or when a background caller would
         /// interrupt typing. The base stamps its refresh time before the interaction check, so a
         /// skipped call still restarts the 10-second window.
         /// </summary>
         public override bool Reload(bool callerIsBackground, bool force)
        {
            if (!base.Reload(callerIsBackground, force))
                return false;

            if (IsUserInteracting & callerIsBackground)
                return false;

            SetBusy(true, AppStrings.Current.Loading);

            try
            {
                Load();
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error("MappingVM.Reload", ex);
            }

            SetBusy(false);

            return true;
        }

        #region --[Properties: Data]--

        public DataSource DataSource { get; set; }
        public bool IsLoaded { get; set; }

        /// <summary>
        /// True only when the pin has an interaction whose type is not None; false when the model,
        /// layout, pin or interaction is missing.
        /// </summary>
        public bool InteractionEnabled
        {
            get
            {
                if (Model == null || Model.Layout == null)
                    return false;

                var pin = Model.Layout.GetPin();
                if (pin == null || pin.Interaction == null)
                    return false;

                return pin.Interaction.InteractionType != InteractionType.None;
            }
        }

        #endregion

        #region --[Load Data]--

        /// <summary>
        /// Builds the set of columns to load, loads the rows and rebuilds the pin bindings and item
        /// list. It can run on a thread-pool thread (see OnResume), so UI updates go through
        /// Context.InvokeOnUiThread.
        /// </summary>
        public void Load()
        {
            var dsBinds = Model.GetDSColumnBinds(DataSource.Headers);

			// Add Pin Title BindIndex to columns to load
			var titleBind = PinControl.TitleBind.HasValue ? PinControl.TitleBind.Value : 1;
			dsBinds.AddIfNotExists(titleBind);
            
            // Extends the binds with any columns the data source's display rules need.
            dsBinds = DataSource.GetDisplayRuleBinds(dsBinds);

			// Are we bound to a downstream detail screen
			if (PinControl.Interaction != null && PinControl.Interaction.InteractionType == InteractionType.OpenScreen)
            {
                var detailScreen = Screen.GetLatest<DetailScreen>(PinControl.Interaction.GetOpenKey());
                // Columns the detail screen shows are loaded here too, but only if that screen
                // reads the same data source, so that the row it is handed already holds them.
                if (detailScreen != null && detailScreen.ScreenType == ScreenType.Detail && detailScreen.GetBindingSourceId() == DataSource.Id)
                {
                    var detailDsIds = detailScreen.GetDSColumnBinds(DataSource.Headers);
                    if (detailDsIds != null)
                    {
                        foreach(int bind in detailDsIds) 
                        {
                            dsBinds.AddIfNotExists(bind);
                        }
                    }
                }
            }

            try
            {
                DataSource.LoadRows(dsBinds, true, GetAllFilters());
                SetBindIndexes();
                SetupItems();
                IsLoaded = true;
                Context.InvokeOnUiThread(() =>
                {
					SetBusy(false);
					RaisePropertyChanged("IsLoaded");
                });
            }
            catch (Exception ex)
            {
                IsLoaded = false;

                // A filter that failed to apply is cleared and the empty list persisted, so the
                // next Load does not hit the same stored filter.
                if (ex is DataSourceFilterException)
                {
                    _userFilters?.Clear();
					DataSource.WriteFilters(_userFilters ?? new List<RowFormula>());
                }

                Context.InvokeOnUiThread(() =>
                {
                    SetCriticalError(ex.Message, ex);
                });
            }
        }

		/// <summary>
		/// Returns the user filters plus the default filter unless OverrideDefaultFilter is true.
		/// With OverrideDefaultFilter null or false the default filter is added; with true it is
		/// left out. The list is empty when neither exists.
		/// </summary>
		private List<RowFormula> GetAllFilters()
		{
            var filters = new List<RowFormula>();
            if (_userFilters != null)
            {
                filters.AddRange(_userFilters);
            }
			if (_defaultFilter != null)
			{
				if (!FilterBar.OverrideDefaultFilter.HasValue || !FilterBar.OverrideDefaultFilter.Value)
				{
                    filters.Add(_defaultFilter);
				}
			}
            return filters;
		}

		/// <summary>
		/// Pin column indexes come from GetColumnIndexIfInRange. Pins use the color "00FF00" when
		/// the design gives none.
		/// </summary>
		void SetBindIndexes()
        {
            // Pin binding
            TitleColumnIndex = DataSource.GetColumnIndexIfInRange(PinControl.TitleBind);
            TitleStyle = PinControl.TitleStyle;
            SubtitleColumnIndex = DataSource.GetColumnIndexIfInRange(PinControl.SubtitleBind);
            SubtitleStyle = PinControl.SubtitleStyle;
            CoordColumnIndex = DataSource.GetColumnIndexIfInRange(PinControl.CoordBind);
            PinColorColumnIndex = DataSource.GetColumnIndexIfInRange(PinControl.PinColorBind);
			PinStyle = new ScreenDesignFontStyle { Color = PinControl.PinColor ?? "00FF00" };
        }

        #endregion

        #region --[Observable Collections]--

        /// <summary>
        /// Creates a one-shot 1000 ms search timer, detaching the handler from any earlier timer so
        /// that timer's Elapsed no longer triggers filtering. It then resets FilteredItems to all
        /// loaded rows whatever the current search text; this is also what initialises
        /// _filterTimer, which Search_Text depends on.
        /// </summary>
        public void SetupItems()
        {
			// Filter bar requirements
			if (_filterTimer != null)
			{
				_filterTimer.Elapsed -= FilterTimerElapsed;
            }

            _filterTimer = new Timer(1000) { AutoReset = false };
            _filterTimer.Elapsed += FilterTimerElapsed;

			FilteredItems.Replace(DataSource.Rows);
        }

        #endregion

        #region --[Interaction]--

		/// <summary>
		/// Replaces the row placeholders in the value with fields of _lastSelected. The values are
		/// encoded when the interaction opens a screen that takes a formula parameter.
		/// </summary>
		protected override ScreenDesignInteraction PrepareInteraction(ScreenDesignInteraction interaction, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
				var appendEncoded = interaction.OpensScreenWithFormulaParameter();
                value = FormulaUtils.ReplaceWithRowValues(value, _lastSelected, DataSource.Headers, FormulaPlaceholderType.This, appendEncoded);
            }

            var interactionInst = new ScreenDesignInteraction
            {
                InteractionType = interaction.InteractionType,
                InteractScreen = interaction.InteractScreen,
                InteractValue = value
            };

            return interactionInst;
        }

        #endregion

        /// <summary>
        /// Does nothing once a critical error is set. Otherwise it loads in the background the
        /// first time, and later only clears busy and raises IsLoaded so the view rebinds.
        /// </summary>
        public override void OnResume()
        {
            if (HasCriticalError) return;

            base.OnResume();

            IsUserInteracting = false;

            if (!IsLoaded)
            {
                SetBusy(true, AppStrings.Current.Loading);

                System.Threading.ThreadPool.QueueUserWorkItem((id) =>
                    {
                        Load();
                    });
            }
            else
            {
                SetBusy(false);
                RaisePropertyChanged("IsLoaded");
            }
        }
        #region --[Proeprties]
        /// <summary>
        /// Formats the screen title into the empty-list message.
        /// </summary>
        public string EmptyList_Text { get { return string.Format(AppStrings.Current.ScreenIsEmpty, this.Title); } }

        public MappingDesignControl TitleBar { get { return _titleBar as MappingDesignControl; } }
		public string StartAtKey { get; private set; }

        public MappingDesignControl FilterBar { get; private set; }

		public string Filter_Text { get { return AppStrings.Current.Filter; } }
        public bool Filter_Visible
        {
            get
            {
                // Searching is shown only when the filter bar sets AllowFilter to true; a missing
                // bar or an unset value hides it.
                if (FilterBar != null && FilterBar.AllowFilter.HasValue)
                    return FilterBar.AllowFilter.Value;

                return false;
            }
        }

		public DelegateCommand Filter_Command { get; private set; }
        /// <summary>
        /// Opens the filter view with the current user filters. The answer returns as a FilterState
        /// message, handled by the subscription made in Initialise.
        /// </summary>
        public void Filter_Execute(object parameter)
        {
			AppConfig.Navigation.Navigate(AppView.Filter, new object[] { DataSource.Id, new FilterState { Filters = this._userFilters } });
        }

        string _searchText = string.Empty;
        public string Search_Text
        {
            get
            {
                return _searchText;
            }
            set
            {
                // Debounce: each change restarts the one-second timer, so filtering runs once
                // typing pauses for a second. Assumes SetupItems has already created _filterTimer.
                if (_searchText != value)
                {
                    _searchText = value;

                    _filterTimer.Stop();
                    _filterTimer.Start();
                    IsUserInteracting = true;
                }
            }
        }
        /// <summary>
        /// System.Timers.Timer raises this on a thread-pool thread, which is why FilterChoices
        /// locks FilteredItems.
        /// </summary>
        void FilterTimerElapsed(object sender, ElapsedEventArgs e)
        {
            FilterChoices();
        }

        public virtual string Search_Hint
        {
            get
            {
                // Lists the filtered column names. Filters on Name and City give ", Name, City",
                // and Substring(2) drops the leading ", " to give "Filter: Name, City".
                if (_userFilters != null && _userFilters.Count > 0)
                {
                    var header = string.Empty;

                    foreach (var fi in _userFilters)
                    {
                        header += ", " + fi.HeaderName;
                    }

                    if (header.Length > 2)
                    {
                        return AppStrings.Current.Filter + ": " + header.Substring(2);
                    }
                }

                return AppStrings.Current.AutoCompleteHint;
            }
        }

        /// <summary>
        /// Matches only the title and subtitle columns; with an empty search it restores every row.
        /// </summary>
        void FilterChoices()
        {
            if (string.IsNullOrEmpty(_searchText))
            {
                lock (FilteredItems)
                {
                    FilteredItems.Replace(DataSource.Rows);
                }
                return;
            }

            // Each run takes a new ticket. A run that sees a higher ticket stops without writing,
            // so an older, slower search cannot overwrite a newer result.
            var myTicket = ++_filterTicket;
            var f = _searchText.ToLowerSafe();
            var checkIndexes = new List<int> { TitleColumnIndex, SubtitleColumnIndex };
            // Distinct prevents checking the same column twice when title and subtitle share it.
            checkIndexes = checkIndexes.Distinct().ToList();

            // The typed text replaces the "{{this}}" placeholder in the designer's pattern, e.g.
            // "^{{this}}" with "ab" becomes "^ab"; it is escaped first, so regex characters in
            // the search match literally.
            var regex = string.IsNullOrEmpty(FilterBar.SearchRegex) ? null : new Regex(FilterBar.SearchRegex.Replace(REGEXSEARCHTERMPARAMETER, Regex.Escape(f)), RegexOptions.IgnoreCase | RegexOptions.Compiled); 

            var returnedResult = new List<RowData>();
            foreach (var item in DataSource.Rows)
            {
                if (myTicket < _filterTicket)
                    return;

                var match = false;
                if (regex != null)
                {
                    match = item.MatchesRegex(regex, checkIndexes);
                }
                else
                {
                    match = item.MatchesText(f, checkIndexes);
                }

                if (match)
                    returnedResult.Add(item);
            }

            lock (FilteredItems)
            {
                FilteredItems.Replace(returnedResult);
            }
        }
        public int TitleColumnIndex { get; private set; }

        public int SubtitleColumnIndex { get; private set; }

        public int CoordColumnIndex { get; private set; }

        public int PinColorColumnIndex { get; private set; }

        public ScreenDesignFontStyle TitleStyle { get; private set; }

        public ScreenDesignFontStyle SubtitleStyle { get; private set; }

        public ScreenDesignFontStyle PinStyle { get; private set; }

		Timer _filterTimer;
		int _filterTicket;
        public EnhancedObservableCollection<RowData> FilteredItems { get; private set; }

        public void CalloutOpened_Execute(object parameter)
        {
            // The parameter is an index into FilteredItems as currently filtered.
            var i = (int)parameter;
            _lastSelected = FilteredItems[i];
        }
        #endregion

        public DelegateCommand ItemSelected_Command { get; set; }

        public void ItemSelected_Execute(object parameter)
        {
			if (PinControl.Interaction == null || PinControl.Interaction.InteractionType == InteractionType.None)
                return;

            // The value is the fixed InteractValue if present, otherwise the bound column of the
            // selected row, otherwise an empty string.
            var firstValue = PinControl.Interaction.InteractValue.HasValue()
                             ? PinControl.Interaction.InteractValue
                             : (PinControl.Interaction.InteractValueBind.HasValue
                                    ? _lastSelected.Data[PinControl.Interaction.InteractValueBind.Value]
                                    : string.Empty);

            // Set rowValue to be displayed in title
            var rIndex = TitleColumnIndex >= 0 ? TitleColumnIndex : 1;
            RunInteraction(PinControl.Interaction, firstValue, _lastSelected.Data[rIndex]);
        }

        /// <summary>
        /// Nulls each token after removing it, so repeated calls are harmless.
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
		/// The timer goes first so no elapsed callback filters during teardown, then the hub
		/// subscriptions are removed before the base cleanup.
		/// </summary>
		public override void Dispose()
		{
			if (_filterTimer != null)
			{
				_filterTimer.Elapsed -= FilterTimerElapsed;
				_filterTimer.Stop();
				_filterTimer.Dispose();
				_filterTimer = null;
			}
			UnSubscribeFromMessengerHub();

			base.Dispose();
		}
	}
}

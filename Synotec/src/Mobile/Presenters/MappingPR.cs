/*
 * Shows the rows of one data source as pins on a map, with search, filters, an optional overlay
 * and tapping a pin popup to run an interaction. InitialiseModel must run first: it resolves the
 * screen, the filter bar, the pin design and the data source, reads the saved filters and
 * subscribes to messenger hub messages. InitialisePage then wires the search box, filter button
 * and map. Load, reached through ReloadInternal or a hub message, loads the filtered rows and sets
 * the column indexes before UpdateMapUI builds the pins. FilteredRows and each pin's Index are
 * kept in step so a map selection can be mapped back to its row.
 */
using Synotec.Common;
using Synotec.Common.Input;
using Synotec.Common.ServiceModel;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Synotec.Mobile.Pages;
using Synotec.Mobile.UI;
using Synotec.Mobile.Workers;
using NRosa.Core.Model.Instance;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TinyMessenger;

namespace Synotec.Mobile.Presenters
{
    /// <summary>
    /// Presenter for a MappingScreen model shown on a MappingVPage; the shared screen lifecycle
    /// comes from ScreenPresenterBase.
    /// </summary>
    public class MappingPR : ScreenPresenterBase<MappingScreen, MappingVPage>
    {
        public static AppStrings T { get { return AppStrings.Current; } }
        /// <summary>
        /// FilterChoices replaces this placeholder in FilterBar.SearchRegex with the escaped search
        /// term.
        /// </summary>
        private const string REGEXSEARCHTERMPARAMETER = "{{this}}";
        /// <summary>
        /// A null token means no subscription is held; UnSubscribeFromMessengerHub relies on this.
        /// </summary>
        private TinyMessageSubscriptionToken _dsUpdateStartToken = null,
                                             _dsUpdateEndToken = null,
                                             _filtersToken = null;
        /// <summary>
        /// Read from the DataSource in InitialiseModel and replaced by each FilterState message.
        /// Load clears it when the data source rejects the filters.
        /// </summary>
        private List<RowFormula> _userFilters = null; // {HeaderName, Value} pairs
        /// <summary>
        /// Comes from a navigation parameter that matches FormulaUtils.RegexTarget, otherwise from
        /// FilterBar.DefaultFilter.
        /// </summary>
        private RowFormula _defaultFilter = null; // {HeaderName, FormulaString} pair
        /// <summary>
        /// Set by the map's selectionChanged handler from FilteredRows. PopupTappedFn and
        /// PrepareInteraction read row values from it.
        /// </summary>
        private RowData _lastSelected = null;
        private bool _disableCondStyles = false;
        // Map options
        private bool _showUserLocation = false;
        private GeoMapType _mapType = GeoMapType.Standard;
        /// <summary>
        /// Left empty unless the map type is Custom; Load checks it only in that case.
        /// </summary>
        private string _mapTileSourceUrl = null;

        public MappingPR()
        {
            // Created here because UpdateMapUI locks on this list and selectionChanged indexes
            // into it, so it must never be null.
            FilteredRows = new List<RowData>();
        }

        /// <summary>
        /// Set when the search text changes and cleared on resume. While it is true, background
        /// reloads are refused so the user's search results stay on screen.
        /// </summary>
        private bool IsUserInteracting { get; set; }

        public DataSource DataSource { get; set; }
        public bool IsLoaded { get; set; }
        /// <summary>
        /// Key of the row whose pin should start selected. UpdateMapUI clears it after the first
        /// build, so later refreshes do not reselect that pin.
        /// </summary>
        public string StartAtKey { get; private set; }
        public MappingDesignControl FilterBar { get; private set; }
        /// <summary>
        /// The column indexes are set by SetBindIndexes. The code treats a negative value as "no
        /// column bound".
        /// </summary>
        public int TitleColumnIndex { get; private set; }
        public int SubtitleColumnIndex { get; private set; }
        public int CoordColumnIndex { get; private set; }
        public int PinColorColumnIndex { get; private set; }
        public ScreenDesignFontStyle TitleStyle { get; private set; }
        public ScreenDesignFontStyle SubtitleStyle { get; private set; }
        public ScreenDesignFontStyle PinStyle { get; private set; }
        private string OverlayGeo { get; set; }
        /// <summary>
        /// Position i in this list is the row whose pin has Index i.
        /// </summary>
        public List<RowData> FilteredRows { get; private set; } // Stores the rows whose pins have been added to the map
        private MappingDesignControl PinControl { get; set; } // Stores the pin inside the layout
        private string _statusCode = null;
        private object PreviousMapLocationData { get; set; }

        /// <summary>
        /// Builds the search box placeholder from the header names of the active user filters. For
        /// headers "Region" and "Type", s becomes ", Region, Type" and the hint is the Filter text
        /// followed by ": Region, Type". With no filters it falls back to the auto-complete hint.
        /// </summary>
        private string SearchHintFn(VTextBox v)
        {
            if (SharedUtils.HasValues(_userFilters)) // List of {HeaderName, Value} pairs
            {
                string s = string.Empty;
                foreach (var uf in _userFilters)
                {
                    s += ", " + uf.HeaderName;
                }
                if (s.Length > 2)
                {
                    return T.Filter + ": " + s.Substring(2);
                }
            }
            return T.AutoCompleteHint;
        }

        /// <summary>
        /// Runs the pin's interaction for the last selected row. It does nothing when there is no
        /// interaction, its type is None, or no pin has been selected.
        /// </summary>
        private void PopupTappedFn()
        {
            if (PinControl.Interaction == null ||
                PinControl.Interaction.InteractionType == InteractionType.None ||
                _lastSelected == null)
            {
                return;
            }

            string interactValue = string.Empty;
            // A fixed interaction value takes precedence over a value bound to a column of the
            // selected row.
            if (SharedUtils.HasValue(PinControl.Interaction.InteractValue))
            {
                interactValue = PinControl.Interaction.InteractValue;
            }
            else if (PinControl.Interaction.InteractValueBind != null)
            {
                interactValue = _lastSelected.Data[PinControl.Interaction.InteractValueBind.Value];
            }
            // Falls back to column 1 when no title column is bound, matching the default title
            // bind used in Load.
            int cursorStart = TitleColumnIndex >= 0 ? TitleColumnIndex : 1;
            RunInteraction(PinControl.Interaction, interactValue, _lastSelected.Data[cursorStart]);
        }

        private void GeoJsonErrorFn(Exception e)
        {
            ShowCriticalError(string.Format(T.GeoJSONErrorMessage, e.Message), e);
        }

        /// <summary>
        /// Each token is nulled after unsubscribing, so calling this again (first in
        /// InitialiseModel, then in Dispose) skips handlers that are already removed.
        /// </summary>
        private void UnSubscribeFromMessengerHub()
        {
            if (_dsUpdateStartToken != null)
            {
                AppConfig.MessengerHub.Unsubscribe<Models.DSUpdateStartMessage>(_dsUpdateStartToken);
                _dsUpdateStartToken = null;
            }

            if (_dsUpdateEndToken != null)
            {
                AppConfig.MessengerHub.Unsubscribe<Models.DSUpdateEndMessage>(_dsUpdateEndToken);
                _dsUpdateEndToken = null;
            }

            if (_filtersToken != null)
            {
                AppConfig.MessengerHub.Unsubscribe<FilterState>(_filtersToken);
                _filtersToken = null;
            }
        }

        /// <summary>
        /// Returns a new list with the user filters first and the default filter last. The default
        /// filter is left out when the filter bar sets OverrideDefaultFilter to true.
        /// </summary>
        private List<RowFormula> GetAllFilters()
        {
            var allFilters = new List<RowFormula>();

            if (_userFilters != null)
            {
                allFilters.AddRange(_userFilters);
            }

            if (_defaultFilter != null)
            {
                if (FilterBar.OverrideDefaultFilter == null || FilterBar.OverrideDefaultFilter.Value == false)
                {
                    allFilters.Add(_defaultFilter);
                }
            }
            return allFilters;
        }

        /// <summary>
        /// Must run after the rows are loaded; CreateAnnotation and FilterChoices read the indexes
        /// and styles set here.
        /// </summary>
        private void SetBindIndexes()
        {
            TitleColumnIndex = DataSource.GetColumnIndexIfInRange(PinControl.TitleBind);
            TitleStyle = PinControl.TitleStyle;
            SubtitleColumnIndex = DataSource.GetColumnIndexIfInRange(PinControl.SubtitleBind);
            SubtitleStyle = PinControl.SubtitleStyle;
            CoordColumnIndex = DataSource.GetColumnIndexIfInRange(PinControl.CoordBind);
            PinColorColumnIndex = DataSource.GetColumnIndexIfInRange(PinControl.PinColorBind);
            // The pin colour, or green when none is set, is only the base style. GetStyleForRow
            // can replace it per row through the pin colour column.
            PinStyle = new ScreenDesignFontStyle
            {
                Color = PinControl.PinColor != null ? PinControl.PinColor : "#00FF00"
            };
        }

        /// <summary>
        /// Loads the map in order: check the tile URL, evaluate the overlay, gather the needed
        /// columns, load the filtered rows, set the indexes, then build the pins. Any failure sets
        /// HasCriticalError and clears IsLoaded.
        /// </summary>
        private void Load()
        {
            // A Custom map with a malformed tile URL stops the load before any data is read.
            if (_mapType == GeoMapType.Custom && !GeoHelper.IsValidMapTileSourceUrl(_mapTileSourceUrl))
            {
                ShowCriticalError(AppStrings.Current.CustomTileMalformedUrl, null);
                HasCriticalError = true;
                IsLoaded = false;
                return;
            }

            try
            {
                // Formulas in the overlay are evaluated against the screen's EvalContext. If this
                // throws, a critical error is shown, but execution still continues to the row load
                // below.
                Page.Map.OverlayGeo = MappingUtils.EvaluateOverlayGeo(OverlayGeo, o =>
                {
                    return FormulaUtils.EvalExpression(EvalContext, o);
                });
            }
            catch (Exception exp)
            {
                HasCriticalError = true;
                IsLoaded = false;
                ShowCriticalError(string.Format(T.GeoJSONErrorMessage, exp.Message), exp);
            }

            //Load geo data
            List<int> columnBinds = Model.GetDSColumnBinds(DataSource.Headers);
            // With no title bind, column 1 is used as the title, so that column is always loaded.
            int titleColumnIndex = PinControl.TitleBind == null ? 1 : PinControl.TitleBind.Value;
            columnBinds.AddIfNotExists(titleColumnIndex);
            // The list returned by GetDisplayRuleBinds replaces the one built so far.
            columnBinds = DataSource.GetDisplayRuleBinds(columnBinds);

            // When the pin opens a detail screen bound to this same data source, the detail
            // screen's columns are loaded too, so the selected row carries the values it binds.
            if (PinControl.Interaction != null &&
                PinControl.Interaction.InteractionType == InteractionType.OpenScreen)
            {
                DetailScreen detail = Screen.GetLatest<DetailScreen>(PinControl.Interaction.GetOpenKey());
                if (detail != null &&
                    detail.ScreenType == ScreenType.Detail &&
                    detail.GetBindingSourceId() == DataSource.Id)
                {
                    List<int> detailBinds = detail.GetDSColumnBinds(DataSource.Headers);
                    if (detailBinds != null)
                    {
                        foreach (int bind in detailBinds)
                        {
                            columnBinds.AddIfNotExists(bind);
                        }
                    }
                }
            }

            try
            {

                // SetBindIndexes runs after LoadRows and before UpdateMapUI, which needs the
                // indexes it sets.
                DataSource.LoadRows(columnBinds, true, GetAllFilters());
                SetBindIndexes();

                IsLoaded = true;
                UpdateMapUI(DataSource.Rows);
                SetBusy(false);
            }
            catch (Exception exp)
            {
                HasCriticalError = true;
                IsLoaded = false;
                // The cleared list (or a new empty one) is written back, so the saved filters no
                // longer hold the set that failed.
                if (exp is DataSourceFilterException)
                {
                    _userFilters?.Clear();
                    DataSource.WriteFilters(_userFilters ?? new List<RowFormula>());
                }
                ShowCriticalError(exp.Message, exp);
            }
        }

        /// <summary>
        /// Returns null, and the row gets no pin, when the row has no position or either coordinate
        /// is exactly 0. For example, latitude 0 with longitude 51 is skipped.
        /// </summary>
        private VMapAnnotation CreateAnnotation(RowData row)
        {
            GeoPosition position = row.ToGeoPosition(CoordColumnIndex);
            if (position == null || position.Latitude == 0 || position.Longitude == 0)
            {
                return null;
            }

            var annotation = new VMapAnnotation()
            {
                Latitude = position.Latitude,
                Longitude = position.Longitude,
                Icon = new VImage()
                {
                    Icon = SystemIcon.Info.ToString(),
                    Size = 32,
                },
                BgColor = PinControl.PinColor,
                Selected = StartAtKey == row.Value()
            };

            DataSource ds = DataSource;
            annotation.Title.Text = row.CellString(TitleColumnIndex);
            ScreenDesignUtils.ApplyDesignStyle(annotation.Title, ds.GetStyleForRow(row, TitleColumnIndex, TitleStyle, _disableCondStyles));

            // A subtitle is only set when a subtitle column is bound.
            if (SubtitleColumnIndex != -1)
            {
                annotation.Subtitle.Text = row.CellString(SubtitleColumnIndex);
                ScreenDesignUtils.ApplyDesignStyle(annotation.Subtitle, ds.GetStyleForRow(row, SubtitleColumnIndex, SubtitleStyle, _disableCondStyles));
            }
            // When a pin colour column is bound, the colour from the row's conditional style
            // replaces the designed pin colour.
            if (PinColorColumnIndex >= 0)
            {
                ScreenDesignFontStyle style = ds.GetStyleForRow(row, PinColorColumnIndex, PinStyle, _disableCondStyles);
                annotation.BgColor = style.Color;
            }

            return annotation;
        }

        /// <summary>
        /// Rebuilds FilteredRows under its lock, adding only rows that produced a pin and numbering
        /// those pins from 0. Rows A (no coordinates), B and C give FilteredRows [B, C] with pin
        /// indexes 0 and 1. It then replaces the map's annotations and sets the region.
        /// </summary>
        private void UpdateMapUI(List<RowData> rows)
        {
            List<VMapAnnotation> possiblePins = new List<VMapAnnotation>();
            lock (FilteredRows)
            {
                FilteredRows.Clear();
                int capacity = rows.Count;
                // The capacity only grows, to the number of candidate rows, so adding rows inside
                // the loop never reallocates.
                if (FilteredRows.Capacity < capacity)
                {
                    FilteredRows.Capacity = capacity;
                }
          
                int index = 0;
                foreach (var row in rows)
                {
                    VMapAnnotation a = CreateAnnotation(row);
                    if (a != null)
                    {
                        FilteredRows.Add(row);
                        a.Index = index++;
                        possiblePins.Add(a);
                    }
                }
            }

            Page.Map.Annotations.Clear();
            Page.Map.Annotations.AddRange(possiblePins);

            VMapAnnotation topSelected = null;
            // A starting selection is only looked for while StartAtKey is set.
            if (StartAtKey != null)
            {
                topSelected = Page.Map.Annotations.FirstOrDefault(v => v.Selected);
            }
            if (topSelected != null)
            {
                // Zooms close around the selected pin, otherwise fits the region to all pins.
                Page.Map.Region = MappingUtils.CalculateRegion(topSelected, 0.1d);
            }
            else
            {
                Page.Map.Region = MappingUtils.CalculateRegion(Page.Map.Annotations, 2);
            }
            StartAtKey = null;
            Page.Map.UpdateUI(true);
        }

        /// <summary>
        /// Runs on the filter scheduler. An empty search shows every loaded row. Otherwise it keeps
        /// rows that have coordinates and whose title or subtitle column matches, either through
        /// the filter bar's regex or through plain text matching.
        /// </summary>
        private void FilterChoices()
        {
            // Resetting this flag lets ReloadInternal reload again after a search.
            Page.Map.UserHasInteracted = false;
            if (!Page.SearchBox.Text.HasValue())
            {
                UpdateMapUI(DataSource.Rows);
                return;
            }
            // Each run takes a new ticket, and the loop below stops as soon as a newer run has
            // started.
            int currentTicket = ++_filterTicket;
            string term = Page.SearchBox.Text.ToLowerSafe();
            List<int> searchCols = new List<int>() { TitleColumnIndex, SubtitleColumnIndex };
            // Removes the duplicate when both columns share an index, for example when both are
            // -1.
            searchCols = searchCols.Distinct().ToList();

            // The placeholder in the search pattern is replaced by the lowercased, escaped search
            // text before the pattern is compiled.
            Regex searchRegex = FilterBar.SearchRegex.HasValue() ? new Regex(FilterBar.SearchRegex.Replace(REGEXSEARCHTERMPARAMETER, Regex.Escape(term)), RegexOptions.IgnoreCase | RegexOptions.Compiled) : null;
            var srch = new List<RowData>();
            foreach (var row in DataSource.Rows)
            {
                // This prevents a superseded filtering from finishing unnecessarily
                if (currentTicket < _filterTicket)
                {
                    return;
                }

                GeoPosition position = row.ToGeoPosition(CoordColumnIndex);
                if (position == null || position.Latitude == 0 || position.Longitude == 0)
                {
                    continue;
                }
                bool match = false;
                if (searchRegex != null)
                {
                    match = row.MatchesRegex(searchRegex, searchCols);
                }
                else
                {
                    match = row.MatchesText(term, searchCols);
                }
                if (match)
                {
                    srch.Add(row);
                }
            }

            UpdateMapUI(srch);
        }

        /// <summary>
        /// parameters[0] is the screen's Guid. An optional string in parameters[1] becomes the
        /// default filter when it matches RegexTarget; otherwise it becomes StartAtKey. If the data
        /// source cannot be fetched, an error is shown and no filters or subscriptions are set up.
        /// </summary>
        protected override void InitialiseModel(object[] parameters)
        {
            base.InitialiseModel(parameters);
            // The scheduler is created before anything can fail, so the search box always has a
            // scheduler to call.
            _filterScheduler = BgWorker.GetScheduler(FilterChoices);
            IsUserInteracting = false;

            Model = Screen.Get<MappingScreen>((Guid)parameters[0]);
            FilterBar = Model.Layout.GetFilterBar();
            PinControl = Model.Layout.GetPin();
            OverlayGeo = Model.Layout.Controls.FirstOrDefault().OverlayGeo;

            var navBarDesign = GetNavBarDesign() as MappingDesignControl;
            if (navBarDesign != null) //Model may not have been refreshed
            {
                _disableCondStyles = navBarDesign.DisableCondStyles.IsTrue();
                _showUserLocation = navBarDesign.ShowUser.IsTrue();
                _mapType = navBarDesign.MapType;
                // The design's own tile URL wins over the app-wide one. Single quotes are then
                // removed, and the URL is emptied for any map type other than Custom.
                _mapTileSourceUrl = navBarDesign.MapTileSourceUrl.HasValue() ? navBarDesign.MapTileSourceUrl : AppConfig.Provider.GlobalAppMapsUrl;
                _mapTileSourceUrl = _mapType == GeoMapType.Custom && _mapTileSourceUrl.HasValue()
                    ? _mapTileSourceUrl.Replace("'", string.Empty)
                    : string.Empty;
            }

            // Get the DataSource - show a message if the download doesn't work
            try
            {
                // Only the first data source id is used.
                Guid dsId = Model.DataSourceIds[0]; //Note this is just a binding source
                DataSource = TransferScheduler.CheckAndDownloadDataSource(dsId);
                _userFilters = DataSource.ReadFilters();
            }
            catch (Exception exp)
            {
                AppConfig.Logger.Error(exp);
                ShowCriticalError(exp.Message, exp);
                return;
            }

            if (parameters.Length > 1 && parameters[1] != null)
            {
                string param = parameters[1] as string;
                if (FormulaUtils.RegexTarget.IsMatch(param))
                {
                    _defaultFilter = new RowFormula(param, FormulaPlaceholderType.Target);
                }
                else
                {
                    StartAtKey = param;
                }
            }
            // The filter bar's default filter only applies when no target parameter supplied one.
            if (_defaultFilter == null && !String.IsNullOrEmpty(FilterBar.DefaultFilter))
            {
                _defaultFilter = new RowFormula(FilterBar.DefaultFilter, FormulaPlaceholderType.This, DataSource.Headers);
            }

            // Removes any earlier subscriptions first, so initialising again does not leave
            // duplicate handlers.
            UnSubscribeFromMessengerHub();
            // Each handler ignores messages about other data sources.
            _dsUpdateStartToken = AppConfig.MessengerHub.Subscribe<Models.DSUpdateStartMessage>(m =>
            {
                if (m.DataSourceId != DataSource.Id)
                {
                    return;
                }
                SetBusy(true, T.Loading);
            });

            _dsUpdateEndToken = AppConfig.MessengerHub.Subscribe<Models.DSUpdateEndMessage>(m =>
            {
                if (m.DataSourceId != DataSource.Id)
                {
                    return;
                }

                if (!String.IsNullOrWhiteSpace(m.ErrorMessage))
                {
                    ShowAlert(T.DataSourceUpdateError.FormatWith(m.ErrorMessage));
                }

                // The map is reloaded only when the data actually changed. Errors are logged, and
                // the busy state is cleared either way.
                if (m.DataSourceChanged)
                {
                    try
                    {
                        Load();
                    }
                    catch (Exception exp)
                    {
                        AppConfig.Logger.Error(exp);
                    }
                }
                SetBusy(false);
            });

            // A new filter state replaces the user filters, reloads the map and saves the filters.
            // The screen stays busy while the load has not succeeded.
            _filtersToken = AppConfig.MessengerHub.Subscribe<FilterState>(m =>
            {
                if (m.DataSourceId != DataSource.Id)
                {
                    return;
                }
                _userFilters = m.Filters;
                try
                {
                    Load();
                    DataSource.WriteFilters(_userFilters);
                }
                catch (Exception exp)
                {
                    AppConfig.Logger.Error(exp);
                }
                SetBusy(!IsLoaded, T.Loading);
            });
        }

        /// <summary>
        /// Wires the page controls. This must run after InitialiseModel, because it reads
        /// PinControl, the map options and the filter scheduler.
        /// </summary>
        protected override void InitialisePage()
        {
            base.InitialisePage();
            Page.SearchBox.Set(
                placeholderFn: SearchHintFn,
                textChanged: _ =>
                {
                    // Each text change schedules FilterChoices with a delay of FILTER_DELAY_MS and
                    // marks the user as interacting.
                    _filterScheduler.Schedule(FILTER_DELAY_MS);
                    IsUserInteracting = true;
                }
                );
            Page.FilterBtn.Set(
                visibleFn: v => FilterBar != null && FilterBar.AllowFilter.IsTrue(),
                tapped: () =>
                {
                    // The filter screen receives the data source id and the current user filters.
                    AppConfig.Navigation.Navigate(AppView.Filter, new object[]{
                            DataSource.Id, new FilterState
                            {
                                Filters = _userFilters
                            }
                        });
                },
                icon: SystemIcon.Filter.ToString(),
                iconSize: 32
                );

            Page.Map.Set(
                annotations: new VLayout<VMapAnnotation>(),
                clusterColor: PinControl?.ClusterColor ?? "#FF0000",
                mapType: _mapType,
                mapTileSourceUrl: _mapTileSourceUrl,
                showUserLocation: _showUserLocation,
                selectionChanged: v =>
                {
                    // SelectedIndex is the pin's Index, which UpdateMapUI makes equal to the row's
                    // position in FilteredRows.
                    int selectedIndex = v.SelectedIndex;
                    if (selectedIndex > -1)
                    {
                        _lastSelected = FilteredRows[selectedIndex];
                    }
                },
                popupTapped: v => PopupTappedFn(),
                geojsonerror: GeoJsonErrorFn
                );

            // The user's location is only seeded when it is shown and the last known latitude is
            // not 0.
            if (_showUserLocation && AppConfig.Geo.LastPosition != null && AppConfig.Geo.LastPosition.Latitude != 0)
            {
                Page.Map.UserLocation.Latitude = AppConfig.Geo.LastPosition.Latitude; //This may have been blanked out by the GPS checker
                Page.Map.UserLocation.Longitude = AppConfig.Geo.LastPosition.Longitude;
            }
        }

        /// <summary>
        /// Returns null until InitialiseModel has set Model, and InitialiseModel checks for that.
        /// </summary>
        protected override ScreenDesignControlBase GetNavBarDesign()
        {
            if (Model == null)
            {
                return null;
            }
            return Model.Layout.GetTitleBar();
        }

        /// <summary>
        /// Replaces row placeholders in the value with values from the last selected row. It
        /// returns a new interaction that copies only the type, the target screen and the resolved
        /// value.
        /// </summary>
        protected override ScreenDesignInteraction PrepareInteraction(ScreenDesignInteraction interaction, string value)
        {
            if (!String.IsNullOrEmpty(value))
            {
                bool useFormulaStrings = interaction.OpensScreenWithFormulaParameter();
                value = FormulaUtils.ReplaceWithRowValues(value, _lastSelected, DataSource.Headers, useFormulaStrings: useFormulaStrings);
            }

            return new ScreenDesignInteraction
            {
                InteractionType = interaction.InteractionType,
                InteractScreen = interaction.InteractScreen,
                InteractValue = value
            };
        }

        /// <summary>
        /// Refuses a reload when the base class declines, when a background reload arrives while
        /// the user is searching, or when the user has moved the map. Otherwise it shows the busy
        /// state and loads synchronously.
        /// </summary>
        protected override bool ReloadInternal(bool callerIsBackground, bool force)
        {
            if (!base.ReloadInternal(callerIsBackground, force))
            {
                return false;
            }
            if ((IsUserInteracting && callerIsBackground) || Page.Map.UserHasInteracted)
            {
                return false;
            }
            SetBusy(true, T.Loading);
            Load();
            return true;
        }

        /// <summary>
        /// After a critical error nothing runs, not even the base resume. Otherwise interaction is
        /// reset, and the screen is force reloaded if it has not loaded yet.
        /// </summary>
        public override void OnResume()
        {
            if (HasCriticalError)
            {
                return;
            }
            base.OnResume();

            IsUserInteracting = false;
            if (!IsLoaded)
            {
                Reload(false, true);
            }
            else
            {
                SetBusy(false);
            }
            Page.UpdateUI(false);
        }

        /// <summary>
        /// The scheduler is disposed and nulled before unsubscribing from the hub.
        /// </summary>
        public override void Dispose()
        {
            _filterScheduler?.Dispose();
            _filterScheduler = null;

            UnSubscribeFromMessengerHub();
            base.Dispose();
        }

        /// <summary>
        /// A delay of 1000 ms, that is one second, between a search text change and the filter run.
        /// </summary>
        public const int FILTER_DELAY_MS = 1000;
        private BackgroundScheduler _filterScheduler;
        /// <summary>
        /// Incremented by each FilterChoices run, so a run can detect that a newer one has started.
        /// </summary>
        private int _filterTicket = 0;
    }
}

/*
 * Lets the user build up to three row filters for one data source and publishes the finished set
 * when the presenter is disposed. InitialiseModel loads the data source and keeps only the headers
 * that are filterable and not images. It converts the header indices of any incoming filters from
 * data source positions to positions in that reduced list, then pads with reset rows.
 * InitialisePage binds one filter line per row, and each line's picker and text box callbacks read
 * and write RowFilters by index. Lookup data sources for reference headers are loaded once and
 * cached. Dispose drops incomplete filters, converts header indices back, and publishes a
 * FilterState message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Synotec.Common;
using Synotec.Common.Entities.ME;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Environment;
using Synotec.Mobile.Models;
using Synotec.Mobile.Pages;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Presenters
{
    public class FilterPR : PagePresenterBase<DataSource, FilterVPage>
    {
        #region Model

        /// <summary>
        /// RowFilters is padded to at least this many rows, and the page builds exactly this many
        /// filter lines.
        /// </summary>
        private const int MAXFILTERS = 3;

        Guid _dataSourceId;
        /// <summary>
        /// Picker positions are enumeration positions of this dictionary, so the insertion order in
        /// the constructor fixes what each type picker index means.
        /// </summary>
        Dictionary<string, string> _filterTypes;
        
        /// <summary>
        /// While the page is open, Header holds an index into AvailableHeaders, not into
        /// Model.Headers.
        /// </summary>
        private List<RowFormula> RowFilters { get; set; }
        List<HeaderConfig> AvailableHeaders { get; set; }

        /// <summary>
        /// Filled by GetLookup so that each referenced data source's rows are loaded at most once
        /// per presenter.
        /// </summary>
        Dictionary<Guid, DataSource> _lookups = new Dictionary<Guid, DataSource>();

        #endregion Model

        #region Init

        public FilterPR()
        {
            Title = VirtualUI.T.FilterOptions;

            _filterTypes = new Dictionary<string, string>();
            _filterTypes.Add("eq", VirtualUI.T.FilterEq);
            _filterTypes.Add("ne", VirtualUI.T.FilterNe);
            _filterTypes.Add("lt", VirtualUI.T.FilterLt);
            _filterTypes.Add("lte", VirtualUI.T.FilterLte);
            _filterTypes.Add("gt", VirtualUI.T.FilterGt);
            _filterTypes.Add("gte", VirtualUI.T.FilterGte);
            _filterTypes.Add("cn", VirtualUI.T.FilterCn);
            _filterTypes.Add("ncn", VirtualUI.T.FilterNcn);
        }

        protected override void InitialiseModel(params object[] parameters)
        {
            // The unboxing cast requires a Guid here; an optional parameters[1] carries a
            // FilterState to restore.
            _dataSourceId = (Guid)parameters[0];
            Model = DataSource.Get(_dataSourceId);
            AvailableHeaders = Model.Headers.Where(h => !h.DisableFilter 
                && h.DataType != ItemDataType.Image).ToList();

            RowFilters = new List<RowFormula>();
            if(parameters.Length > 1)
            {
                FilterState onOpenFilters = parameters[1] as FilterState;
                if(onOpenFilters.Filters != null)
                {
                    foreach(RowFormula onOpenFilter in onOpenFilters.Filters)
                    {
                        // filter config header is always going to be the index of non filtered header
                        if(onOpenFilter.Header < Model.Headers.Count)
                        {
                            // The restored RowFormula objects are changed in place. Example: with
                            // Model.Headers [Name, Photo(image), Qty], AvailableHeaders is [Name,
                            // Qty]. An incoming Header of 2 (Qty) becomes 1, while Header 1
                            // (Photo) becomes -1 and that filter is dropped.
                            onOpenFilter.Header = AvailableHeaders.IndexOf( Model.Headers[onOpenFilter.Header] );
                            if(onOpenFilter.Header >= 0)
                            {
                                RowFilters.Add(onOpenFilter);

                            }
                        }
                    }
                }
            }

            // Pads with default, hidden rows up to MAXFILTERS; when three or more filters were
            // restored, nothing is added.
            for (int i = RowFilters.Count; i < MAXFILTERS; i++)
            {
                RowFilters.Add(new RowFormula());
                ResetRowFilter(i);
            }

            // The first line is always shown, even when nothing was restored.
            RowFilters[0].InUse = true;
        }

        protected override void InitialisePage()
        {
            base.InitialisePage();
            
            // Visible only while some row is unused; a tap reveals the first unused row, and
            // UpdateUI re-runs each line's visibleFn.
            Page.AddBtn.Set(visibleFn: (v) => RowFilters.Exists(f => !f.InUse), tapped: () =>
            {
                RowFormula f = RowFilters.FirstOrDefault(r => !r.InUse);
                if (f != null) { f.InUse = true; };
                Page.UpdateUI();
            });

            // Apply only exits; the filters are published from Dispose, not here.
            Page.ApplyBtn.Set(tapped: SetExit);

            // Clear resets every row, which also hides them, then shows row 0 again.
            Page.ClearBtn.Set(tapped: () =>
            {
                for (int i = 0; i < RowFilters.Count; i++)
                {
                    ResetRowFilter(i);
                }
                RowFilters[0].InUse = true;
                Page.UpdateUI();
            });

            // Each line is configured before it is added, and SetVFilterLineFromRowFilter runs
            // afterwards because it reads the line back from Page.FilterLines[i].
            for (int i = 0; i < MAXFILTERS; i++)
            {
                VFilterLine fl = new VFilterLine(i);
                SetFilterLine(fl);
                Page.FilterLines.Add(fl);

                SetVFilterLineFromRowFilter(i);
            }
            Page.FilterLines.UpdateUI();
        }

        #endregion Init

        #region Events

        protected override bool CanShowForceSync => false;

        #endregion Events

        #region Internal

        /// <summary>
        /// Every callback finds its row through the control's Index at call time, so line i always
        /// edits RowFilters[i].
        /// </summary>
        private void SetFilterLine(VFilterLine line)
        {
            if (Page == null) return;

            line.Set(
                visibleFn: (v) => RowFilters[(v as VFilterLine).Index].InUse);

            line.HeaderPckr.Set(
                itemsFn: (v) =>
                {
                    List<VPickerItem> items = new List<VPickerItem>();
                    for (int p = 0; p < AvailableHeaders.Count; p++)
                    {
                        // Item positions equal AvailableHeaders positions, so the item marked
                        // selected is the row's Header.
                        items.Add(new VPickerItem(p, AvailableHeaders[p].Name, selected: p == RowFilters[v.Index].Header));
                    }
                    return items;
                }, selectionChanged: (idx, sel) =>
                {
                    // A negative selection means nothing was chosen, and the row stays unchanged.
                    if (sel <= -1) return;
                    // Chosen lookup values belong to the previous header's reference table, so
                    // they are cleared. The name and type are copied because Dispose checks
                    // HeaderName.
                    Page.FilterLines[idx].ValuePckr.SelectedIndices.Clear();
                    RowFilters[idx].DataValues = new List<string>();
                    RowFilters[idx].Header = sel;
                    RowFilters[idx].HeaderName = AvailableHeaders[sel].Name;
                    RowFilters[idx].HeaderType = AvailableHeaders[sel].DataType;
                    Page.FilterLines[idx].UpdateUI();
                },
                selectedIndex: RowFilters[line.HeaderPckr.Index].Header);

                line.TypePckr.Set(
                    itemsFn: (v) =>
                    {
                        List<VPickerItem> items = new List<VPickerItem>();
                        for (int p = 0; p < _filterTypes.Count; p++)
                        {
                            var pair = _filterTypes.ElementAt(p);
                            items.Add(new VPickerItem(p, pair.Value, selected: pair.Key == RowFilters[v.Index].FilterType));
                        }
                        return items;
                    }, selectionChanged: (idx, sel) =>
                    {
                        if (sel <= -1) return;
                        // Converts the picker position back to an operator code by dictionary
                        // order; for example, position 2 gives "lt".
                        RowFilters[idx].FilterType = _filterTypes.Keys.ElementAt(sel);
                        Page.FilterLines[idx].UpdateUI();
                    }, 
                    selectedIndex: _filterTypes.Keys.ToList()
                        .IndexOf(RowFilters[line.TypePckr.Index].FilterType)); // this relies on _filterType not being modified

                    line.RemoveBtn.Set(tapped: () =>
                    {
                        // Removing resets and hides the row, then row 0 is forced visible again,
                        // so removing the first line only clears it.
                        if (line.Index < 0) return;
                        ResetRowFilter(line.Index);
                        RowFilters[0].InUse = true;
                        Page.UpdateUI();
                    });

                    line.ValuePckr.Set(
                        visibleFn: (v) => ValuePickerVisible(( v as VPickerBase ).Index),
                        selectedIndices: GetValueSelectedIndices(line.ValuePckr.Index),
                        itemsFn: (v) =>
                        {
                            List<VPickerItem> items = new List<VPickerItem>();
                            HeaderConfig h = GetDSHeaderForFilter(v.Index);
                            // Only headers with a RefId offer a value list; other headers get no
                            // items and use the text box instead.
                            if(h.RefId.HasValue == false) return items;

                            DataSource lookup = GetLookup(h.RefId.Value);
                            // A restored filter may have a null DataValues, which would break the
                            // Contains check below.
                            if( RowFilters[v.Index].DataValues == null)
                            {
                                RowFilters[v.Index].DataValues = new List<string>();
                            }
                            for(int r = 0; r < lookup.Rows.Count; r++)
                            {
                                RowData data = lookup.Rows.ElementAt(r);
                                // Item position equals row position in lookup.Rows, and
                                // selectionChanged relies on this to map indices back to rows.
                                items.Add(new VPickerItem(r, lookup.GetDefaultTitleText(data), 
                                    selected: RowFilters[v.Index].DataValues.Contains(data.Value())));
                            }
                            return items;
                        }, selectionChanged: (v) =>
                        {
                            if (v.Index <= -1 || v.SelectedIndices == null) return;
                            HeaderConfig h = GetDSHeaderForFilter(v.Index);
                            if (h.RefId.HasValue == false) return;
                            DataSource lookup = GetLookup(h.RefId.Value);
                            // Rebuilds the list from the selected positions and stores each row's
                            // value rather than its position; negative indices are skipped.
                            RowFilters[v.Index].DataValues = new List<string>();
                            foreach(int i in v.SelectedIndices)
                            {
                                if(i >= 0)
                                {
                                    RowData data = lookup.Rows[i];
                                    RowFilters[v.Index].DataValues.Add(data.Value());
                                }
                            }
                            Page.FilterLines[v.Index].UpdateUI();
                        });

                        // Exactly one of the text box and the value picker is visible, decided by
                        // whether the header has a RefId.
                        line.ValueBox.Set(placeholderFn: (v) => GetDSHeaderForFilter(v.Index).DataType == ItemDataType.Number?
                            VirtualUI.T.IntegerHint : VirtualUI.T.TextHint, 
                            textChanged: (text) => {
                                if (line.Index <= -1) return;
                                // Typed text goes to DataValue and picker choices go to
                                // DataValues; Dispose keeps a filter that has either.
                                RowFilters[line.Index].DataValue = text;
                            }, visibleFn: (v) => ValuePickerVisible((v as VTextBox).Index ) == false);
        }

        /// <summary>
        /// The Page check lets ResetRowFilter run when no page exists yet, as it does from
        /// InitialiseModel.
        /// </summary>
        private void SetVFilterLineFromRowFilter(int idx)
        {
            if (Page == null) return;

            VFilterLine fl = Page.FilterLines[idx];
            fl.HeaderPckr.SelectedIndex = GetHeaderSelectedIndex(idx);
            fl.TypePckr.SelectedIndex = GetTypeSelectedIndex(idx);
            fl.ValueBox.Text = RowFilters[idx].DataValue;
            fl.ValuePckr.SelectedIndices = GetValueSelectedIndices(idx);
        }

        private void ResetRowFilter(int idx)
        {
            RowFormula rf = RowFilters[idx];
            // Defaults are "eq" and the first data source header, mapped to its AvailableHeaders
            // index. When that header is not filterable, Header stays 0 and the name and type are
            // taken from the first available header.
            rf.FilterType = "eq";
            rf.Header = 0;
            rf.InUse = false;
            rf.DataValue = null;

            // Example: Model.Headers [Photo(image), Name] gives AvailableHeaders [Name]. Photo is
            // not found, so Header stays 0 and takes Name's name and type, which is
            // AvailableHeaders[0].
            HeaderConfig h = Model.Headers[rf.Header];
            int i = AvailableHeaders.IndexOf(h);
            if (i >= 0)
            {
                rf.Header = i;
                rf.HeaderName = h.Name;
                rf.HeaderType = h.DataType;

            }
            else if (AvailableHeaders.Count > 0)
            {
                rf.HeaderName = AvailableHeaders[0].Name;
                rf.HeaderType = AvailableHeaders[0].DataType;
            }

            // After a reset DataValues is never null, which Dispose relies on for its Count check.
            if (rf.DataValues == null) rf.DataValues = new List<string>();
            rf.DataValues.Clear();

            // Refreshes the matching line if the page exists; otherwise nothing happens.
            SetVFilterLineFromRowFilter(idx);
        }


        private bool ValuePickerVisible(int idx)
        {
            // The value picker is shown only when the filter's header references another data
            // source.
            return GetDSHeaderForFilter(idx).RefId.HasValue;
        }

        private int GetHeaderSelectedIndex(int filterIdx)
        {
            // A negative Header shows the first header instead.
            if (RowFilters[filterIdx].Header < 0) return 0;
            return RowFilters[filterIdx].Header;
        }

        private int GetTypeSelectedIndex(int idx)
        {
            if (RowFilters[idx].FilterType.HasValue() == false)
                return 0;
            // Returns -1 when the stored code is not a key in _filterTypes.
            return _filterTypes.Keys.ToList().IndexOf(RowFilters[idx].FilterType);
        }

        private List<int> GetValueSelectedIndices(int idx)
        {
            // Restores the picker selection from stored values: each value's lookup row supplies
            // its Index. Values with no matching row become null entries and are skipped.
            List<RowData> items = GetValueSelectedItems(idx, out DataSource lookup);

            if(items == null) return new List<int>();
            return items.Where(r => r != null).Select(r => r.Index).ToList();
        }

        private DataSource GetLookup(Guid dsid)
        {
            // A lookup is loaded with its default display columns the first time it is requested,
            // then served from the cache.
            if (_lookups.ContainsKey(dsid) == false)
            {
                DataSource lookup = DataSource.Get(dsid);
                List<int> cols = lookup.GetDefaultDisplayColumns();
                lookup.LoadRows(cols, true);
                _lookups.Add(lookup.Id, lookup);
            }
            return _lookups[dsid];
        }

        private List<RowData> GetValueSelectedItems(int idx, out DataSource ds)
        {
            ds = null;

            // No stored values means nothing is selected; the null result becomes an empty list in
            // GetValueSelectedIndices.
            if (RowFilters[idx].DataValues.Count == 0) return null;

            HeaderConfig h = GetDSHeaderForFilter(idx);
            if (h.RefId.HasValue == false) return null;

            ds = GetLookup(h.RefId.Value);

            List<RowData> lvs = new List<RowData>();
            foreach(string val in RowFilters[idx].DataValues)
            {
                // Each stored value is matched by a linear search of the lookup rows.
                RowData row = ds.Rows.FirstOrDefault(i => i.Value() == val);
                lvs.Add(row);
            }
            return lvs;
        }

        private HeaderConfig GetDSHeaderForFilter(int idx)
        {
            // Returns null when the line index is out of range or Header is past the end of
            // AvailableHeaders.
            if (idx < 0 
                || idx >= RowFilters.Count()
                || RowFilters[idx].Header >= AvailableHeaders.Count)
                return null;

            return AvailableHeaders[RowFilters[idx].Header];
        }

        public override void Dispose()
        {
            // Nothing is published when no data source was loaded.
            if (Model != null)
            {
                // get rid of filters that have invalid fields
                List<RowFormula> usedFilters = RowFilters.Where(f =>
                    (f.InUse && (string.IsNullOrEmpty(f.DataValue) == false || f.DataValues.Count > 0) && 
                        string.IsNullOrEmpty(f.HeaderName) == false 
                        && string.IsNullOrEmpty(f.FilterType) == false)).ToList();

                // Converts Header back from an AvailableHeaders position to a Model.Headers
                // position, the reverse of InitialiseModel. Example: with AvailableHeaders [Name,
                // Qty] and Model.Headers [Name, Photo, Qty], 1 becomes 2.
                foreach(RowFormula f in usedFilters)
                {
                    HeaderConfig h = AvailableHeaders[f.Header];
                    f.Header = Model.Headers.IndexOf(h);
                }

                // Subscribers tell which data source the filters belong to by DataSourceId; only
                // the filters kept above are sent.
                AppConfig.MessengerHub.Publish(new FilterState() { DataSourceId = _dataSourceId, Filters = usedFilters });
            }
            
            base.Dispose();
        }

        #endregion Internal
    }
    
    /// <summary>
    /// A messenger message type with the same DataSourceId and Filters members as the FilterState
    /// published above.
    /// </summary>
    public class FilterStatePR : TinyMessenger.ITinyMessage
    {
        public object Sender { get; private set; }
        
        public Guid DataSourceId { get; set; }
        public List<RowFormula> Filters { get; set; }

    }
}

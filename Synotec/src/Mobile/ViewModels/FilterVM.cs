/*
 * Runs the filter-options screen for one data source. Initialise loads the source and, optionally,
 * a previous FilterState, then keeps a short list of RowFormula rows that the view shows, edits
 * and hides by row index. The selection methods work in pairs: one fills a picker, one reports the
 * current choice and one takes the change and raises a named notification, with the row in
 * LastFilterChanged. Lookup columns are filled from referenced data sources, which are loaded once
 * and cached. Dispose publishes the finished filters as a FilterState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Synotec.Common;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.ViewModels
{
	public class FilterVM : ViewModelBase<DataSource>
	{
		/// <summary>
		/// Filters is padded up to this many rows. Adding a filter only turns InUse on for a row
		/// that already exists.
		/// </summary>
		private const int MAXFILTERS = 3;
		private Guid _dataSourceId;
		/// <summary>
		/// Maps operator codes to their localised labels. Pickers refer to an operator by its
		/// position in this dictionary's enumeration, so GetFilterTypes, FilterTypeSelectedIndex
		/// and FilterType_Change all rely on that same order.
		/// </summary>
		private Dictionary<string, string> FilterTypes;

		private List<RowFormula> Filters { get; set; }
		private List<HeaderConfig> AvailableHeaders { get; set; }
		private Dictionary<Guid, DataSource> _lookups = new Dictionary<Guid, DataSource>();

		public FilterVM()
		{
			AddFilter_Command = new DelegateCommand(AddFilter_Execute);

			Title = AppStrings.Current.FilterOptions;

			FilterTypes = new Dictionary<string, string>();
            FilterTypes.Add("eq", AppStrings.Current.FilterEq);
            FilterTypes.Add("ne", AppStrings.Current.FilterNe);
            FilterTypes.Add("lt", AppStrings.Current.FilterLt);
            FilterTypes.Add("lte", AppStrings.Current.FilterLte);
            FilterTypes.Add("gt", AppStrings.Current.FilterGt);
            FilterTypes.Add("gte", AppStrings.Current.FilterGte);
			FilterTypes.Add("cn", AppStrings.Current.FilterCn);
			FilterTypes.Add("ncn", AppStrings.Current.FilterNcn);
		}

		public override void Initialise(object[] parameters)
		{
			_dataSourceId = (Guid)parameters[0];
			Model = DataSource.Get(_dataSourceId);

			// Inside this class a RowFormula.Header is an index into this list, not into
			// Model.Headers. Disabled and image columns are dropped, so the two indexes differ
			// once any column is excluded.
			AvailableHeaders = Model.Headers.Where(h => !h.DisableFilter && h.DataType != ItemDataType.Image).ToList();

			Filters = new List<RowFormula>();

			//restore previous filters
			if (parameters.Length > 1)
			{
				// Restored filters carry Header as a Model.Headers index, the form Dispose
				// publishes. With headers [A, B(image), C], a saved Header 2 (C) becomes 1 here.
				// Filters on columns that are gone or no longer filterable are dropped.
				var s = parameters[1] as FilterState;
				if (s.Filters != null)
				{
					foreach (var f in s.Filters)
					{
						if (f.Header < Model.Headers.Count)
						{
							f.Header = AvailableHeaders.IndexOf(Model.Headers[f.Header]);
							if (f.Header >= 0)
							{
								Filters.Add(f);
							}
						}
					}
				}
			}

			for (int i = Filters.Count; i < MAXFILTERS; i++)
			{
				AddNewFilter();
			}
			// This makes at least the first row visible, even when nothing was restored.
			Filters[0].InUse = true;
		}

		/// <summary>
		/// Builds an "eq" row on the first column. When that column is not filterable, the name and
		/// type come from AvailableHeaders[0], which matches the Header of 0 it keeps.
		/// </summary>
		private void AddNewFilter()
		{
			var f = new RowFormula() { FilterType = "eq" };
			var h = Model.Headers[f.Header];
			int availIdx = AvailableHeaders.IndexOf(h);
			// If the first column is not filterable, Header stays 0 and so points at the first
			// available column, which then supplies the name and type.
			if (availIdx >= 0)
			{
				f.Header = availIdx;
				f.HeaderName = h.Name;
				f.HeaderType = h.DataType;
			}
			else if (AvailableHeaders.Count > 0)
			{
				f.HeaderName = AvailableHeaders[0].Name;
				f.HeaderType = AvailableHeaders[0].DataType;
			}
			if (f.DataValues == null)
			{
				f.DataValues = new List<string>();
			}
			Filters.Add(f);
		}

		#region UI Properties

		public string FiltersHeader_Text { get { return AppStrings.Current.FilterBy; } }

		public string FilterApply_Text { get { return AppStrings.Current.FilterApply; } }
		public void FilterApply_Execute(object parameter)
		{
			SetExit();
		}

		public string FilterClear_Text { get { return AppStrings.Current.FilterClear; } }
		public void FilterClear_Execute(object parameter)
		{
			Filters.Clear();
			for (int i = Filters.Count; i < MAXFILTERS; i++)
			{
				AddNewFilter();
			}
			Filters[0].InUse = true;
            RaisePropertyChanged("FilterRemoved");
		}

		public string AddFilter_Text { get { return AppStrings.Current.FilterAdd; } }

		public bool AddFilter_Visible
		{
			get
			{
				// The Add button hides once every row is in use.
				return (Filters.Exists(f=> !f.InUse));
			}
			
		}

        public DelegateCommand AddFilter_Command { get; private set; }
		/// <summary>
		/// This turns on the first hidden row and creates no new one, so the number of rows stays
		/// fixed.
		/// </summary>
		public void AddFilter_Execute(object parameter)
		{
            var avail = Filters.FirstOrDefault(f => !f.InUse);
            if (avail != null) {
                avail.InUse = true;
                RaisePropertyChanged("FilterAdded");
            }
		}
		public bool Filter_Visible(int idx) { return Filters[idx].InUse; }

		public string FilterHeader_Hint { get { return AppStrings.Current.ChooseHint; } }
		public string FilterHeaderSelectedText(int idx)
		{
			// A negative Header means nothing is chosen: the text is blank and the picker falls
			// back to index 0.
			if (Filters[idx].Header < 0) return string.Empty;
			return Filters[idx].HeaderName;
		}
		public int FilterHeaderSelectedIndex(int filterIdx)
		{
			if (Filters[filterIdx].Header < 0) return 0;
			return Filters[filterIdx].Header;
		}
		/// <summary>
		/// Index -1 means no selection and is ignored. Name and type are copied from the chosen
		/// column because Dispose filters on HeaderName.
		/// </summary>
		public void FilterHeader_Change(int idx, int selectedIndex)
		{
			if (selectedIndex <= -1) return;
			Filters[idx].Header = selectedIndex;
			Filters[idx].HeaderName = AvailableHeaders[selectedIndex].Name;
			Filters[idx].HeaderType = AvailableHeaders[selectedIndex].DataType;
			LastFilterChanged = idx;
			RaisePropertyChanged("FilterHeaderChanged");
		}
		public List<UIElementConfig> GetHeaderNames(int idx)
		{
			var chosenIdx = Filters[idx].Header;
			var result = new List<UIElementConfig>();
			for (int h = 0; h < AvailableHeaders.Count; h++)
			{
				var header = AvailableHeaders[h];
				result.Add(new UIElementConfig
				{
					IsSelected = h == chosenIdx,
					Index = h,
					Label_Text = header.Name,
				});
			}
			return result;
		}

		public int LastFilterChanged { get; private set; }


		public string FilterTypeSelectedText(int idx)
		{
			if (string.IsNullOrEmpty(Filters[idx].FilterType)) return string.Empty;
			return FilterTypes[Filters[idx].FilterType];
		}
		public int FilterTypeSelectedIndex(int idx)
		{
			// The position is found by matching the label text against the dictionary values, in
			// enumeration order.
			if (string.IsNullOrEmpty(Filters[idx].FilterType)) return 0;
			var items = FilterTypes.Values.ToList();
            var text = FilterTypeSelectedText(idx);
			return items.IndexOf(text);
		}
		public void FilterType_Change(int idx, int selectedIndex)
		{
			if (selectedIndex <= -1) return;
            // The picker position is turned back into the operator code at the same position in
            // enumeration order.
            Filters[idx].FilterType = FilterTypes.Keys.ElementAt(selectedIndex); 
            LastFilterChanged = idx; 
            RaisePropertyChanged("FilterTypeChanged");
		}
        public List<UIElementConfig> GetFilterTypes(int idx)
        {
            var result = new List<UIElementConfig>();
            for (int t = 0; t < FilterTypes.Count; t++)
            {
				var ft = FilterTypes.ElementAt(t);
                result.Add(new UIElementConfig
                {
					IsSelected = ft.Key == Filters[idx].FilterType,
                    Index = t,
					Label_Text = ft.Value
                });
            }
            return result;
        }

		public bool FilterDataValueText_Visible(int idx) { return Filter_Visible(idx) && !FilterDataValueLookup_Visible(idx); }
		/// <summary>
		/// A column that references another data source (RefId) gets a multi-select lookup. All
		/// other columns get the free-text field from FilterDataValueText_Visible.
		/// </summary>
		public bool FilterDataValueLookup_Visible(int idx)
		{
			if (!Filter_Visible(idx)) return false;
			var h = GetDSHeaderForFilter(idx);
			return h.RefId.HasValue;
		}
		public ItemDataType FilterDataValueType(int idx)
		{
			var h = GetDSHeaderForFilter(idx);
			return h.DataType;
		}
		public string FilterDataValue_Hint(int idx)
		{
			if (FilterDataValueType(idx) == ItemDataType.Number) return AppStrings.Current.IntegerHint;
			return AppStrings.Current.TextHint;
		}
		public string FilterDataValueText_Text(int idx) { return Filters[idx].DataValue; }
		public void FilterDataValueText_Change(int idx, string value)
		{
			if (idx <= -1) return;
			Filters[idx].DataValue = value; 
            LastFilterChanged = idx; 
            RaisePropertyChanged("FilterValueChanged");
		}

		/// <summary>
		/// Joins the titles of the chosen rows. Values "X" and "Y" first build ", X, Y", then
		/// Substring(2) cuts off the leading separator to give "X, Y".
		/// </summary>
		public string FilterDataValueSelectedLookupText(int idx)
		{
			var result = string.Empty;
			DataSource ds = null;
            var chosenItems = GetSelectedLookupItemsForFilter(idx, out ds);
			if (chosenItems != null)
			{
				foreach (var row in chosenItems)
				{
					result += ", " + (ds.GetDefaultTitleText(row) ?? string.Empty);
				}
			}
			if (result.Length > 0) return result.Substring(2);
			return result;
		}
		public int FilterDataValueSelectedLookupIndex(int idx)
		{
			return GetSelectedLookupItemsIndexForFilter(idx);
		}

		/// <summary>
		/// Each referenced source is loaded with its default display columns once and kept for the
		/// life of this view model.
		/// </summary>
		private DataSource GetLookup(Guid dsid)
		{
			if (!_lookups.ContainsKey(dsid))
			{
				var ds = DataSource.Get(dsid);
				var dcols = ds.GetDefaultDisplayColumns();
				ds.LoadRows(dcols, true, null);
				_lookups.Add(ds.Id, ds);
			}
			return _lookups[dsid];
		}
        /// <summary>
        /// Gives the row index of the first stored value only. It returns -1 when there are no
        /// values, when the column is not a lookup, or when FindIndex finds no match.
        /// </summary>
        private int GetSelectedLookupItemsIndexForFilter(int idx)
        {
            if (Filters[idx].DataValues.Count == 0) return -1;
            var h = GetDSHeaderForFilter(idx);
            if (!h.RefId.HasValue) return -1;
            var lookup = GetLookup(h.RefId.Value);
            foreach (var val in Filters[idx].DataValues)
            {
                return lookup.Rows.FindIndex(i => i.GetValue() == val);
            }
            return -1;
        }
		/// <summary>
		/// One entry is added per stored value, in the same order. ds stays null whenever null is
		/// returned.
		/// </summary>
		private List<RowData> GetSelectedLookupItemsForFilter(int idx, out DataSource ds)
		{
			ds = null;
			if (Filters[idx].DataValues.Count == 0) return null;
			var h = GetDSHeaderForFilter(idx);
			if (!h.RefId.HasValue) return null;
			ds = GetLookup(h.RefId.Value);
			var result = new List<RowData>();
			foreach (var val in Filters[idx].DataValues)
			{
				var row = ds.Rows.FirstOrDefault(i => i.GetValue() == val);
				result.Add(row);
			}
			return result;
		}
		public List<UIElementConfig> GetDataValueLookupOptions(int idx)
		{
			var result = new List<UIElementConfig>();
			var h = GetDSHeaderForFilter(idx);
			if (!h.RefId.HasValue) return result;
			var ds = GetLookup(h.RefId.Value);
			if (Filters[idx].DataValues == null)
			{
				Filters[idx].DataValues = new List<string>();
			}
			for (int r = 0; r < ds.Rows.Count; r++)
			{
				var row = ds.Rows.ElementAt(r);
				// Add options to combo
				result.Add(new UIElementConfig
				{
					IsSelected = Filters[idx].DataValues.Contains(row.GetValue()),
					Label_Text = ds.GetDefaultTitleText(row),
					Index = r
				});
			}
			return result;
		}
		/// <summary>
		/// The selection replaces DataValues in full. Each index is a position in the cached
		/// lookup's Rows, the same positions GetDataValueLookupOptions gave out. Negative indexes
		/// are skipped.
		/// </summary>
		public void FilterDataValueLookup_Change(int idx, List<int> selectedOptionIdxs)
		{
			if (idx <= -1 || selectedOptionIdxs == null) return;
			var h = GetDSHeaderForFilter(idx);
			if (!h.RefId.HasValue) return;
			var ds = GetLookup(h.RefId.Value);
			Filters[idx].DataValues = new List<string>();
			foreach (var optIdx in selectedOptionIdxs)
			{
				if (optIdx < 0) continue;
				var row = ds.Rows[optIdx];
				Filters[idx].DataValues.Add(row.GetValue());
			}
			LastFilterChanged = idx;
			RaisePropertyChanged("FilterValueChanged");
		}

        /// <summary>
        /// Removing a row and appending a fresh default keeps the row count fixed. If the removed
        /// row was the only one in use, the first row is turned back on.
        /// </summary>
        public void FilterRemove(int idx)
        {
			if (idx <= -1) return;
            Filters.RemoveAt(idx);
            AddNewFilter();
            if (!Filters.Any(f => f.InUse))
            {
                Filters.First().InUse = true;
            }
            RaisePropertyChanged("FilterRemoved");
        }

		/// <summary>
		/// Returns null when idx or the row's Header is out of range. Callers that read RefId or
		/// DataType straight away assume it is in range.
		/// </summary>
		public HeaderConfig GetDSHeaderForFilter(int idx)
		{
			if (idx < 0 || idx >= Filters.Count) return null;
			var fheader = Filters[idx].Header;
			if (fheader >= AvailableHeaders.Count) return null;
			return AvailableHeaders[fheader];
		}

		#endregion

		/// <summary>
		/// Publishes a FilterState whenever a model was loaded, even if no filter qualifies. A
		/// filter qualifies only if it is in use, has a text or lookup value, and has both a column
		/// name and an operator.
		/// </summary>
		public override void Dispose()
		{
			if (Model != null)
			{
				var filters = Filters.Where(f =>
				{
					if (f.InUse)
					{
						if (!string.IsNullOrEmpty(f.DataValue) || f.DataValues.Count > 0)
						{
							if (!string.IsNullOrEmpty(f.HeaderName) && !string.IsNullOrEmpty(f.FilterType))
							{
								return true;
							}
						}
					}
					return false;
				}).ToList();

				foreach (var f in filters)
				{
					// Header is changed back from an AvailableHeaders index to a Model.Headers
					// index, the form Initialise expects on restore.
					var h = AvailableHeaders[f.Header];
					f.Header = Model.Headers.IndexOf(h);
				}

				AppConfig.MessengerHub.Publish(new FilterState
				{
					DataSourceId = _dataSourceId,
					Filters = filters,
				});
			}

			base.Dispose();
		}

	}

	/// <summary>
	/// A messenger payload that carries the filters for one data source, with Header as a
	/// Model.Headers index. The same object is what FilterVM.Initialise accepts as its second
	/// parameter.
	/// </summary>
	public class FilterState : TinyMessenger.ITinyMessage
	{
		public object Sender { get; private set; }

		public Guid DataSourceId { get; set; }
		public List<RowFormula> Filters { get; set; }

		public FilterState()
		{
		}
	}
}

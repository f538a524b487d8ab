/*
 * Builds a search box, a vertical table, an optional add-row button and a row of paging controls,
 * linking each to the model by name. Before the first build of the rows, the model is asked to fit
 * the table to the screen width. The table is rebuilt from scratch whenever the model's Rows
 * change. A tap on a body cell reports its row and column to CellClicked. Every button created is
 * tracked in _buttons so Dispose can release it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Android.App;
using Android.Views;
using Android.Widget;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Utils;
using Synotec.Mobile.ViewModels.FormWidgets;

namespace Synotec.Droid.Widgets
{
    /// <summary>
    /// Table of a repeat: search box, header row, one row per repeat (a tap on a cell edits it),
    /// an add-row button and paging buttons. Columns share the width by the model's ColumnSizes.
    /// </summary>
    public class TableSectionWidget : QuestionWidget<TableSectionWidgetVM>
    {
        /// <summary>
        /// Width per character in dp units, converted to pixels and passed to AdjustTableToFit.
        /// </summary>
        const int CharPixels = 9;
        EditText _search;
        LinearLayout _table;
        TextView _pageLabel;
        readonly List<View> _buttons = new List<View>();

        public TableSectionWidget(Activity context, TableSectionWidgetVM viewmodel) : base(context, viewmodel)
        {
            _search = new EditText(Context);
            _search.SetSingleLine(true);
            _search.TextChanged += HandleSearchChanged;
            BindingHelper.RegisterView("Search", _search);
            AddView(_search);

            _table = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            AddView(_table);

            // With no RowAddBtn config, no add button is created.
            var addBtn = ViewModel.RowAddBtn?.ToButton(Context);
            if (addBtn != null)
            {
                BindingHelper.RegisterView("RowAdd", addBtn);
                AddView(addBtn);
                _buttons.Add(addBtn);
            }

            // Paging order is First, Previous, label, Next, Last; buttons without a config are
            // skipped, but the label is always present.
            var paging = new List<View>();
            AddPagingButton(paging, "PagingFirst", ViewModel.PagingFirst);
            AddPagingButton(paging, "PagingPrevious", ViewModel.PagingPrevious);
            _pageLabel = new TextView(Context) { Gravity = GravityFlags.Center };
            BindingHelper.RegisterView("PagingLabel", _pageLabel);
            paging.Add(_pageLabel);
            AddPagingButton(paging, "PagingNext", ViewModel.PagingNext);
            AddPagingButton(paging, "PagingLast", ViewModel.PagingLast);
            AddViewsToHorizontalLayout(paging);

            // Runs before LoadRows so the first rows are built after the model has adjusted to the
            // screen width.
            ViewModel.AdjustTableToFit(CharPixels.Dps(), AppConfig.DeviceInfo.ScreenWidth);
            LoadRows();
            ViewModel.RaiseAllBindPropertiesChanged();
        }

        /// <summary>
        /// The button is added both to the row being built and to _buttons, which Dispose uses to
        /// release it.
        /// </summary>
        void AddPagingButton(List<View> into, string prefix, Synotec.Mobile.UI.UIElementConfig config)
        {
            if (config == null)
                return;
            var button = config.ToButton(Context);
            BindingHelper.RegisterView(prefix, button);
            into.Add(button);
            _buttons.Add(button);
        }

        void HandleSearchChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            // Writes only when the texts differ, so text the model already holds is not set on it
            // again.
            if (ViewModel != null && ViewModel.Search_Text != _search.Text)
                ViewModel.Search_Text = _search.Text;
        }

        void LoadRows()
        {
            // Also covers calls after Dispose has nulled _table.
            if (_table == null || ViewModel?.DisplayHeaders == null)
                return;
            _table.RemoveAllViews();
            var header = new List<string>();
            foreach (var h in ViewModel.DisplayHeaders)
                header.Add(h.Label_Text);
            // The header row uses index -1, which Row turns into bold cells that cannot be
            // clicked.
            _table.AddView(Row(header, -1));
            for (int r = 0; r < ViewModel.Rows.Count; r++)
                _table.AddView(Row(ViewModel.Rows[r], r));
        }

        LinearLayout Row(List<string> cells, int rowIdx)
        {
            var row = new LinearLayout(Context) { Orientation = Orientation.Horizontal };
            for (int c = 0; c < cells.Count; c++)
            {
                // A per-cell copy, so each click handler keeps its own column.
                var col = c;
                var cell = new TextView(Context) { Text = cells[c] };
                cell.SetPadding(4.Dps(), 6.Dps(), 4.Dps(), 6.Dps());
                if (rowIdx < 0)
                    cell.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
                else
                    cell.Click += (s, e) => ViewModel?.CellClicked(rowIdx, col);
                // Cells have zero width and share the row by weight. For example, ColumnSizes [2,
                // 1] with three cells gives weights 2, 1 and 1, so widths of one half, one quarter
                // and one quarter; columns beyond the list get weight 1.
                var weight = c < ViewModel.ColumnSizes.Count ? ViewModel.ColumnSizes[c] : 1f;
                cell.LayoutParameters = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, weight);
                row.AddView(cell);
            }
            return row;
        }

        protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(sender, e);
            // Only a change of Rows rebuilds the table, header row included.
            if (e.PropertyName == nameof(TableSectionWidgetVM.Rows))
                LoadRows();
        }

        protected override void Dispose(bool disposing)
        {
            // Detached before disposal so a late text event does not reach the disposed search
            // box.
            if (_search != null)
                _search.TextChanged -= HandleSearchChanged;
            base.Dispose(disposing);
            _search.DisposeIfNotNull();
            _search = null;
            _table.DisposeIfNotNull();
            _table = null;
            _pageLabel.DisposeIfNotNull();
            _pageLabel = null;
            foreach (var button in _buttons)
                button.DisposeIfNotNull();
            _buttons.Clear();
        }
    }
}

/*
 * Shows a repeat group's rows as a table widget, with optional search, paging and single-cell
 * inline editing. Initialise reads the paging threshold and regex settings from the form element,
 * builds headers, then fetches rows. Rows then flow from SourceRows through ApplySearch into
 * SearchedRows, and ApplyPaging slices those into PagedRows, which UpdateTableUI renders and
 * sizes. The current page and search text are stored as tree element attributes and read back on
 * the next Initialise, so a reopened table resumes where it left off. Typing in the search box is
 * debounced through a background scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.UI;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Instance;
using NRosa.Form.Api;
using NRosa.Xpath;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    //Searching, Pagination and filtering
    public class TableSectionWidgetPR : FormWidgetPresenter<TableSectionVWidget>
    {
        /// <summary>
        /// Each keystroke reschedules the search, so filtering runs only after typing pauses this
        /// long.
        /// </summary>
        private const int SEARCH_FILTER_DELAY_MS = 500;
        /// <summary>
        /// Placeholder in the acregex pattern that ApplySearch replaces with the escaped search
        /// text.
        /// </summary>
        private const string REGEXSEARCHTERMPARAMETER = "{{this}}";

        private const int DEFAULT_PAGE_SIZE = 10;
        private const float MAX_COLUMN_WIDTH = 400.0f;
        /// <summary>
        /// Column cap used by RefreshHeaders, UpdateTableUI, GetRowsForTable and the searched
        /// column range.
        /// </summary>
        private const int MAX_COLUMNS = 50;

        /// <summary>
        /// Descriptor handed to Parent.JumpToTable; rebuilt after every render so its row counts
        /// match the current search and page.
        /// </summary>
        private TableInfo _info;
		private BackgroundScheduler _searchFilterScheduler;

        /// <summary>
        /// Set only when acthreshold is given; otherwise search is skipped, every row shows on one
        /// page and the search box and paging bar stay hidden.
        /// </summary>
        private bool PagingAndSearchEnabled { get; set; }
        public int PageSize { get; private set; } = DEFAULT_PAGE_SIZE;

        private bool EnableInlineEdit => Model?.FormElement?.GetAttributeValueBool("enableInlineEdit") ?? false;

        private List<TableRow> SourceRows { get; set; } = new List<TableRow>(); //Unfiltered rows
        /// <summary>
        /// When search is disabled this is the SourceRows list itself, not a copy.
        /// </summary>
        private List<TableRow> SearchedRows { get; set; } = new List<TableRow>(); //Search result rows
        private List<TableRow> PagedRows { get; set; } = new List<TableRow>(); //Search Result + Pagination rows
        private List<int> SearchColumns { get; set; } = new List<int>();
        private string SearchRegexPattern { get; set; } = null;

        /// <summary>
        /// The setter lowercases and maps null to empty, so it compares directly with the
        /// lowercased Search getter.
        /// </summary>
        private string _lastSearch = string.Empty;
        private string LastSearch 
        { 
            get => _lastSearch;
            set => _lastSearch = value?.ToLower() ?? string.Empty;
        }

        /// <summary>
        /// Read from the "Search" attribute in Initialise, restored once by ApplySearch and then
        /// set to null.
        /// </summary>
        private string _rememberedSearch = string.Empty;
        private string _search = string.Empty;
        /// <summary>
        /// The setter also writes the text into the search box, so assigning Search from code
        /// changes what the user sees.
        /// </summary>
        private string Search
        {
			get => _search?.ToLowerSafe();

            set
            {
				VView.SearchBox.Text = _search = (value ?? string.Empty);
            }
        }

        /// <summary>
        /// Page read from the "CurrentPage" attribute; the next reset in ApplyPaging uses it once
        /// and clears it. Null when the attribute does not parse, which makes the reset use
        /// FirstPage.
        /// </summary>
        private int? _rememberedPage = 0;

        private int _currentPage = 0;
        private int CurrentPage 
        {
            get => _currentPage;
            // Clamping keeps any assignment in range: with 25 rows and PageSize 10, setting 7 or
            // int.MaxValue yields 2.
            set => _currentPage = Math.Clamp(value, FirstPage, LastPage);
        }

        /// <summary>
        /// Counts search results, not source rows, so page limits follow the filtered list.
        /// </summary>
        private int TotalRows => SearchedRows?.Count ?? 0;
        /// <summary>
        /// Page 2 with PageSize 10 skips the first 20 rows.
        /// </summary>
        private int PagingRowOffset => PageSize * CurrentPage;

        private int FirstPage => 0;
        private int LastPage 
        {
            get
            {
                if (PageSize == 0 || TotalRows < PageSize)
                    return FirstPage;

                var remainder = TotalRows % PageSize;
                // Rounds TotalRows up to a whole number of pages, then subtracts one to get a
                // zero-based index. With PageSize 10: 25 rows gives (25 + 10 - 5) / 10 - 1 = 2, 30
                // rows gives 30 / 10 - 1 = 2, and 10 rows gives 0. With PageSize 0 the modulo
                // would throw, so the check above returns FirstPage for it.
                return ((remainder == 0 ? TotalRows : TotalRows + PageSize - remainder) / PageSize) - (TotalRows == 0 ? 0 : 1);
            }
        }

        public TableSectionWidgetPR(FormEntryPrompt model, FormPR parent) : base(model, parent) { }

        /// <summary>
        /// Visibility and enabled states are lambdas, re-evaluated on each UpdateUI call rather
        /// than fixed here.
        /// </summary>
        protected override void InitialiseView()
        {
            base.InitialiseView();

			//Search Box
			VView.SearchBox.Set(
				SearchBoxVisible ? _rememberedSearch ?? Search    : string.Empty,
				Model.PlaceholderText.HasValue() ? Model.PlaceholderText : VirtualUI.T.Search,
				textChanged: text =>
				{
					Search = text;
					_searchFilterScheduler.Schedule(SEARCH_FILTER_DELAY_MS);
				},
				visibleFn: o => SearchBoxVisible);

            // Captured by the button lambdas; it stays false from the tap until the background
            // jump finishes, so repeated taps cannot queue several jumps.
            var addRowEnabled = true;

			//Add Row Button
			VView.RowAddBtn.Set(
				visibleFn: o => AddRowButtonVisible,
				enabledFn: o => AddRowButtonVisible && addRowEnabled,
				tapped: () =>
				{
					addRowEnabled = false;
					VView.RowAddBtn.UpdateUI();
					Parent.BgWorker.Schedule(() =>
					{
						try
						{
							// Storing int.MaxValue as the page makes the next Initialise restore
							// it, and the CurrentPage clamp turns it into the last page.
							_info.RowIdx = -1;
							Model.mTreeElement.SetAttribute(null, "CurrentPage", int.MaxValue.ToString());
							Parent.JumpToTable(_info, TransitionAnimation.Right);
						}			
						finally
						{
							// Runs even if JumpToTable throws, so the button cannot stay disabled.
							addRowEnabled = true;
						}
					});
				},
				icon:Model.Question.FromJsonAttribute<ScreenDesignButton>("btn0")?.Icon);


			//Paging Controls
			VView.PagingControls.Set(visibleFn: o => PagingAndSearchEnabled && LastPage > 0);

			VView.PagingControls.PageFirst.Set(
				visibleFn: o => CurrentPage > FirstPage,
				tapped: () =>
				{
					if (CurrentPage == FirstPage)
						return;
					CurrentPage = FirstPage;
					VView.PagingControls.UpdateUI();
					// Without reset, ApplyPaging keeps the page just set and only re-slices
					// SearchedRows.
					ApplyPaging();
				});

			VView.PagingControls.PagePrevious.Set(
				visibleFn: o => CurrentPage > FirstPage,
				tapped: () =>
				{
					if (CurrentPage == FirstPage)
						return;
					CurrentPage--;
					VView.PagingControls.UpdateUI();
					ApplyPaging();
				});

			// One-based for display: index 0 of last index 2 shows "1 of 3".
			VView.PagingControls.PageLabel.Set(textFn: o => string.Format("{0} of {1}", CurrentPage + 1, LastPage + 1));

			VView.PagingControls.PageNext.Set(
				visibleFn: o => CurrentPage < LastPage,
				tapped: () =>
				{
					if (CurrentPage == LastPage)
						return;
					CurrentPage++;
					VView.PagingControls.UpdateUI();
					ApplyPaging();
				});

			VView.PagingControls.PageLast.Set(
				visibleFn: o => CurrentPage < LastPage,
				tapped: () =>
				{
					if (CurrentPage == LastPage)
						return;
					CurrentPage = LastPage;
					VView.PagingControls.UpdateUI();
					ApplyPaging();
				});
        }

        /// <summary>
        /// RefreshHeaders must run before FetchInternalRows, because rendering copies each header's
        /// padding and sizes cells by header index.
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();

            // Threshold of -1 = no paging
            var threshold = Model.FormElement.GetAttributeValueInt("acthreshold", -1);
            if (threshold != -1)
            {
                PageSize = threshold;
                PagingAndSearchEnabled = true;

                // A missing or non-numeric attribute gives null, so the first page is used.
                _rememberedPage = int.TryParse(Model.mTreeElement.GetAttributeValue(null, "CurrentPage"), out var page) ? page : null;
                _rememberedSearch = Model.mTreeElement.GetAttributeValue(null, "Search") ?? string.Empty;
            }

            SearchRegexPattern = Model.FormElement.GetAttributeValue("acregex");
            SearchColumns = Enumerable.Range(0, MAX_COLUMNS).ToList();

            var addRowbutCfg = Model.Question.FromJsonAttribute<ScreenDesignButton>("btn0");
            if (addRowbutCfg != null)
                ScreenDesignUtils.ApplyDesign(VView.RowAddBtn, addRowbutCfg, Size.Small);

            // ApplySearch runs on the parent's background worker; the search box callback triggers
            // it and Dispose releases it.
            _searchFilterScheduler = Parent.BgWorker.GetScheduler(() => ApplySearch());

            RefreshHeaders();
            FetchInternalRows();

			// UpdateTableUI already built this during FetchInternalRows; this rebuild holds the
			// same counts.
			_info = new TableInfo
			{
				Widget = Model.FormIndex,
				TableStart = Model.TableIndex,
				TableTitle = Model.QuestionText,
				RowCount = VView.Rows.Count,
				TotalRowCount = TotalRows,
				PageSize = PagingAndSearchEnabled ? PageSize : -1,
			};
        }

		/// <summary>
		/// Values live in the repeat rows, so the table itself has no answer to return or clear.
		/// </summary>
		public override IAnswerData GetAnswer() => null;
        public override void ClearAnswer() { }

        public override void RefreshWidget(FormElementStateChange changeFlag)
        {
            base.RefreshWidget(changeFlag);
            // A Filter change refetches rows and resets search, dropping the typed and remembered
            // text.
            if (changeFlag == FormElementStateChange.Filter)
                FetchInternalRows(true);
        }

        /// <summary>
        /// A column needs an input, select-one or select-multi control, no noDisplay attribute, and
        /// no appearance containing action or datasource.
        /// </summary>
        public static bool IsDisplayColumn(QuestionDef q)
        {
            return q != null
                   && !q.Attributes.ContainsKey("noDisplay")
                   && (q.ControlType == Constants.CONTROL_INPUT || q.ControlType == Constants.CONTROL_SELECT_ONE
                       || q.ControlType == Constants.CONTROL_SELECT_MULTI)
                   //Hide action buttons e.g datasource, actions
                   && (q.AppearanceAttr == null || (!q.AppearanceAttr.Contains("action") && !q.AppearanceAttr.Contains("datasource")));
        }

        protected override bool DisplayHorizontal => false;
        protected override bool DisplaySmall => !VirtualUI.D.IsTablet;


        private void RefreshHeaders()
        {
            VView.Headers.Clear();

            // Column questions are the children of the first child of the table's group.
            var qChildren = (Parent.FormController.FormDef.GetChild(Model.TableIndex) as GroupDef).Children[0].Children;

            int dispColIdx = 0;
            var headerPadding = 5;

            foreach (var question in qChildren)
            {
                if (!(question is QuestionDef qdef) || !IsDisplayColumn(question as QuestionDef))
                    continue;

                // Counts only display columns; the 51st and any after it are dropped.
                if (++dispColIdx > MAX_COLUMNS)
                    break;

                // Max width is the scroller width capped at 400, but never below an even share:
                // scroller 1000 with 4 headers gives 400, scroller 300 with 2 headers gives 300.
                // Data holds the bound name's last segment, which ShowEditRowDialog matches
                // against tree child names.
                var headerLabel = new VLabel
                {
                    Flex =
                    {
                        Grow = 1.0f,
                        Padding = headerPadding.All(),
                        MaxWidthFn = () => Math.Max(Math.Min(VView.TableScroller.Flex.Frame[2], MAX_COLUMN_WIDTH), VView.TableScroller.Flex.Frame[2] / VView.Headers.Count),
                    },
                    Text = GetHeaderText(qdef) ?? string.Empty,
                    Data = qdef.Bind.TreeRef.GetNameLast(),
                    BgColor = qdef.BgColor,
                    MaxLines = 1
                };
                ScreenDesignUtils.ApplyDesignStyle(headerLabel, qdef.LabelStyle, TextSize);

                VView.Headers.Add(headerLabel);
            }

            if (VView.Headers.Any())
            {
                // The outer columns get 10 on their leading or trailing edge; cells copy these
                // paddings so rows line up with headers.
                VView.Headers.First().Flex.Padding = new FlexSpacing(10, headerPadding, headerPadding, headerPadding);
                VView.Headers.Last().Flex.Padding = new FlexSpacing(headerPadding, headerPadding, 10, headerPadding);
            }

            CalculateColumnSizes();
        }

        /// <summary>
        /// Each column's width is the largest of the header's measured width, its already-set
        /// width, 6, and every row's cell width in that column. For example, a header of 80 with
        /// cells of 60 and 120 gives 120, which is applied to the header and all cells.
        /// </summary>
        private void CalculateColumnSizes()
        {
            //Calculate Headers
            var headerWidths = new List<float>();
            foreach (var header in VView.Headers)
            {
                float maxw = 0f;
                float maxh = 0f;
                header.SelfSize(ref maxw, ref maxh);
                // Because earlier calls set Flex.Width, a column does not shrink while these
                // header labels exist, such as after paging to shorter values.
                headerWidths.Add(Math.Max(Math.Max(maxw, header.Flex.Width.IsSet() ? header.Flex.Width : 0), 6));
            }

            //Calculate Content
            if (VView.Rows.Count > 0)
            {
                for (var colIdx = 0; colIdx < headerWidths.Count; colIdx++)
                {
                    //Row All (Span compliant)
                    foreach (var row in VView.Rows)
                    {
                        float maxw = 0f;
                        float maxh = 0f;
                        // Cells are indexed by header position, so each row must have at least as
                        // many cells as there are headers.
                        row.Children[colIdx].SelfSize(ref maxw, ref maxh);
                        if (maxw > headerWidths[colIdx])
                            headerWidths[colIdx] = maxw;
                    }
                }
            }
                      
            //Apply Final Size
            for (var colIdx = 0; colIdx < headerWidths.Count; colIdx++)
            {
                VView.Headers[colIdx].Flex.Width = headerWidths[colIdx];
                foreach (var row in VView.Rows)
                    row.Children[colIdx].Flex.Width = headerWidths[colIdx];
            }
        }

        /// <summary>
        /// Rows are rebuilt from the parent each time. RepeatIndex is the row's position in the
        /// fetched list, which ShowEditRowDialog compares with the tree Multiplicity.
        /// </summary>
        private void FetchInternalRows(bool resetSearch = false)
        {
            SourceRows = Parent.GetRowsForTable(Model.TableIndex, MAX_COLUMNS, false)
                                .Select((r, i) => new TableRow { RepeatIndex = i, DisplayRow = new RowData { Data = r } }).ToList();

            ApplySearch(resetSearch);
        } 

        private void ApplySearch(bool reset = false)
        {
            if (!PagingAndSearchEnabled)
            {
                SearchedRows = SourceRows;
                ApplyPaging(true);
                return;
            }

            // An unchanged, non-empty search skips refiltering; an empty search always continues.
            if (!reset && Search.FastEqualsIgnoreCase(LastSearch, false) && LastSearch.HasValue())
                return;

            // Clearing _rememberedSearch here stops the block below from restoring it.
            if (reset)
            {
                LastSearch = Search = string.Empty;
                _rememberedSearch = null;
            }

            // An empty search restores the remembered text once, then forgets it, so later empty
            // searches stay empty.
            if (!Search.HasValue())
            {
                Search = LastSearch = _rememberedSearch ?? string.Empty;
                SearchedRows = SourceRows;
                _rememberedSearch = null;
            }
            LastSearch = Search;

            if (SearchRegexPattern.HasValue())
            {
                // Each occurrence of {{this}} in the configured pattern is replaced with the
                // search text, escaped so it matches literally. For example, a pattern of
                // "^{{this}}" with the search "ab" becomes "^ab". Regex metacharacters in the
                // typed text therefore match as plain characters.
                var regex = new Regex(SearchRegexPattern.Replace(REGEXSEARCHTERMPARAMETER, Regex.Escape(Search ?? string.Empty)),
                                      RegexOptions.Compiled | RegexOptions.IgnoreCase);
				SearchedRows = SourceRows.Where(r => r.DisplayRow.MatchesRegex(regex, SearchColumns)).ToList();
            }
            else
            { 
				SearchedRows = SourceRows.Where(r => r.DisplayRow.MatchesText(Search, SearchColumns)).ToList();
			}

            // An empty search stores null rather than an empty string.
            Model.mTreeElement.SetAttribute(null, "Search", Search.HasValue() ? Search : null);

            ApplyPaging(true);
        }

        private void ApplyPaging(bool reset = false)
        {
            // The setter clamps the remembered page against SearchedRows, which is already updated
            // at this point.
            if(reset)
                CurrentPage = _rememberedPage ?? FirstPage;

            // Page 2 of 25 rows with PageSize 10 takes rows 20 to 24.
            PagedRows = PagingAndSearchEnabled ? SearchedRows.Skip(PagingRowOffset).Take(PageSize).ToList() : SearchedRows;
            // The remembered page applies to one reset only.
            _rememberedPage = null;

            Model.mTreeElement.SetAttribute(null, "CurrentPage", CurrentPage.ToString());

            UpdateTableUI();
        }

        //  Create UI from internal rows, this converts string based data to View based data (Slow for large sets)
        private void UpdateTableUI()
        {
            // Labels are rebuilt from scratch for the current page; each cell's tap carries its
            // display column and repeat row.
            VView.Rows.Clear();
            VView.Rows.AddRange(PagedRows.Select((vRow, rowIdx) =>
            {
                var uiRow = new VLayout<VLabel>();

                uiRow.AddRange(vRow.DisplayRow.Data.Take(MAX_COLUMNS).Select((columnData, colIdx) =>
                {
                    var label = new VLabel
                    {
                        Flex =
                        {
                            Grow = 1.0f,
                            Padding = VView.Headers[colIdx].Flex.Padding,
                            MaxWidthFn = () => Math.Max(Math.Min(VView.TableScroller.Flex.Frame[2], MAX_COLUMN_WIDTH), VView.TableScroller.Flex.Frame[2] / VView.Headers.Count)
                        },
                        Text = columnData ?? string.Empty,
                        MaxLines = 3,
                        FontColor = VirtualUI.S.Color_TextDark,
                        FontSize = TextSize,
                    };

                    // colIdx is the display column, and RepeatIndex the row's position in the
                    // unfiltered source list.
                    label.Tapped = () => ShowEditRowDialog(label, vRow.RepeatIndex, colIdx, VView.Headers?[colIdx].Text);                                     
                    return label;
                }));

                return uiRow;
            }));

            // Apply Sizes
            CalculateColumnSizes();

			// Rebuilt here so JumpToTable sees the counts for the current search result.
			_info = new TableInfo
			{
				Widget = Model.FormIndex,
				TableStart = Model.TableIndex,
				TableTitle = Model.QuestionText,
				RowCount = VView.Rows.Count,
				TotalRowCount = TotalRows,
				PageSize = PagingAndSearchEnabled ? PageSize : -1,
			};

			// These calls re-run the visibility lambdas, so the paging buttons and label reflect
			// the new page.
			VView.SearchBox.UpdateUI();
			VView.PagingControls.UpdateUI();
			VView.Headers.UpdateUI();
			VView.Rows.UpdateUI();
        }


        /// <summary>
        /// The scheduler is released before base disposal, and nulling it makes a second Dispose
        /// skip it.
        /// </summary>
        public override void Dispose()
        {
            _searchFilterScheduler?.Dispose();
            _searchFilterScheduler = null;
            base.Dispose();
        }


        /// <summary>
        /// Does nothing while a dialog is showing. It opens the full row editor unless the table
        /// allows inline editing and the cell is an editable text, integer or decimal input.
        /// </summary>
        private void ShowEditRowDialog(VLabel label, int rowIdx, int dispColIdx, string name)
        { 
            if (Parent.Page.Dialog.IsShowing)
                return;

            if (Model.IsReadOnly || !EnableInlineEdit)
            {
                _info.RowIdx = rowIdx;
                Parent.JumpToTable(_info, TransitionAnimation.Right);
                return;
            }

            // Siblings sharing the repeat's data name, one per row, told apart by Multiplicity.
            var repeatRoot = Model.mTreeElement.Parent.GetChildrenWithName(
                FormulaUtils.RemoveInternal(Model.DataName));


            //Find Visible
            var _displayColumns = new Dictionary<string, int>();
            var rowRoot = repeatRoot.FirstOrDefault(t => t.Multiplicity == rowIdx);
            var childCount = rowRoot?.GetNumChildren() ?? 0;

            if (childCount == 0)
                return;

            // Maps each non-repeatable child's name to its position, so a header's Data can find
            // the tree cell.
            for (int i = 0; i < childCount; i++)
            {
                var rChild = rowRoot.GetChildAt(i);
                if(!rChild.Repeatable)
                    _displayColumns.Add(rChild.Name, i);
            }

			var colIdx = _displayColumns.FirstOrDefault(t => t.Key == VView.Headers[dispColIdx].Data).Value;
			var cellElement = rowRoot.GetChildAt(colIdx);
			var cellPromp = Parent.FormController.GetQuestionPrompts(Model.TableIndex).FirstOrDefault(p => p.DataName == cellElement.Name);

            var format = cellPromp.AppearanceHint ?? string.Empty;
            // Integers edit inline only with no appearance hint or the hint "numbers".
            var isInt = cellPromp.ControlType == Constants.CONTROL_INPUT &&
					 (cellPromp.DataType == Constants.DATATYPE_INT || cellPromp.DataType == Constants.DATATYPE_LONG) &&
					 (format.Equals("numbers", StringComparison.CurrentCultureIgnoreCase) || format.Equals(string.Empty));

            var isDecimal = cellPromp.ControlType == Constants.CONTROL_INPUT &&
                             cellPromp.DataType == Constants.DATATYPE_DECIMAL &&
                             format.Equals(string.Empty);

            // Text edits inline when there is no hint or GetInputFormat recognises the hint.
            var format2 = StringWidgetPR.GetInputFormat(format);
			var isString = cellPromp.ControlType == Constants.CONTROL_INPUT &&
					cellPromp.DataType == Constants.DATATYPE_TEXT && (format.Equals(string.Empty) || format2 != InputFormat.None);
			
			if ((!isString && !isInt && !isDecimal) || cellPromp.IsReadOnly)
            {
                _info.RowIdx = rowIdx;
                Parent.JumpToTable(_info, TransitionAnimation.Right);
                return;
            }

            if (isString)
            {
                Parent.Page.InputDialog.fieldType = VInputDialogBox.FieldType.String;
            }
            if (isInt)
            {
                Parent.Page.InputDialog.fieldType = VInputDialogBox.FieldType.Integer;
            }
            if (isDecimal)
            {
                Parent.Page.InputDialog.fieldType = VInputDialogBox.FieldType.Decimal;
                var precision = -1;
                var hasPrecision = false;
                // A precision of "Any" or a non-numeric value passes -1.
                if (cellPromp.FormElement.Attributes.ContainsKey("precision"))
                {
                    var precisionString = cellPromp.FormElement.Attributes["precision"];
                    hasPrecision = precisionString != "Any" && int.TryParse(precisionString, out precision);
                }

                Parent.Page.InputDialog.MaxDecimalFractions = hasPrecision ? precision : -1;
            }


			// The tapped cell turns grey while the dialog is open; OptionSelected restores its
			// colour for every option.
			var orginalBgColor = label.BgColor;
			label.BgColor = "#D3D3D3";

			Parent.Page.InputDialog.Title = VirtualUI.T.Edit + ": " + name;
			Parent.Page.InputDialog.Option1 = VirtualUI.T.Ok;
			Parent.Page.InputDialog.Option2 = VirtualUI.T.Cancel;
			Parent.Page.InputDialog.Option3 = VirtualUI.T.EditRow;
			// A display value of the literal "null" is shown as an empty field.
			Parent.Page.InputDialog.DefaultValue = cellElement.DisplayValue != "null" ? cellElement.DisplayValue : string.Empty;
			Parent.Page.InputDialog.MaxInputLength = cellPromp.FormElement.GetAttributeValueInt("maxlength", -1);
			Parent.Page.InputDialog.OptionSelected = option =>
			{
				label.BgColor = orginalBgColor;
                switch (option.Option)
				{
					case DialogOption.Option1:
                        if (cellElement == null)
							return;

                        //sanitize input before assignment
                        try
                        {
                            if (isInt)
                                option.Input = int.Parse(option.Input).ToString();
                            if (isDecimal)
                                option.Input = double.Parse(option.Input).ToString();
                        }
                        catch
                        {                        
							return;
                        }
                         
                        // On the background worker, the value is stored, dependent calculations
                        // are triggered and rows are refetched.
                        Parent.BgWorker.Schedule(() =>
						{
							cellElement.SetValue(new StringData(option.Input.ToString() ?? string.Empty));	
							Parent.FormController.FormDef.TriggerTriggerables(cellElement.GetRef());
							FetchInternalRows();
						});
                        break;
					// Opens the full row editor; Cancel only restores the cell colour.
					case DialogOption.Option3:                                
						_info.RowIdx = rowIdx;
						Parent.JumpToTable(_info, TransitionAnimation.Right);
						break;
				}
			};
			Parent.Page.InputDialog.Show();
        }

		/// <summary>
		/// Uses the label text when there is no TextID, otherwise the "long" itext form or the
		/// default form. The result is filled as a template at the current form index. An
		/// XPathException shows "*Unknown*"; any other error is rethrown as an XPathException
		/// naming the data field.
		/// </summary>
		private string GetHeaderText(QuestionDef qdef)
		{
			var fd = Parent.FormController.FormDef;
			string text;
			if (string.IsNullOrEmpty(qdef.TextID))
				text = qdef.LabelInnerText;
			else
			{
				text = fd.GetIText(qdef.TextID, "long");
				if (text == null)
					text = fd.GetIText(qdef.TextID, null);
			}
			if (string.IsNullOrEmpty(text))
			  return string.Empty;

			try
			{
				return fd.FillTemplateString(text, Parent.FormController.FormIndex.GetReference()); 
			}
			catch (XPathException) //Internal XPath exception, display '*Unknown*'
			{
				return "*" + AppStrings.Current.Unknown + "*";
			}	
			catch (Exception ex)
			{
				throw new XPathException("Text failed for '" + Model.DataName + "'.\n" + ex.Message);
			}
		}				

		/// <summary>
		/// Visible only when editable and the button design gave it text or an icon.
		/// </summary>
		private bool AddRowButtonVisible => !Model.IsReadOnly
											&& (VView.RowAddBtn.Text.HasValue() || VView.RowAddBtn.Icon.HasValue());

        /// <summary>
        /// With 10-row pages and exactly 10 source rows, the box stays hidden.
        /// </summary>
        private bool SearchBoxVisible => PagingAndSearchEnabled && SourceRows?.Count > PageSize;

        private int TextSize => VirtualUI.D.IsTablet ? VirtualUI.S.FontSize_M : VirtualUI.S.FontSize_S;

        /// <summary>
        /// Pairs a row's cell text with its source index, which survives filtering and paging.
        /// </summary>
        private class TableRow
        {
            public RowData DisplayRow { get; set; }
            public int RepeatIndex { get; set; } = -1;
        }
    }
}

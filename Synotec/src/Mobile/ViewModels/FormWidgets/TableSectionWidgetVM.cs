/*
 * Shows a repeat group of the form as a table inside a form page, with paging and search, and lets
 * the user add rows, open a row or edit a single cell in a dialog. Rows come from the parent view
 * model as lists of strings and pass through three lists: SourceRows holds every row, ApplySearch
 * filters them into SearchedRows, and ApplyPaging cuts one page into PagedRows and the displayed
 * Rows. The current page and the search text are written as attributes on the widget's tree
 * element, and the constructor reads them back. Typed search text waits on a timer before it is
 * applied, and column widths are recomputed as fractions of the table width after every paging
 * pass.
 */
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Instance;
using NRosa.Form.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;

using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.UI;
using Synotec.Mobile.ViewModels.Dialogs;

using LinqExtensions = Synotec.Common.LinqExtensions;
using Synotec.Mobile.ViewModels.Results;
using System.Threading;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
  public class TableSectionWidgetVM : QuestionWidgetVM
  {
    /// <summary>
    /// Placeholder in the "acregex" pattern that is replaced by the escaped search text. For
    /// example, the pattern "^{{this}}" with the search "a.b" becomes "^a\.b".
    /// </summary>
    const string REGEXSEARCHTERMPARAMETER = "{{this}}";
    const int DEFAULT_PAGE_SIZE = 10;
    const int COLUMNS_PHONE = 3;
    const int COLUMNS_TABLET = 6;

    #region Private Properties and Methods

    /// <summary>
    /// Every row of the table, in the order the parent view model returned them.
    /// </summary>
    List<TableRow> SourceRows { get; set; } = new List<TableRow>();
    /// <summary>
    /// The subset of SourceRows that matches the current search. It is the same list as SourceRows
    /// when search is off or empty.
    /// </summary>
    List<TableRow> SearchedRows { get; set; } = new List<TableRow>();
    /// <summary>
    /// The rows of the current page. Click handlers index into this list with a page-relative row
    /// number.
    /// </summary>
    List<TableRow> PagedRows { get; set; } = new List<TableRow>();
    /// <summary>
    /// Column positions 0 to 5 that search matches against, filled once in the constructor.
    /// </summary>
    List<int> SearchColumns { get; set; } = new List<int>();
    List<UIElementConfig> SearchHeaders { get; set; } = new List<UIElementConfig>();

    /// <summary>
    /// The search text of the last pass of ApplySearch. It lets an unchanged search skip filtering.
    /// </summary>
    string _lastSearch = string.Empty;
    /// <summary>
    /// Search and page read back from the tree element attributes. Each is used once, by the first
    /// ApplySearch or ApplyPaging pass, and then cleared.
    /// </summary>
    string _rememberedSearch = string.Empty;
    string _search = string.Empty;
    int? _rememberedPage = 0;

    /// <summary>
    /// Pairs a row's display strings with its position among the table's rows. That position is
    /// used as the repeat index when a row is opened or edited.
    /// </summary>
    private class TableRow
    {
      public RowData DisplayRow { get; set; }
      public int RepeatIndex { get; set; } = -1;
    }

    #endregion

    /// <summary>
    /// The order of steps matters here. RefreshHeaders must run before FetchInternalRows, because
    /// the paging pass sizes columns from DisplayHeaders. The timer and UI context must exist
    /// before any search text can arrive. _info is built last so that RowCount reflects the rows
    /// after filtering.
    /// </summary>
    public TableSectionWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent)
    {
      RowEdit_Command = new DelegateCommand(RowEdit_Execute);

      // Setup paging and search
      int acthreshold = Model.FormElement.GetAttributeValueInt("acthreshold", -1);
      // An "acthreshold" of -1, or no "acthreshold" attribute, leaves paging and search off, with
      // the default page size of 10.
      if (acthreshold != -1)
      {
        PageSize = acthreshold;
        PagingAndSearchEnabled = true;
        // A missing or unparsable "CurrentPage" attribute gives null, and the first paging pass
        // then falls back to the first page.
        this._rememberedPage = (int.TryParse(Model.mTreeElement.GetAttributeValue(null, "CurrentPage"), out int _r)) ? _r : null;
        this._rememberedSearch = Model.mTreeElement.GetAttributeValue(null, "Search") ?? string.Empty;
      }
      SearchRegexPattern = Model.FormElement.GetAttributeValue("acregex");
      Search_Hint = SharedUtils.HasValue(Model.PlaceholderText) ? Model.PlaceholderText : AppStrings.Current.Search;

      // Calculate columns to search over
      for (int i = 0; i < COLUMNS_TABLET; i++)
        SearchColumns.Add(i);

      // Builds SearchHeaders and DisplayHeaders, which the first paging pass below needs.
      RefreshHeaders();

      // Setup buttons      
      ScreenDesignButton addRowButton = Model.Question.FromJsonAttribute<ScreenDesignButton>("btn0");
      // "btn0" holds a JSON button design. Without it, a small default button labelled with the
      // localized add-row text is used.
      this.RowAddBtn = (addRowButton == null)
        ? new UIElementConfig()
        {
          Size = ScreenDesignFieldSize.Small,
          BgColor = AppConfig.Styles.Color_DefaultBtnBg,
          Label_Text = AppStrings.Current.AddNewRow,
        }
        : addRowButton.ToUIElement(ScreenDesignFieldSize.Small, 0);
      // The button is hidden when the widget is read-only or when the button has neither a label
      // nor an icon.
      this.RowAddBtn.IsHidden = IsAddRowButtonHidden();

      // Setup paging commands
      PagingFirst = new UIElementConfig() { Size = ScreenDesignFieldSize.Small, BgColor = null, Thumb_Icon = $"{SystemIcon.PageFirst}" };
      PagingPrevious = new UIElementConfig() { Size = ScreenDesignFieldSize.Small, BgColor = null, Thumb_Icon = $"{SystemIcon.PagePrevious}" };
      PagingNext = new UIElementConfig() { Size = ScreenDesignFieldSize.Small, BgColor = null, Thumb_Icon = $"{SystemIcon.PageNext}" };
      PagingLast = new UIElementConfig() { Size = ScreenDesignFieldSize.Small, BgColor = null, Thumb_Icon = $"{SystemIcon.PageLast}" };

      // Captured on the thread that builds the widget, so that timer callbacks can post search
      // work back to it.
      _uiContext = SynchronizationContext.Current;
      // One-shot 500 ms timer that ResetFilterTimer restarts on every text change. The search runs
      // only after typing has paused for that long.
      _filterTimer = new System.Timers.Timer(500) { AutoReset = false, };
      _filterTimer.Elapsed += HandleFilterTimerElapsed;

      FetchInternalRows();

      _info = new TableInfo()
      {
        Widget = this.Model.FormIndex,
        WidgetPageName = this.ParentVM.FormController.CurrentPage.DataName,
        TableStart = this.Model.TableIndex,
        TableTitle = this.Model.QuestionText,
        RowCount = TotalRows,
      };
    }

    #region Base Members

    /// <summary>
    /// The table keeps no answer of its own: its data lives in the repeat rows, so there is nothing
    /// to return or clear.
    /// </summary>
    public override IAnswerData GetAnswer()
    {
      return null;
    }

    public override void ClearAnswer() { }

    public override void RefreshWidget(FormElementStateChange changeFlag)
    {
      base.RefreshWidget(changeFlag);
      // A filter change refetches every row and clears the search text, including a remembered
      // search that was not yet applied.
      if (changeFlag == FormElementStateChange.Filter)
      {
        this.PageDirection = FormWidgets.PageDirection.None;
        FetchInternalRows(resetSearch: true);
      }
    }

    #endregion

    #region Table Cell Display Management

    /// <summary>
    /// Columns come from the children of the first child of the table's group definition. Only
    /// columns that pass IsDisplayColumn count, and at most six are kept. Each header's Data is the
    /// last name of the column's bind reference, and CellClicked matches this name against cell
    /// names.
    /// </summary>
    private void RefreshHeaders()
    {
      this.SearchHeaders.Clear();

      var tableChildren = ParentVM.FormController.FormDef.GetChild(Model.TableIndex) as GroupDef;

      var tableRows = tableChildren.Children[0].Children;
      int displayColIdx = 0;
      foreach (var row in tableRows)
      {
        if ((row as QuestionDef) is QuestionDef colDef)
        {
          if (IsDisplayColumn(colDef))
          {
            
            var colVar = colDef.Bind.TreeRef.GetNameLast();

            // The check comes before the header is added, so a seventh display column stops the
            // loop.
            if (displayColIdx++ >= COLUMNS_TABLET)
              break;
            UIElementConfig uiconfig = new UIElementConfig()
            {
              Label_Text = GetHeaderText(colDef) ?? String.Empty,
              Label_Style = colDef.LabelStyle,
              Data = colVar,
              BgColor = colDef.BgColor,
            };
            this.SearchHeaders.Add(uiconfig);
          }          
        }

        
      }
      // On a phone only the first three headers are shown. SearchHeaders keeps up to six.
      this.DisplayHeaders = SearchHeaders.Take(MaxDisplayColumns).ToList();
      CalculateColumnSizes();
    }

    /// <summary>
    /// rowIdx is an index into the current page. It is looked up in PagedRows for both inline
    /// edits and row edits.
    /// </summary>
    public void CellClicked(int rowIdx, int dispColIdx)
    {

      //search formcontroller for prompts for the clicked cell
      if (IsReadOnly || !EnableInlineEdit)
      {
        // A read-only table, or one without "enableInlineEdit", opens the whole row instead of one
        // cell.
        this.RowEdit_Execute(rowIdx);
        return;
      }

      // Collects the repeat instances under the parent tree element that share the widget's data
      // name.
      var conditionalFlowQuestions = this.Model.mTreeElement.Parent.GetChildrenWithName(FormulaUtils.RemoveInternal(this.Model.DataName));

      Dictionary<string, int> colNameMultiplicityMap = new Dictionary<string, int>();
      // The row is found by Multiplicity equal to the paged row's repeat index. A missing row or a row
      // with no children leaves the click unhandled.
      int repeatIdx = PagedRows[rowIdx].RepeatIndex;
      // The row is found by Multiplicity equal to the paged row's repeat index. This relies on
      // FetchInternalRows numbering rows in the same order as the repeat instances.
      TreeElement row = conditionalFlowQuestions.FirstOrDefault(t => t.Multiplicity == repeatIdx);
      int rowCount = (row != null) ? row.GetNumChildren() : 0;

      if (rowCount == 0)
        return;
       
      for (int i = 0; i < rowCount; i++)
      {
        var cell = row.GetChildAt(i);
        // Maps each cell name to its child position. Dictionary.Add throws if a row has two
        // children with the same name.
        colNameMultiplicityMap.Add(cell.Name, i);
    
      }

      int cellIdx = colNameMultiplicityMap.FirstOrDefault(t => t.Key == this.DisplayHeaders[dispColIdx].Data).Value;
      TreeElement cellElement = row.GetChildAt(cellIdx);
      //get attribute
      var prompts = this.ParentVM.FormController.GetQuestionPrompts(this.Model.TableIndex);
      FormEntryPrompt cellPrompt = prompts.FirstOrDefault(p => p.DataName == cellElement.Name);
      string appearance = cellPrompt.AppearanceHint ?? string.Empty;

      // The cell type decides the dialog. Int or long inputs with "numbers" or no appearance are
      // numeric strings. Decimal inputs with no appearance are numbers. Text inputs qualify with
      // no appearance or one that maps to a string format. Anything else opens the row.
      bool cellIsNumericString = cellPrompt.ControlType == Constants.CONTROL_INPUT
        && (cellPrompt.DataType == Constants.DATATYPE_INT || cellPrompt.DataType == Constants.DATATYPE_LONG)
        && (appearance.Equals("numbers", StringComparison.CurrentCultureIgnoreCase) || appearance.Equals(String.Empty));
      bool cellIsNumber = cellPrompt.ControlType == Constants.CONTROL_INPUT
      && (cellPrompt.DataType == Constants.DATATYPE_DECIMAL)
      && appearance.Equals(string.Empty);

      StringFormat formatType = StringWidgetVM.GetStringFormat(appearance);
      bool cellIsText = cellPrompt.ControlType == Constants.CONTROL_INPUT
              && (cellPrompt.DataType == Constants.DATATYPE_TEXT)
              && (appearance.Equals(string.Empty) || formatType != StringFormat.None);

      if ((!cellIsText && !cellIsNumericString && !cellIsNumber) || cellPrompt.IsReadOnly)
      {
        this.RowEdit_Execute(rowIdx);
        return;
      }
      // The dialog has three options, handled by index in Dialog_OnExecute below: 0 OK, 1 Cancel,
      // 2 Edit Row.
      ParentVM.Dialog_Title = AppStrings.Current.Edit + ": " + this.DisplayHeaders[dispColIdx].Label_Text;
      ParentVM.Dialog_Option1 = AppStrings.Current.Ok;
      ParentVM.Dialog_Option2 = AppStrings.Current.Cancel;
      ParentVM.Dialog_Option3 = AppStrings.Current.EditRow;
      ParentVM.Dialog_IsInput = true;
      ParentVM.Dialog_IsNumeric = cellIsNumericString || cellIsNumber;
      if (cellIsText)
      {
        // For text, "maxlength" sets the limit, with -1 when absent.
        ParentVM.Dialog_MaxInputLength = cellPrompt.FormElement.GetAttributeValueInt("maxlength", -1);
        ParentVM.Dialog_InputFormat = formatType;
        ParentVM.Dialog_DisablePredictiveSpelling = cellPrompt.FormElement.GetAttributeValueBool("disablePredictiveSpelling");
      }
      else
      {
        // Numeric strings get a limit of 0. Decimals get their "precision" attribute, or -1 when
        // it is absent.
        ParentVM.Dialog_MaxInputLength = cellIsNumericString ? 0 : cellPrompt.FormElement.GetAttributeValueInt("precision", -1);
      }
      // A display value of the literal text "null" starts the dialog empty.
      ParentVM.Dialog_TextInit = (cellElement.DisplayValue != "null") ? cellElement.DisplayValue : string.Empty;
      ParentVM.Dialog_OnExecute = (optionInner, txtInner) =>
      {
        switch (optionInner)
        {
          case 0: // Ok
            //find the call the question associated with the cell and calculate value
            if (cellElement == null)
              return;
            // The value is stored as string data whatever the cell type. Triggering the cell's
            // reference lets calculations and conditions that depend on it recompute before the
            // rows are refetched.
            cellElement.SetValue(new StringData(txtInner ?? string.Empty));
            ParentVM.FormController.FormDef.TriggerTriggerables(cellElement.GetRef());

            // resetSearch is false, so the active search and page are rebuilt rather than cleared.
            FetchInternalRows(resetSearch: false);
            break;
          case 1: // Cancel
            FetchInternalRows(resetSearch: false);
            break;
          case 2: // Edit Row
            this.RowEdit_Execute(rowIdx);
            break;
        }
      };
      ParentVM.ShowDialog();
    }

    /// <summary>
    /// Rows are cut to six columns. Each row's RepeatIndex is its position in the returned list.
    /// Search_Visible is raised because it depends on the number of source rows.
    /// </summary>
    private void FetchInternalRows(bool resetSearch = false)
    {
      this.SourceRows = this.ParentVM.GetRowsForTable(Model.TableIndex, maxCols: COLUMNS_TABLET)
              .Select((r, i) => new TableRow() { RepeatIndex = i, DisplayRow = new RowData() { Data = r } }).ToList();
      RaisePropertyChanged("Search_Visible");
      ApplySearch(reset: resetSearch);
    }

    private void ApplySearch(bool reset = false)
    {
      if (PagingAndSearchEnabled)
      {
        // An unchanged, non-empty search skips filtering. An empty search always runs, so the full
        // list is rebuilt.
        if (!reset && this.Search.FastEqualsIgnoreCase(this.LastSearch) && LastSearch.HasValue())
          return; // No change in search text
        if (reset)
        {
          // A reset clears the typed search, the last search and any remembered search, and tells
          // the view to clear its text.
          this.LastSearch = this.Search = string.Empty;
          this._rememberedSearch = null;
          RaisePropertyChanged("Search_Text");
        }

        // With no typed search, a remembered search from the constructor is adopted once and shown
        // in the view. Later empty searches stay empty.
        if (!SharedUtils.HasValue(Search))
        {
          var revertSearch = this._rememberedSearch ?? string.Empty;
          this.LastSearch = this.Search = revertSearch;
          SearchedRows = SourceRows;
          if (SharedUtils.HasValue(this._rememberedSearch))
            RaisePropertyChanged("Search_Text");
          this._rememberedSearch = null;
        }
        this.LastSearch = Search;
        if (SharedUtils.HasValue(SearchRegexPattern))
        {
          // The pattern is case-insensitive, and the search text is escaped, so characters such as
          // "." in the search match literally.
          Regex regex = new Regex(SearchRegexPattern.Replace(REGEXSEARCHTERMPARAMETER, Regex.Escape(Search ?? string.Empty)), RegexOptions.IgnoreCase | RegexOptions.Compiled);
          SearchedRows = SourceRows.Where(r => r.DisplayRow.MatchesRegex(regex, SearchColumns)).ToList();
        }
        else
        {
          SearchedRows = SourceRows.Where(r => r.DisplayRow.MatchesText(Search, SearchColumns)).ToList();
        }
        // Writes the search back to the tree element so it can be restored. An empty search
        // removes it as null.
        this.Model.mTreeElement.SetAttribute(null, "Search", SharedUtils.HasValue(Search) ? Search : null);
      }
      else
      {
        SearchedRows = SourceRows;
      }
      // Every search pass resets paging, so the result shows the remembered page or, when none is
      // left, the first page.
      ApplyPaging(reset: true);
    }

    private void ApplyPaging(bool reset = false)
    {
      // The remembered page is used only on the first reset. CurrentPage clamps it to the pages
      // that exist, so the value int.MaxValue written by RowAdd_Execute lands on the last page.
      if (reset)
        this.CurrentPage = this._rememberedPage ?? this.FirstPage;
      // With PageSize 10 and CurrentPage 2, rows 20 to 29 of SearchedRows are shown. With paging
      // off, every row is shown.
      PagedRows = PagingAndSearchEnabled ? SearchedRows.Skip(PagingRowOffset).Take(PageSize).ToList() : SearchedRows;
      // Each displayed row is cut to the device's column count, and null cells become empty
      // strings, so later length checks do not fail on null.
      Rows = PagedRows.Select(r => r.DisplayRow.Data.Take(MaxDisplayColumns).Select(c => c ?? string.Empty).ToList()).ToList();
      CalculateColumnSizes();
      this._rememberedPage = default(int?);
      this.Model.mTreeElement.SetAttribute(null, "CurrentPage", CurrentPage.ToString());
      RaisePropertyChanged("Rows");
    }

    /// <summary>
    /// Widths start as character counts: the longer of the header and the longest cell, at least 6.
    /// Columns wider than a share of the total are capped, and the excess is spread over the other
    /// columns, each also capped. The result is turned into fractions and every column is raised to
    /// at least 15 percent. Example on a tablet with four columns [6, 31, 7, 6]: the cap is 0.45 of
    /// 50, which is 22. The excess is 9/3 = 3, giving [9, 22, 10, 9]. As fractions this is [0.18,
    /// 0.44, 0.2, 0.18].
    /// </summary>
    private void CalculateColumnSizes()
    {
      ColumnSizes.Clear();
      foreach (var header in DisplayHeaders.Take(MaxDisplayColumns))
        ColumnSizes.Add(System.Math.Max(header.Label_Text.LengthSafe(), 6));
      if (Rows.Count > 0)
      {
        for (int iCol = 0; iCol < ColumnSizes.Count;)
        {
          int charCount = Rows.Max(r => r[iCol].Length);
          if (charCount > ColumnSizes[iCol])
            ColumnSizes[iCol] = charCount;
          iCol++;
        }
      }

      // Restrict the largest column
      double maxWidthPercent = this.DisplaySmall ? 0.4 : 0.5;
      if (DisplayHeaders.Count > 3)
        maxWidthPercent -= 0.050 * (DisplayHeaders.Count - 3);
      int totalWidth = (int)System.Math.Ceiling(this.ColumnSizes.Sum());
      int maxColWidth = (int)(totalWidth * maxWidthPercent);
      float redistribute = ColumnSizes.Sum(c => c > maxColWidth ? c - maxColWidth : 0) / (ColumnSizes.Count - 1);
      for (int i = 0; i < ColumnSizes.Count; i++)
        ColumnSizes[i] = ColumnSizes[i] > maxColWidth
          ? maxColWidth
          : System.Math.Min(maxColWidth, ColumnSizes[i] + redistribute);

      totalWidth = (int)System.Math.Ceiling(ColumnSizes.Sum());
      // Normalize the column widths as a float percent (0 > 1)
      for (int i = 0; i < ColumnSizes.Count; i++)
        ColumnSizes[i] = (float)System.Math.Round(ColumnSizes[i] / totalWidth, 2);

      // Restrict the smallest column
      float minWidthPercent = 0.15f;
      for (int i = 0; i < ColumnSizes.Count; i++)
      {
        if (ColumnSizes[i] < minWidthPercent)
        {
          float diff = minWidthPercent - ColumnSizes[i];
          // The width is taken from the first column within 0.1 of the current maximum. For [0.1,
          // 0.5, 0.4], column 1 gives 0.05, which leaves [0.15, 0.45, 0.4].
          int iLargest = ColumnSizes.FindIndex(f => System.Math.Abs(f - ColumnSizes.Max()) < 0.1);
          ColumnSizes[iLargest] -= diff;
          ColumnSizes[i] += diff;
        }
      }
    }

    /// <summary>
    /// Turns the width fractions into character limits and trims headers and cells with an
    /// ellipsis. At 600 px and 10 px per character, a column at 0.2 keeps 12 characters. The text
    /// is changed in place: headers stay trimmed until RefreshHeaders rebuilds them, and cells
    /// until the next paging pass. Integer division throws if pixelsPerChar is 0.
    /// </summary>
    public void AdjustTableToFit(int pixelsPerChar, int tablePixelWidth)
    {
      // Based on usable table width, determine the max number of chars per column
      // Both headers and cells could contain varying size characters
      int totalChars = tablePixelWidth / pixelsPerChar;
      for(int iHeader = 0; iHeader < System.Math.Min(MaxDisplayColumns, DisplayHeaders.Count); iHeader++)
      {
        int maxChars = (int)(totalChars * ColumnSizes[iHeader]);

        if (DisplayHeaders[iHeader].Label_Text.LengthSafe() > maxChars)
          DisplayHeaders[iHeader].Label_Text = SharedUtils.TrimWithEllipse(DisplayHeaders[iHeader].Label_Text, maxChars);
      }
      foreach(var row in Rows)
      {
        for(int iCell = 0; iCell < row.Count; iCell++)
        {
          int maxChars = (int)(totalChars * ColumnSizes[iCell]);
          if (row[iCell].Length > maxChars)
            row[iCell] = SharedUtils.TrimWithEllipse(row[iCell], maxChars);
        }
      }
    }

    /// <summary>
    /// Get the prompt text for a given question definition
    /// </summary>
    /// <param name="qdef">The question definition to get the prompt for</param>
    private string GetHeaderText(QuestionDef qdef)
    {
      FormDef form = this.ParentVM.FormController.FormDef;
      string text = string.Empty;
      // Without a text ID the label's inner text is used. Otherwise the "long" form of the
      // localized text is tried first, then the default form.
      if (string.IsNullOrEmpty(qdef.TextID))
        text = qdef.LabelInnerText;
      else
      {
        text = form.GetIText(qdef.TextID, "long");
        if (text == null)
          text = form.GetIText(qdef.TextID, null);
      }
      if (string.IsNullOrEmpty(text))
        return string.Empty;
      try
      {
        // Template references are filled against the form's current index. Any failure is rethrown
        // as an XPath exception that names this widget's data name.
        return form.FillTemplateString(text, ParentVM.FormController.FormIndex.GetReference());
      }
      catch (Exception e)
      {
        throw new NRosa.Xpath.XPathException("Text failed for '" + Model.DataName + "'.\n" + e.Message);
      }
    }
    #endregion

    #region Filtering and Paging

    private System.Timers.Timer _filterTimer;
    private readonly SynchronizationContext _uiContext;

    /// <summary>
    /// Restarts the one-shot timer, so each change to the search text pushes the search back by
    /// another 500 ms.
    /// </summary>
    private void ResetFilterTimer()
    {
      if (null == this._filterTimer)
        return;
      if (this._filterTimer.Enabled)
        this._filterTimer.Stop();
      this._filterTimer.Start();
    }

    /// <summary>
    /// Elapsed fires on a timer thread. ApplySearch changes lists the view is bound to, so it is
    /// posted to the captured context when there is one, and run on the timer thread otherwise.
    /// </summary>
    private void HandleFilterTimerElapsed(object sender, EventArgs e)
    {
      var context = _uiContext;
      if (context != null)
        context.Post(_ => this.ApplySearch(), null);
      else
        this.ApplySearch();
    }

    public Synotec.Mobile.ViewModels.FormWidgets.PageDirection PageDirection { get; set; }

    public int CurrentPage
    {
      get { return this._currentPage; }
      // Clamped to 0 through LastPage. LastPage depends on SearchedRows, so SearchedRows must be
      // set before a page is assigned.
      private set { _currentPage = Math.Clamp(value, FirstPage, LastPage); }
    }
    private int _currentPage = 0;

    /// <summary>
    /// Zero-based index of the last page. With 25 rows and a page size of 10, the remainder is 5:
    /// (25 + 10 - 5) / 10 - 1 = 2, so pages 0 to 2. With 20 rows it gives 1. With fewer rows than a
    /// page, or a page size of 0, it gives 0.
    /// </summary>
    public int LastPage
    {
      get
      {
        if (this.PageSize == 0 || this.TotalRows < this.PageSize)
          return this.FirstPage;
        var div = this.TotalRows % this.PageSize;
        return (div == 0
          ? this.TotalRows / this.PageSize
          : (this.TotalRows + this.PageSize - div) / this.PageSize) - (this.TotalRows == 0 ? 0 : 1);
      }
    }

    public int PageSize { get; private set; } = DEFAULT_PAGE_SIZE;

    public List<UIElementConfig> DisplayHeaders { get; private set; }
    public List<List<string>> Rows { get; private set; } = new List<List<string>>();
    public List<float> ColumnSizes { get; set; } = new List<float>();

    public bool EnableInlineEdit
    {
      get { return Model?.FormElement.GetAttributeValueBool("enableInlineEdit") ?? false; }
    }



    #region Row Add & Edit Commands


    /// <summary>
    /// Shared description of the table that is passed to JumpToTable. RowIdx is set before each
    /// jump: -1 to add, or the row's repeat index to edit.
    /// </summary>
    private TableInfo _info;


    private bool IsAddRowButtonHidden()
    {
      return IsReadOnly || (RowAddBtn.Label_Text.IsNullOrEmpty() && RowAddBtn.Thumb_Icon.IsNullOrEmpty());
    }

    public override bool IsReadOnly
    {
      get { return base.IsReadOnly; }
      set
      {
        base.IsReadOnly = value;
        // RowAddBtn is null until the constructor assigns it.
        if (RowAddBtn != null)
          RowAddBtn.IsHidden = IsAddRowButtonHidden();
      }
    }
    public UIElementConfig RowAddBtn { get; set; }
    public void RowAdd_Execute(object parameter)
    {
      this._info.RowIdx = -1;
      // Sets the page to int.MaxValue so that, when it is next read back, the clamp selects the
      // last page, where a new row appears.
      Model.mTreeElement.SetAttribute(null, "CurrentPage", int.MaxValue.ToString());
      ParentVM.JumpToTable(_info, animation: FormAnimation.Right);
    }

    /// <summary>
    /// Navigate to the page associated with the specified row
    /// </summary>
    public DelegateCommand RowEdit_Command { get; private set; }

    public void RowEdit_Execute(object parameter)
    {
      // The parameter is a page-relative row index boxed as an int, and it is converted to the
      // row's repeat index.
      TableRow row = PagedRows[(int)parameter];
      _info.RowIdx = row.RepeatIndex;
      ParentVM.JumpToTable(_info, animation: FormAnimation.Right);
    }
    #endregion

    public bool Search_Visible
    {
      get
      {
        // Search is offered only when paging is on and there are more rows than fit on one page.
        return this.PagingAndSearchEnabled && ((SourceRows?.Count ?? 0) > this.PageSize);
      }
    }
    public string Search_Hint { get; set; }
    public string Search_Text
    {
      get
      {
        if (!Search_Visible) return string.Empty;
        return _search;
      }
      set
      {
        // Only a case-insensitive change is stored, lowercased, and it restarts the timer. Changes
        // in case alone are ignored.
        if (!_search.FastEqualsIgnoreCase(value))
        {
          _search = value.ToLowerSafe();
          ResetFilterTimer();
        }
      }
    }

    public bool PagingAndSearchEnabled { get; set; }
    private string SearchRegexPattern { get; set; }

    /// <summary>
    /// Both values are stored lowercased, and null becomes empty, so the comparison in ApplySearch
    /// is case-insensitive.
    /// </summary>
    private string Search { get => _search; set => _search = value?.ToLower() ?? string.Empty; }
    private string LastSearch { get => _lastSearch; set => _lastSearch = value?.ToLower() ?? string.Empty; }
    private int TotalRows => SearchedRows?.Count ?? 0;
    private int PagingRowOffset => PageSize * CurrentPage;

    public bool Paging_Visible { get { return this.PagingAndSearchEnabled && LastPage > 0; } }
    /// <summary>
    /// The label is one-based, so page index 0 of 2 reads "1 of 3".
    /// </summary>
    public string PagingLabel_Text { get { return $"{CurrentPage + 1} of {LastPage + 1}"; } }

    public UIElementConfig PagingFirst { get; set; }
    public bool PagingFirst_Enabled { get { return CurrentPage > FirstPage; } }
    private int FirstPage { get { return 0; } }
    public DelegateCommand PagingFirst_Command { get; private set; }
    /// <summary>
    /// The paging actions change the page without a reset, so no remembered page overrides the
    /// user's choice. Each records a direction for the view.
    /// </summary>
    public void PagingFirst_Execute(object parameter)
    {
      if (this.CurrentPage == FirstPage) return;
      this.CurrentPage = FirstPage;
      this.PageDirection = FormWidgets.PageDirection.Left;
      ApplyPaging();
    }

    public UIElementConfig PagingPrevious { get; set; }
    public bool PagingPrevious_Enabled { get { return CurrentPage > FirstPage; } }
    public DelegateCommand PagingPrevious_Command { get; private set; }
    public void PagingPrevious_Execute(object parameter)
    {
      if (this.CurrentPage == FirstPage) return;
      this.CurrentPage--;
      this.PageDirection = FormWidgets.PageDirection.Left;
      ApplyPaging();
    }

    public UIElementConfig PagingNext { get; set; }
    public bool PagingNext_Enabled { get { return CurrentPage < LastPage; } }
    public DelegateCommand PagingNext_Command { get; private set; }
    public void PagingNext_Execute(object parameter)
    {
      if (this.CurrentPage == LastPage) return;
      this.CurrentPage++;
      this.PageDirection = FormWidgets.PageDirection.Right;
      ApplyPaging();
    }

    public UIElementConfig PagingLast { get; set; }
    public bool PagingLast_Enabled { get { return CurrentPage < LastPage; } }
    public DelegateCommand PagingLast_Command { get; private set; }
    public void PagingLast_Execute(object parameter)
    {
      if (this.CurrentPage == LastPage) return;
      this.CurrentPage = LastPage;
      this.PageDirection = FormWidgets.PageDirection.Right;
      ApplyPaging();
    }

    private int MaxDisplayColumns => AppConfig.DeviceInfo.IsTablet ? COLUMNS_TABLET : COLUMNS_PHONE;

    /// <summary>
    /// A column is shown only if it has no "noDisplay" attribute, is an input, select-one or
    /// select-multi control, and has no appearance containing "action" or "datasource".
    /// </summary>
    public static bool IsDisplayColumn(QuestionDef q)
    {
      if (q == null) return false;
      if (q.Attributes.ContainsKey("noDisplay")) return false;
      if (q.ControlType != Constants.CONTROL_INPUT
        && q.ControlType != Constants.CONTROL_SELECT_ONE
        && q.ControlType != Constants.CONTROL_SELECT_MULTI)
        return false;
      if (q.AppearanceAttr != null && (q.AppearanceAttr.Contains("action") || q.AppearanceAttr.Contains("datasource")))
        return false;

      return true;
    }
    #endregion
  }
}

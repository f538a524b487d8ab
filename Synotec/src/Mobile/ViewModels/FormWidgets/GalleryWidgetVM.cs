/*
 * View model for a form widget that shows the rows of a repeat group as an image gallery, adds
 * images from the device or the camera, and can page and search those rows. Chosen or captured
 * files are copied into the form's data directory under timestamp names. Depending on the form's
 * attributes, a GPS suffix is added to the stored name or a watermark is drawn on the image. Rows
 * flow from FetchInternalRows into ApplySearch (SourceRows to SearchedRows) and then into
 * ApplyPaging (PagedRows to Rows), which the view binds to. Search edits restart a 500 ms timer
 * whose callback reruns ApplySearch on the captured UI context. The current page and search term
 * are saved as attributes on the tree element, so a re-rendered form restores them.
 */
namespace Synotec.Mobile.ViewModels.FormWidgets
{
    using System.Collections.Generic;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Timers;
    using System.Linq;
    using System;
    using Synotec.Common;
    using Abstraction;
    using NRosa.Core;
    using NRosa.Core.Logic;
    using Synotec.Common.ServiceModel.Screens;
    using NRosa.Core.Model;
    using NRosa.Core.Model.Condition;
    using NRosa.Core.Model.Data;
    using NRosa.Core.Model.Instance;
    using NRosa.Form.Api;
    using Synotec.Common.Utils;
    using Synotec.Mobile.UI;
    using NRosa.Xpath;

    public class GalleryWidgetVM : QuestionWidgetVM, IGetsExternalData
    {
        /// <summary>
        /// Placeholder in the acregex pattern that ApplySearch replaces with the lowercased search
        /// term before compiling the pattern.
        /// </summary>
        private const string REGEXSEARCHTERMPARAMETER = "{{this}}";
        /// <summary>
        /// Page size kept when the acthreshold attribute is absent; in that case paging and search
        /// also stay off.
        /// </summary>
        private const int DEFAULT_PAGE_SIZE = 6;
        private const int COLUMNS_PHONE = 4;
        /// <summary>
        /// Besides capping display columns on tablets, this bounds the searched column indexes (1
        /// to 6) and the number of columns fetched per row (8).
        /// </summary>
        private const int COLUMNS_TABLET = 7;
        /// <summary>
        /// Upper bound on images taken in one choose or capture batch, and the slot count used when
        /// the repeat group has no limit.
        /// </summary>
        private const int MAX_IMAGES = 6;
		#region Gallery Data

		/// <summary>
		/// With a configured repeatMax this is the remaining rows, e.g. repeatMax 10 and 7 rows
		/// gives 3; when unlimited (-1) it is MAX_IMAGES, so 6.
		/// </summary>
		private int _openImageSlots => RepeatMax != -1 ? RepeatMax.Value - RepeatCount : MAX_IMAGES;
		public int ImagesPerRow
        { get { return 3; } }
        /// <summary>
        /// Thumbnail edge is a quarter of the screen width, e.g. 400 gives 100.
        /// </summary>
        public int ImageSize
        { get { return (int)(AppConfig.DeviceInfo.ScreenWidth * .25); } }
        public override bool DisplaySmall { get { return !AppConfig.DeviceInfo.IsTablet; } }
        public string Choose_Text
        { get { return AppStrings.Current.Choose; } }
        public string Capture_Text
        { get { return AppStrings.Current.Capture; } }
        public bool Choose_Visible
        { get { return !Model.IsReadOnly; } }
        public string CaptionDataName { get; private set; }
        /// <summary>
        /// The constructor stores an empty string when captionDataName is missing, so the popup
        /// shows only for a non-blank data name.
        /// </summary>
        public bool ShowCaptionPopup { get { return CaptionDataName?.Trim().HasValue() ?? false; } }
        public bool CopyToGallery { get; private set; }
        public DelegateCommand Choose_Command { get; private set; }
        public DelegateCommand Capture_Command { get; private set; }
        /// <summary>
        /// Rebuilt by ApplyPaging: one inner list of cell strings per row on the current page.
        /// </summary>
        public List<List<string>> Rows { get; private set; } = new List<List<string>>();
		#endregion Gallery

		#region Paging & Search

        /// <summary>
        /// Replaced by the acthreshold attribute in the constructor when that attribute is present.
        /// </summary>
        public int PageSize { get; private set; } = DEFAULT_PAGE_SIZE;
        /// <summary>
        /// Unfiltered rows from the repeat group; SearchedRows is the filtered subset and PagedRows
        /// the current page slice of it.
        /// </summary>
        private List<GalleryRow> SourceRows { get; set; } = new List<GalleryRow>();
        private List<GalleryRow> SearchedRows { get; set; } = new List<GalleryRow>();
        private List<GalleryRow> PagedRows { get; set; } = new List<GalleryRow>();
        /// <summary>
        /// Column indexes 1 to 6 checked by text or regex matching; index 0 is not searched.
        /// </summary>
        private List<int> SearchColumns { get; set; } = new List<int>();
        /// <summary>
        /// Filled by RefreshDisplayColumns from the repeat group's question definitions.
        /// </summary>
        public List<int> DisplayColumnIndexes { get; set; } = new List<int>();
        /// <summary>
        /// _rememberedSearch holds the term read back from the tree element; ApplySearch uses it
        /// once and then clears it.
        /// </summary>
        private string _lastSearch = string.Empty, _rememberedSearch = string.Empty, _search = string.Empty;
        /// <summary>
        /// Saved page applied on the next reset of paging, then cleared; null means start at the
        /// first page.
        /// </summary>
        private int? _rememberedPage = 0;
        private string SearchRegexPattern { get; set; }
        /// <summary>
        /// Both setters lowercase and turn null into an empty string, so later comparisons never
        /// see null.
        /// </summary>
        private string Search
        {
            get { return _search; }
            set { _search = value?.ToLower() ?? string.Empty; }
        }
        private string LastSearch
        {
            get { return _lastSearch; }
            set { _lastSearch = value?.ToLower() ?? string.Empty; }
        }
        private int TotalRows { get { return SearchedRows?.Count ?? 0; } }
        /// <summary>
        /// Rows skipped before the current page, e.g. page size 6 on page 2 skips 12.
        /// </summary>
        private int PagingRowOffset { get { return PageSize * CurrentPage; } }
        private int FirstPage { get { return 0; } }

        private int MaxDisplayColumns { get { return AppConfig.DeviceInfo.IsTablet ? COLUMNS_TABLET : COLUMNS_PHONE; } }
        public PageDirection PageDirection { get; set; }
        public int CurrentPage
        {
            get { return _currentPage; }
            // Clamps against LastPage, which depends on SearchedRows, so SearchedRows must be
            // updated before the page is set.
            private set { _currentPage = System.Math.Clamp(value, FirstPage, LastPage); }
        }
        public int LastPage
        {
            get
            {
                // Zero-based index of the last page, i.e. the ceiling of rows over page size minus
                // one: 13 rows at 6 per page gives reminder 1, (13+6-1)/6 = 3, minus 1 = 2; 12
                // rows gives 12/6 - 1 = 1; fewer rows than a page, or page size 0, gives 0.
                if (PageSize == 0 || TotalRows < PageSize)
                { return FirstPage; }
                int reminder = TotalRows % PageSize;
                return (reminder == 0 ? TotalRows / PageSize : (TotalRows + PageSize - reminder) / PageSize) - (TotalRows == 0 ? 0 : 1);
            }
        }
        public override bool IsReadOnly { get { return base.IsReadOnly; } set { base.IsReadOnly = value; } }
        public DelegateCommand RowEdit_Command { get; private set; }
        public void RowEdit_Execute(object parameter)
        {
            // The parameter is a position within the current page, not the whole set; RepeatIndex
            // maps it back to the repeat instance. A non-int parameter makes the cast throw.
            GalleryRow row = PagedRows[(int)parameter];
            // The shared TableInfo built in the constructor is reused, with only the row index
            // changed before jumping to the table.
            _info.RowIdx = row.RepeatIndex;
            ParentVM.JumpToTable(_info, FormAnimation.Right);
        }
        /// <summary>
        /// The search box appears only with paging on and more unfiltered rows than fit on one
        /// page.
        /// </summary>
        public bool Search_Visible
        { get { return PagingAndSearchEnabled && SourceRows?.Count > PageSize; } }
        public string Search_Hint { get; set; }
        public string Search_Text
        {
            // A hidden search box reads as empty even when a term is still applied.
            get { return Search_Visible ? _search : string.Empty; }
            set
            {
                // Only a changed term restarts the debounce timer, so a search runs once typing
                // pauses for 500 ms rather than on every keystroke.
                if (!_search.FastEqualsIgnoreCase(value, false))
                {
                    _search = value.ToLowerSafe();
                    ResetFilterTimer();
                }
            }
        }

        public bool PagingAndSearchEnabled { get; set; }
        /// <summary>
        /// Paging controls appear only when there is more than one page.
        /// </summary>
        public bool Paging_Visible { get { return PagingAndSearchEnabled && LastPage > 0; } }
        /// <summary>
        /// One-based for display, e.g. the second of three pages reads "2 of 3".
        /// </summary>
        public string PagingLabel_Text { get { return $"{CurrentPage + 1} of {LastPage + 1}"; } }
        public UIElementConfig PagingFirst { get; set; }
        public bool PagingFirst_Enabled { get { return CurrentPage > FirstPage; } }
        public DelegateCommand PagingFirst_Command { get; private set; }
        /// <summary>
        /// The four paging commands do nothing at their boundary, set the direction, and call
        /// ApplyPaging(false) so the page just set is kept instead of the remembered one.
        /// </summary>
        public void PagingFirst_Execute(object parameter)
        {
            if (CurrentPage == FirstPage)
            { return; }
            CurrentPage = FirstPage;
            PageDirection = PageDirection.Left;
            this.ApplyPaging(false);
        }
        public UIElementConfig PagingPrevious { get; set; }
        public bool PagingPrevious_Enabled { get { return CurrentPage > FirstPage; } }
        public DelegateCommand PagingPrevious_Command { get; private set; }
        public void PagingPrevious_Execute(object parameter)
        {
            if (CurrentPage == FirstPage)
            { return; }
            CurrentPage--;
            PageDirection = PageDirection.Left;
            this.ApplyPaging(false);
        }
        public UIElementConfig PagingNext { get; set; }
        public bool PagingNext_Enabled { get { return CurrentPage < LastPage; } }
        public DelegateCommand PagingNext_Command { get; private set; }
        public void PagingNext_Execute(object parameter)
        {
            if (CurrentPage == LastPage)
            { return; }
            CurrentPage++;
            PageDirection = PageDirection.Right;
            this.ApplyPaging(false);
        }
        public UIElementConfig PagingLast { get; set; }
        public bool PagingLast_Enabled { get { return CurrentPage < LastPage; } }
        public DelegateCommand PagingLast_Command { get; private set; }
        public void PagingLast_Execute(object parameter)
        {
            if (CurrentPage == LastPage)
            { return; }
            CurrentPage = LastPage;
            PageDirection = PageDirection.Right;
            this.ApplyPaging(false);
        }

		#endregion Paging

		public GalleryWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent)
        {
            // Missing attributes fall back to no caption popup and no copy to the device gallery.
            CaptionDataName = Model.FormElement.GetAttributeValue("captionDataName") ?? string.Empty;
            CopyToGallery = Model.FormElement.GetAttributeValue("gallerySave").ToBoolOrNull() ?? false;
            RowEdit_Command = new DelegateCommand(RowEdit_Execute);

			// An acthreshold value turns on paging and search with that page size and reads back
			// the page and search saved on the tree element; an unparsable CurrentPage leaves the
			// saved page null, so the first page is used.
			int val = Model.FormElement.GetAttributeValueInt("acthreshold", -1);
            if (val != -1)
            {
                PageSize = val;
                PagingAndSearchEnabled = true; 
				if (int.TryParse(Model.mTreeElement.GetAttributeValue(null, "CurrentPage"), out int tmp))
                { _rememberedPage = tmp; }
                else
                { _rememberedPage = null; }
                _rememberedSearch = Model.mTreeElement.GetAttributeValue(null, "Search") ?? string.Empty;
            }

            // Optional pattern; without it ApplySearch uses plain text matching.
            SearchRegexPattern = Model.FormElement.GetAttributeValue("acregex");
            Search_Hint = Model.PlaceholderText.HasValue() ? Model.PlaceholderText : AppStrings.Current.Search;

            // add the columns indexes that can be searched
            for (int i = 1; i < COLUMNS_TABLET; i++)
            { SearchColumns.Add(i); }
            // add the columns indexes that should be displayed
            RefreshDisplayColumns();

            PagingFirst = new UIElementConfig()
            {
                Size = ScreenDesignFieldSize.Small,
                BgColor = null,
                Thumb_Icon = $"{Common.ServiceModel.Screens.SystemIcon.PageFirst}"
            };
            PagingPrevious = new UIElementConfig()
            {
                Size = ScreenDesignFieldSize.Small,
                BgColor = null,
                Thumb_Icon = $"{Common.ServiceModel.Screens.SystemIcon.PagePrevious}"
            };
            PagingNext = new UIElementConfig()
            {
                Size = ScreenDesignFieldSize.Small,
                BgColor = null,
                Thumb_Icon = $"{Common.ServiceModel.Screens.SystemIcon.PageNext}"
            };
            PagingLast = new UIElementConfig()
            {
                Size = ScreenDesignFieldSize.Small,
                BgColor = null,
                Thumb_Icon = $"{Common.ServiceModel.Screens.SystemIcon.PageLast}"
            };
            // Captured on the constructing thread because the timer's Elapsed event runs on a
            // thread-pool thread; the handler posts ApplySearch back here.
            _uiContext = System.Threading.SynchronizationContext.Current;
            _filterTimer = new Timer(500) { AutoReset = false }; // set filter to 1/2 second
            _filterTimer.Elapsed += HandleFilterTimerElapsed;

            // Fetched without resetting search, so the remembered search and page from the tree
            // element are restored.
            FetchInternalRows(false);

            // Built after the fetch, so RowCount is the count of rows left after the restored
            // search.
            _info = new TableInfo()
            {
                Widget = Model.FormIndex,
                WidgetPageName = ParentVM.FormController.CurrentPage.DataName,
                TableStart = Model.TableIndex,
                TableTitle = Model.QuestionText,
                RowCount = this.TotalRows
            };

			Choose_Command = new DelegateCommand(Choose_Execute);
			Capture_Command = new DelegateCommand(Capture_Execute);
		}

		#region Gallery

		public void Choose_Execute(object parameter)
		{
			// Refuses to start once the repeat group already holds repeatMax rows.
			if (!ValidateRepeatMax())
			{
				SetAlert(AppStrings.Current.RepeatLimitHit, true);
				return;
			}

			// IsWaitingForData stays set on success; the failure callbacks here and
			// ProcessMediaFiles are where it is cleared.
			_IsCapture = false;
            IsWaitingForData = true;
			// With 6 or more open slots, including an unlimited group, the multi-select view opens
			// straight away and the 6-image cap is shown; with fewer, a dialog first states how
			// many images remain.
			if (_openImageSlots >= MAX_IMAGES)
			{
				AppConfig.Navigation.Navigate(AppView.ExtImageMultiSelect, new object[0], (success) =>
				{
					if (!success)
					{
						SetAlert(AppStrings.Current.CouldNotCaptureImage, true);
						IsWaitingForData = false;
					}
				});
				SetAlert(string.Format(AppStrings.Current.GalleryMaxImages, MAX_IMAGES), false);
				return;
			}

			ParentVM.Dialog_Title = AppStrings.Current.PleaseNote;
			ParentVM.Dialog_Message = string.Format(AppStrings.Current.GalleryImagesLeft, _openImageSlots);
			ParentVM.Dialog_Option1 = AppStrings.Current.Ok;
			ParentVM.Dialog_Option2 = null;
			ParentVM.Dialog_Option3 = null;
			ParentVM.Dialog_IsInput = false;
			// The dialog has a single OK option, so the handler ignores which option was picked
			// and just opens the multi-select view.
			ParentVM.Dialog_OnExecute = (optionInner, txtInner) =>
			{
				AppConfig.Navigation.Navigate(AppView.ExtImageMultiSelect, new object[0], (success) =>
				{
					if (!success)
					{
						SetAlert(AppStrings.Current.CouldNotCaptureImage, true);
						IsWaitingForData = false;
					}
				}); };
			ParentVM.ShowDialog();
		}

		private GroupDef _groupDef { get { return ParentVM.FormController.FormDef.GetChild(Model.TableIndex) as GroupDef; } }
        /// <summary>
        /// A missing or unparsable repeatMax becomes -1, meaning unlimited, so this never yields
        /// null.
        /// </summary>
        public int? RepeatMax { get { return _groupDef.Attributes.GetValueOrDefault("repeatMax", "-1").ToIntOrNull() ?? -1; } }
		public bool IncludeGeo { get { return Model?.FormElement.GetAttributeValueBool("includeGeo") ?? false; } }
		public bool FastAcquisition { get { return Model?.FormElement.GetAttributeValueBool("fastAcquisition") ?? false; } }
		public int GeoAccuracy
		{
			get
			{
				// Defaults to 10 when the accuracy attribute is absent; a present but unparsable
				// value leaves 0, because TryParse writes 0 on failure.
				int geoAccuracy = 10;
				if (Model.FormElement.Attributes.ContainsKey("accuracy"))
				{
					int.TryParse(Model.FormElement.Attributes["accuracy"], out geoAccuracy);
				}
				return geoAccuracy;
			}
		}

		/// <summary>
		/// Gets whether this component should apply a watermark.
		/// </summary>
		public bool ShouldApplyWatermark { get { return Model.FormElement.GetAttributeValue("templateValue").HasValue() || Model.FormElement.GetAttributeValue("formulaValue").HasValue(); } }

		/// <summary>
		/// Gets the hexadecimal CSS color code to use for the watermark background <see cref="WatermarkStyle"/>, 
		/// defaulting to transparent if none is set.
		/// </summary>
		public string WatermarkBgColor { get { return Model.FormElement.GetAttributeValue("watermarkBgColor") ?? "transparent"; } }

		/// <summary>
		/// Gets the <see cref="ScreenDesignFontStyle"/> applied to a watermark, 
		/// defaulting to a new instance of <see cref="ScreenDesignFontStyle"/>.
		/// </summary>
		public ScreenDesignFontStyle WatermarkStyle { get { return Model.FormElement.FromJsonAttribute<ScreenDesignFontStyle>("watermarkStyle") ?? new ScreenDesignFontStyle(); } }

		/// <summary>
		/// Gets the <see cref="ScreenDesignAlignment"/> applied to the watermark component, defaulting to <see cref="ScreenDesignAlignment.TopLeft"/>.
		/// </summary>
		public ScreenDesignAlignment WatermarkAlignment { get { return Model.FormElement.GetAttributeValueEnum<ScreenDesignAlignment>("watermarkAlignment", ScreenDesignAlignment.TopLeft); } }

		/// <summary>
		/// Gets whether to draw the watermark with an outline of the opposite color of the text, defaulting to false.
		/// </summary>
		public bool EnableWatermarkStrokeOutline { get { return Model.FormElement.GetAttributeValue("enableWatermarkStrokeOutline").ToBoolOrNull() ?? false; } }

		/// <summary>
		/// Applies the watermark to each file, using the gallery metadata (if defined).
		/// </summary>
		/// <param name="fileRefPairs">A collection of filename:TreeReference pairs.</param>
		public void ApplyWatermark(Dictionary<string, TreeReference> fileRefPairs)
		{
			// Nothing is drawn when neither templateValue nor formulaValue is set, or when there
			// are no files.
			if (!ShouldApplyWatermark || !fileRefPairs.HasValues())
			{ return; }

			ImageWatermarker watermarker = AppConfig.DeviceInfo.GetWatermarker();
			watermarker.BgColor = this.WatermarkBgColor;
			watermarker.Style = this.WatermarkStyle;
			watermarker.Alignment = this.WatermarkAlignment;
			watermarker.EnableWatermarkStrokeOutline = this.EnableWatermarkStrokeOutline;

			// Metadata is keyed by stored file name, which ProcessMediaFiles re-keys from the
			// original path.
			Dictionary<string, GalleryImageData> imageMetadata = EvaluationContext.GetHotData(HotDataType.GalleryMeta) as Dictionary<string, GalleryImageData>;

			foreach (KeyValuePair<string, TreeReference> fileRefPair in fileRefPairs)
			{
				string fileName = fileRefPair.Key;
				TreeReference treeRef = fileRefPair.Value;

				// Hot data is reset per file for that row, and the image's own date and location
				// are added when metadata exists, so each file's text is evaluated for its own
				// row.
				EvaluationContext.InitHotData(treeRef.GetNameLast());
				if (imageMetadata.HasValues() && imageMetadata.ContainsKey(fileName))
				{
					EvaluationContext.SetHotData(HotDataType.ImgDate, imageMetadata[fileName].ImageDate);
					EvaluationContext.SetHotData(HotDataType.GeoPosition, imageMetadata[fileName].GeoData);
				}

				// The closure captures this iteration's treeRef; templateValue wins over
				// formulaValue, and an XPath error shows an alert and yields empty text so the
				// file is still processed.
				watermarker.TextFn = () =>
				{
					try
					{
						string templateValue = Model.FormElement.GetAttributeValue("templateValue");
						if (templateValue.HasValue())
						{
							return Model.EvalText(templateValue, treeRef);
						}
						string formulaValue = Model.FormElement.GetAttributeValue("formulaValue");
						if (formulaValue.HasValue())
						{
							return Model.EvalFormula(formulaValue, treeRef);
						}
						return string.Empty;
					}
					catch (XPathException ex)
					{
						SetAlert(ex.Message, true);
						return string.Empty;
					}
				};
				// The stored name is passed through GetMediaFileName before being resolved inside
				// the form's data directory.
				watermarker.ApplyToFile(GetFilePath(fileName.GetMediaFileName()));
			}
			watermarker.ClearInstance();
		}

		public void Capture_Execute(object parameter)
		{
			if (!ValidateRepeatMax())
			{
				SetAlert(AppStrings.Current.RepeatLimitHit, true);
				return;
			}
			IsWaitingForData = true;
			_IsCapture = true;
			List<object> args = new List<object>();
			// Location capture starts before the camera opens, with a 30 second timeout and
			// heading only when fast acquisition is off.
			if (IncludeGeo)
			{
				// Stops before navigation when GPS is missing, and the widget stops waiting.
				if (!AppConfig.Geo.HasGPS)
				{
					ParentVM.SetAlert(AppStrings.Current.EnableGPS, true);
					IsWaitingForData = false;
					return;
				}
				AppConfig.Geo.CaptureLocation(null, timeoutSecs: 30, accuracyInMetres: GeoAccuracy, includeHeading: !FastAcquisition, updateBusyWithProgress: true, fastAcquisition: FastAcquisition);
			}
			try
			{
				// The camera view gets the temporary capture path and whether to include geo data.
				string fileFullPath = AppConfig.TempImageCapturePath;
				args.AddRange(new object[] { fileFullPath, IncludeGeo });

				// This capture time becomes the base for the file names built in
				// ProcessMediaFiles.
				EvaluationContext.InitHotData(Model.DataName);
				EvaluationContext.SetHotData(HotDataType.ImgDate, DateTime.Now);
			}
			catch (XPathException xpex)
			{
				AppConfig.Geo.RaiseLocationCapturedAndStop();
				SetAlert(xpex.Message, true);
				IsWaitingForData = false;
			}

			// On failure, location capture is stopped so it does not keep running after the camera
			// view closes.
			AppConfig.Navigation.Navigate(AppView.ExtImageCapture, args.ToArray(), (success) =>
			{
				if (!success)
				{
					AppConfig.Geo.RaiseLocationCapturedAndStop();
					SetAlert(AppStrings.Current.CouldNotCaptureImage, true);
					IsWaitingForData = false;
				}
			});
		}
		#endregion Gallery

		/// <summary>
		/// Reads in the file path relative to <see cref="FormIndex.DataDirectory"/>/
		/// </summary>
		/// <param name="fileName">The relative file path.</param>
		/// <returns>The full file path.</returns>
		public string GetFilePath(string fileName)
		{
			// An empty name yields an empty string rather than the data directory itself.
			return (fileName.HasValue() ? Path.Combine(ParentVM.FormEntry.DataDirectory, fileName) : string.Empty);
		}

		/// <summary>
		/// Converts a list of full file paths to their relative <see cref="FormIndex.DataDirectory"/> paths.
		/// </summary>
		/// <param name="filePaths">The list of full file paths to convert.</param>
		/// <returns>A list of file names.</returns>
		public List<string> ProcessMediaFiles(List<string> filePaths)
        {
            // Returns null, not an empty list, for null or empty input.
            if (!filePaths.HasValues())
            { return null; }
			// limit the images to the open slots available
			int openImages = Math.Min(MAX_IMAGES, _openImageSlots);
			// Trims the caller's list in place, e.g. 9 paths with 3 open slots keeps the first 3.
			if (filePaths.Count > openImages)
			{
				filePaths.RemoveRange(openImages, filePaths.Count - openImages);
			}

			// The base time is the capture time from hot data when present, otherwise now; each
			// file adds one second first, so a batch from 12:00:00 gets names ending 120001...,
			// 120002... that differ and sort in selection order.
			const int INCREMENT = 1;
			DateTime time = ServiceStack.Text.SystemTime.Now;
			if (EvaluationContext.HasHotData(HotDataType.ImgDate))
				time = (DateTime)EvaluationContext.GetHotData(HotDataType.ImgDate);
			Dictionary<string, GalleryImageData> metadata = EvaluationContext.GetHotData(HotDataType.GalleryMeta) as Dictionary<string, GalleryImageData>;
            List<string> result = new List<string>();
            foreach (var file in filePaths)
            {
                time = time.AddSeconds(INCREMENT);
                string fileName = SetFile(file, time.ToString("yyMMddHHmmssffffff"));
                // Metadata recorded under the original path moves to the new name so
                // ApplyWatermark can find it.
                if (metadata != null && metadata.ContainsKey(file))
                {
                    metadata[fileName] = metadata[file];
                    metadata.Remove(file);
                }
                result.Add(fileName);
            }
            // Ends the wait started by Choose_Execute or Capture_Execute and refreshes the choose
            // button bindings.
            IsWaitingForData = false;
            _IsCapture = false;

			RaisePropertyChanged(nameof(Choose_Visible));
			RaisePropertyChanged(nameof(Choose_Text));
			return result;
        }

        private string SetFile(string filePath, string destFileName)
        {
            // An empty path yields an empty name and no copy.
            if (!filePath.HasValue())
            { return string.Empty; }

            // The new name is the timestamp plus the original extension; the source file is
            // copied, not moved.
            string fileName = destFileName + Path.GetExtension(filePath);
            string newFile = Path.Combine(ParentVM.FormEntry.DataDirectory, fileName);
            AppConfig.FileSystem.FileCopy(filePath, newFile);

            // Only camera captures are copied to the device gallery, and only when gallerySave is
            // set.
            if (_IsCapture && CopyToGallery)
            { AppConfig.DeviceInfo.CopyToGallery(ParentVM.Context, filePath); }

			// GPS is read from the copied image; when found, the stored value becomes
			// "name|location data", otherwise just the name.
			if (!IncludeGeo)
				return fileName;
			var position = AppConfig.Geo.GetGpsDataFromImage(newFile);
			if (position == null)
				return fileName;

			return $"{fileName}|{position.ToDataString()}";
		}

		private bool _IsCapture;
		private TableInfo _info;
		/// <summary>
		/// Passes when there is no limit or fewer rows than the limit, e.g. repeatMax 5 with 5 rows
		/// fails.
		/// </summary>
		private bool ValidateRepeatMax() { return RepeatMax == null || RepeatMax == -1 || RepeatMax > RepeatCount; }

		public override IAnswerData GetAnswer() { return null; } //not needed but abstract class requires it

        // container to loop through the gallery data set when initializing
        private class GalleryRow
        {
            /// <summary>
            /// Position in the unfiltered list from GetRowsForTable, kept through search and paging
            /// so row edits reach the right repeat instance.
            /// </summary>
            public int RepeatIndex { get; set; } = -1;
            public RowData DisplayRow { get; set; }
        }

        public override void RefreshWidget(FormElementStateChange changeFlag)
        {
            base.RefreshWidget(changeFlag);
            // A filter change refetches all rows and clears the search, which also resets paging.
            if (changeFlag == FormElementStateChange.Filter)
            {
                PageDirection = PageDirection.None;
                FetchInternalRows(true);
            }
        }
        private void RefreshDisplayColumns()
        {
            int index = 0;
			// Reads the question definitions under the first child of the repeat group, treating
			// them as the row's columns.
			List<FormElementBase> fds = ((ParentVM.FormController.FormDef.GetChild(Model.TableIndex) as GroupDef).Children[0]).Children;
            foreach (FormElementBase child in fds)
            {
                // we have reached the maximum number of display columns, we can return
                if (DisplayColumnIndexes.Count >= MaxDisplayColumns)
                { return; }
                // skip the first column, first column should always be used as the title and hidden
                // as it is the repeat count data and it should not shown to the user
                if (index == 0)
                { index++;; continue; }
                // check whether the data qualifies as a display column
                // if yes, then add its index, if no continue on to the next set
                if (IsDisplayColumn(child as QuestionDef))
                {
                    // The index advances only past the first child and for qualifying columns, so
                    // stored values run 1, 2, 3 in the order columns qualify; the count is capped
                    // at 4 on phones and 7 on tablets.
                    DisplayColumnIndexes.Add(index);
                    index++;
                }
            }
        }

        private void FetchInternalRows(bool resetSearch = false)
        {
            // get the data
            SourceRows = ParentVM.GetRowsForTable(Model.TableIndex, COLUMNS_TABLET + 1, true).Select((r, i) => new GalleryRow() { RepeatIndex = i, DisplayRow = new RowData() { Data = r } }).ToList();
            RaisePropertyChanged(nameof(Search_Visible));
            ApplySearch(resetSearch);
        }

        // Called first to actually search or stop searching. ApplyPaging called to prune the displayed rows to match paging set
        private void ApplySearch(bool reset = false)
        {
            // search is enabled, search the data
            if (PagingAndSearchEnabled)
            {
                // An unchanged non-empty term stops here, so a timer firing with no real change
                // does nothing; an empty term always refilters.
                if (!reset && Search.FastEqualsIgnoreCase(LastSearch, false) && LastSearch.HasValue())
                { return; }  // nothing changed, just return
                // A reset also drops the remembered search, so the term saved on the tree element
                // is not restored.
                if (reset)
                {
                    LastSearch = Search = string.Empty;
                    _rememberedSearch = null;
                    RaisePropertyChanged(nameof(this.Search_Text));
                }
                // An empty term picks up the remembered search once, from the constructor, then
                // clears it so later empty searches stay empty.
                if (!Search.HasValue())
                {
                    string newSearch = _rememberedSearch ?? string.Empty;
                    Search = LastSearch = newSearch;
                    // search is not enabled so we remove all filtered rows
                    SearchedRows = SourceRows;
                    // wasn't zero before, raise property changed
                    if (_rememberedSearch.HasValue())
                    { RaisePropertyChanged(nameof(this.Search_Text)); }
                    _rememberedSearch = null;
                }
                // if there is regex, search by regex if not search as text
                LastSearch = Search;
                // The term is inserted unescaped, e.g. pattern "^{{this}}" with term "ab" becomes
                // "^ab", so regex characters typed by the user act as regex syntax.
                if (SearchRegexPattern.HasValue())
                {
                    try
                    {
                        Regex rx = new Regex(SearchRegexPattern.Replace(REGEXSEARCHTERMPARAMETER, Search ?? string.Empty), RegexOptions.Compiled | RegexOptions.IgnoreCase);
                        SearchedRows = SourceRows.Where(r => r.DisplayRow.MatchesRegex(rx, SearchColumns)).ToList();
                    }
                    catch (ArgumentException)
                    {
                        // An incomplete pattern, such as while still typing, falls back to plain text matching.
                        SearchedRows = SourceRows.Where(r => r.DisplayRow.MatchesText(Search, SearchColumns)).ToList();
                    }
                }
                else
                { SearchedRows = SourceRows.Where(r => r.DisplayRow.MatchesText(Search, SearchColumns)).ToList(); }
                // save the search so when form re-renders the user search stays intact
                this.Model.mTreeElement.SetAttribute(null, "Search", Search.HasValue() ? Search : null);
            }
            else
            { SearchedRows = SourceRows; }
            ApplyPaging(true);
        }

        private void ApplyPaging(bool reset = false)
        {
            // only reset paging when recalled from filtering (or loading page)
            if (reset)
            {
                // Reset uses the remembered page or the first page, clamped to the new LastPage,
                // e.g. a remembered page 5 with 8 filtered rows at 6 per page lands on page 1.
                CurrentPage = _rememberedPage ?? FirstPage;
            }
            // Set paging controls if enabled and get the page
            PagedRows = PagingAndSearchEnabled ? SearchedRows.Skip(PagingRowOffset).Take(PageSize).ToList() : SearchedRows;
            // build the row strings for display
            Rows = PagedRows.Select(r => r.DisplayRow.Data.Take(MaxDisplayColumns + 1).Select(c => c ?? string.Empty).ToList()).ToList();
            // wipe out savedpage so save doesn't know we reset
            _rememberedPage = null;
            // The page is saved so a re-rendered form can restore it in the constructor.
            this.Model.mTreeElement.SetAttribute(null, "CurrentPage", CurrentPage.ToString());
            // notify prop changed
            RaisePropertyChanged(nameof(this.Rows));
        }

        private Timer _filterTimer = null;
        private readonly System.Threading.SynchronizationContext _uiContext;
        private int _currentPage;
        /// <summary>
        /// Stopping and starting again pushes the single firing back to 500 ms after the latest
        /// change.
        /// </summary>
        private void ResetFilterTimer()
        {
            if (_filterTimer == null)
            { return; }
            if (_filterTimer.Enabled)
            { _filterTimer.Stop(); }
            _filterTimer.Start();
        }

        /// <summary>
        /// Runs ApplySearch on the UI context when one was captured, otherwise directly on the
        /// timer thread.
        /// </summary>
        private void HandleFilterTimerElapsed(object sender, EventArgs e)
        {
            var context = _uiContext;
            if (context != null)
                context.Post(_ => ApplySearch(false), null);
            else
                ApplySearch(false);
        }

        /// <summary>
        /// Set when choosing or capturing starts; cleared on navigation failure or in
        /// ProcessMediaFiles.
        /// </summary>
        public bool IsWaitingForData { get; set; }

        /// <summary>
        /// A question qualifies when it has no noDisplay attribute, is an input, select, select1 or
        /// range control, or has appearance "gallery", and its appearance does not contain "action"
        /// or "datasource" (case-sensitive).
        /// </summary>
        public static bool IsDisplayColumn(QuestionDef q)
        {
            return q != null &&
                !q.Attributes.ContainsKey("noDisplay") &&
                (q.ControlType == (int)Constants.XFormControlType.Input ||
                q.ControlType == (int)Constants.XFormControlType.Select ||
                q.ControlType == (int)Constants.XFormControlType.Select1 ||
                q.AppearanceAttr == "gallery" ||
                q.ControlType == (int)Constants.XFormControlType.Range) &&
                (q.AppearanceAttr == null || (!q.AppearanceAttr.Contains("action") && !q.AppearanceAttr.Contains("datasource")));
        }
        
    }
}

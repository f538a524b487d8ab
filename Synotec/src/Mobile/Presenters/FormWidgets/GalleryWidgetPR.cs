/*
 * Shows the rows of a repeat group as a grid of image thumbnails with captions, and lets the user
 * add images by camera capture or by picking several from the device. Initialise reads the widget
 * attributes, picks display columns and fetches rows. The rows then pass through ApplySearch,
 * ApplyPaging and UpdateTableUI, which narrow SourceRows to SearchedRows and then to PagedRows
 * before rebuilding the view. The capture and choose handlers set IsWaitingForData and hot data
 * and navigate to external views; ProcessMediaFiles later moves the returned files into the form
 * data directory under timestamp names, and ApplyWatermarkAndTriggerHotDataDependencies feeds
 * per-file hot data to form triggers and can stamp watermark text. The current page and search
 * text are written as tree element attributes and read back in Initialise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.IO;
using Synotec.Common;
using Synotec.Common.Loggers;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.ServiceModel.Screens.Widgets.Palette;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.UI;
using Synotec.Mobile.Utils;
using NRosa.Core.Model;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Instance;
using NRosa.Form.Api;
using NRosa.Xpath;
using ServiceStack.Text;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    public class GalleryWidgetPR : FormWidgetPresenter<GalleryVWidget>, IGetsExternalData
    {
        /// <summary>
        /// Delay passed to the search scheduler after each keystroke before ApplySearch runs.
        /// </summary>
        private const int SEARCH_FILTER_DELAY_MS = 500;
        /// <summary>
        /// Placeholder in the acregex pattern that ApplySearch replaces with the typed search text,
        /// unescaped, so "^{{this}}" with "ab" becomes "^ab".
        /// </summary>
        private const string REGEXSEARCHTERMPARAMETER = "{{this}}";
        private const int DEFAULT_PAGE_SIZE = 6;
        private const int COLUMNS_PHONE = 4;
        private const int COLUMNS_TABLET = 7;
        /// <summary>
        /// Caps the files kept from one pick or capture; as MAX_IMAGES + 1 it also bounds the
        /// display columns, the fetched columns and the search columns.
        /// </summary>
        private const int MAX_IMAGES = 6;
        
        private TableInfo _info;
        private BackgroundScheduler _searchFilterScheduler;
        /// <summary>
        /// Remaining images allowed: 6 when repeatMax is -1, otherwise repeatMax minus the existing
        /// repeats, e.g. repeatMax 10 with 7 repeats gives 3.
        /// </summary>
        private int _openImageSlots => RepeatMax == -1 || RepeatMax == null ? MAX_IMAGES : (RepeatMax.Value - RepeatCount);
        /// <summary>
        /// Set true by the capture and choose handlers and cleared by ProcessMediaFiles or on
        /// failure, marking that external image data is pending.
        /// </summary>
        public bool IsWaitingForData { get; set; }

        public int ImagesPerRow => 3;

        /// <summary>
        /// Each thumbnail is a quarter of the screen width.
        /// </summary>
        public int ImageSize => (int)(VirtualUI.D.ScreenWidth * 0.25);
        public string CaptionDataName => Model?.FormElement?.GetAttributeValue("captionDataName")
                                         ?? string.Empty;
        /// <summary>
        /// True only when captionDataName holds non-whitespace text.
        /// </summary>
        public bool ShowCaptionPopup => CaptionDataName?.Trim().HasValue() == true;
        public bool CopyToGallery => Model?.FormElement?.GetAttributeValueBool("gallerySave") == true;

        /// <summary>
        /// The repeat group definition at this prompt's table index, or null when that child is not
        /// a GroupDef.
        /// </summary>
        private GroupDef _groupDef => Parent.FormController.FormDef.GetChild(Model.TableIndex) as GroupDef;
        /// <summary>
        /// When the attribute is missing or ToIntOrNull yields null, the value is -1, which the
        /// limit checks treat as no limit; the ?? means this never returns null despite the
        /// nullable type.
        /// </summary>
        public int? RepeatMax => (_groupDef?.Attributes.GetValueOrDefault("repeatMax")).ToIntOrNull() ?? -1;
        public bool IncludeGeo => Model?.FormElement?.GetAttributeValueBool("includeGeo") == true;
        public bool FastAcquisition => Model?.FormElement?.GetAttributeValueBool("fastAcquisition") == true;
        public int GeoAccuracy => Model.FormElement.GetAttributeValueInt("accuracy", 10);
        /// <summary>
        /// Watermarking is on when either a templateValue or a formulaValue attribute is present;
        /// the text itself is evaluated per file in ApplyWatermarkAndTriggerHotDataDependencies.
        /// </summary>
        public bool ShouldApplyWatermark => Model.FormElement.GetAttributeValue("templateValue").HasValue() ||
                                            Model.FormElement.GetAttributeValue("formulaValue").HasValue();
        public string WatermarkBgColor => Model.FormElement.GetAttributeValue("watermarkBgColor") ?? "transparent";
        public ScreenDesignFontStyle WatermarkStyle => Model.FormElement.FromJsonAttribute<ScreenDesignFontStyle>("watermarkStyle") ?? new ScreenDesignFontStyle();
        public bool EnableWatermarkStrokeOutline => Model.FormElement
            .GetAttributeValue("enableWatermarkStrokeOutline").ToBoolOrNull() ?? false;
        public ScreenDesignAlignment WatermarkAlignment => Model.FormElement.GetAttributeValueEnum("watermarkAlignment",
            ScreenDesignAlignment.TopLeft);
        /// <summary>
        /// Turned on in Initialise when an acthreshold attribute is set; while off, every searched
        /// row is drawn with no search box or paging.
        /// </summary>
        public bool PagingAndSearchEnabled { get; set; }
        public List<int> DisplayColumnIndexes { get; set; } = new List<int>();
        public int PageSize { get; private set; } = DEFAULT_PAGE_SIZE;
        /// <summary>
        /// Rows pass through three stages: all fetched rows, those matching the search, and the
        /// slice for the current page that UpdateTableUI draws.
        /// </summary>
        private List<GalleryRow> SourceRows { get; set; } = new List<GalleryRow>();
        private List<GalleryRow> SearchedRows { get; set; } = new List<GalleryRow>();
        private List<GalleryRow> PagedRows { get; set; } = new List<GalleryRow>();
        private string SearchRegexPattern { get; set; }
        private List<int> SearchColumns { get; set; } = new List<int>();
        /// <summary>
        /// LastSearch holds the last applied term so ApplySearch can skip repeats;
        /// _rememberedSearch and _rememberedPage hold values restored from the tree element until
        /// they are first applied.
        /// </summary>
        private string _lastSearch = string.Empty;
        private string _rememberedSearch = string.Empty;
        private string _search = string.Empty;
        private int? _rememberedPage = 0;

        /// <summary>
        /// Reads lowercased; writing also pushes the raw value into the search box, with null
        /// mapped to empty.
        /// </summary>
        private string Search
        {
            get => _search?.ToLowerSafe();
            set
            {
                VView.SearchBox.Text = (_search = value ?? string.Empty);
            }
        }
        private string LastSearch
        {
            get => _lastSearch;
            set => _lastSearch = value?.ToLower() ?? string.Empty;
        }

        /// <summary>
        /// Page counts are based on the searched rows, not on all fetched rows.
        /// </summary>
        private int TotalRows => SearchedRows?.Count ?? 0;
        /// <summary>
        /// Index of the first row on the current page, e.g. page size 6 on page 2 gives 12.
        /// </summary>
        private int PagingRowOffset => PageSize * CurrentPage;

        public PageDirection PageDirection { get; set; }

        private int FirstPage => 0;

        public int CurrentPage
        {
            get => _currentPage;
            // Clamping uses LastPage, which depends on SearchedRows, so SearchedRows must be
            // updated before the page is set.
            private set => _currentPage = Math.Clamp(value, FirstPage, LastPage);
        }

        private int _currentPage;

        /// <summary>
        /// Zero-based index of the last page, i.e. ceil(TotalRows / PageSize) - 1: 13 rows at page
        /// size 6 give remainder 1, total (13 + 6 - 1) / 6 = 3 and LastPage 2, while 12 rows give 2
        /// - 1 = 1; fewer rows than one page, or a zero page size, give page 0.
        /// </summary>
        public int LastPage
        {
            get
            {
                if (PageSize == 0 || TotalRows < PageSize)
                {
                    return FirstPage;
                }

                var remainder = TotalRows % PageSize;
                var total = remainder == 0 ? TotalRows / PageSize : (TotalRows + PageSize - remainder) / PageSize;
                var isDataFound = TotalRows != 0;
                return total - (isDataFound ? FirstPage + 1 : FirstPage);
            }
        }

        private int MaxDisplayColumns => VirtualUI.D.IsTablet ? COLUMNS_TABLET : COLUMNS_PHONE;
        /// <summary>
        /// Tablets use the medium font and phones the small one, each reduced by 2.
        /// </summary>
        private int ColumnTextSize => (VirtualUI.D.IsTablet ? VirtualUI.S.FontSize_M : VirtualUI.S.FontSize_S) - 2;

        /// <summary>
        /// The search box appears only when paging is on and more rows were fetched than fit on one
        /// page.
        /// </summary>
        private bool SearchBoxVisible => PagingAndSearchEnabled && SourceRows?.Count  > PageSize;

        /// <summary>
        /// True between CaptureTapped and ProcessMediaFiles, so SetFile copies to the device
        /// gallery only for camera captures.
        /// </summary>
        private bool _isCapture;


        public GalleryWidgetPR(FormEntryPrompt model, FormPR parent) : base(model, parent) { }

        protected override void InitialiseView()
        {
            base.InitialiseView();
            // Both add buttons are hidden when the prompt is read-only.
            VView.CaptureBtn
                .Set(bgColor: VirtualUI.S.Color_RedBtnBg, size: ButtonSize, tapped: CaptureTapped, visibleFn: v => !Model.IsReadOnly);
            VView.ChooseBtn
                .Set(bgColor: VirtualUI.S.Color_DefaultBtnBg, size: ButtonSize, tapped: ChooseTapped, visibleFn: v => !Model.IsReadOnly);
            VView.SearchBox
                .Set(placeholder: Model.PlaceholderText.HasValue() ? Model.PlaceholderText : VirtualUI.T.Search,
                    textChanged: (text) =>
                    {
                        // Each keystroke stores the text and schedules ApplySearch through the
                        // scheduler created in Initialise; the null-conditional skips scheduling
                        // while that scheduler does not exist, such as after Dispose.
                        Search = text;
                        _searchFilterScheduler?.Schedule(SEARCH_FILTER_DELAY_MS);
                    },
                    text: SearchBoxVisible ? (_rememberedSearch ?? Search) : string.Empty,
                    visibleFn: o => SearchBoxVisible);
            // Paging controls show only when paging is on and the search result spans more than
            // one page.
            VView.PagingControls.Set(visibleFn: o => PagingAndSearchEnabled && LastPage > FirstPage);
            VView.PagingControls.PageFirst.Set(null, null, null, null, null, null, null, null, o => CurrentPage > FirstPage,
                tapped: () =>
                {
                    if (CurrentPage == FirstPage)
                    {
                        return;
                    }

                    // Each page button updates CurrentPage, records the slide direction, refreshes
                    // the controls and re-slices rows without resetting the page.
                    CurrentPage = FirstPage;
                    PageDirection = PageDirection.Left;
                    VView.PagingControls.UpdateUI();
                    ApplyPaging();
                });
            VView.PagingControls.PagePrevious.Set(null, null, null, null, null, null, null, null, o => CurrentPage > FirstPage,
                tapped: () =>
                {
                    if (CurrentPage == FirstPage)
                    {
                        return;
                    }

                    CurrentPage--;
                    PageDirection = PageDirection.Left;
                    VView.PagingControls.UpdateUI();
                    ApplyPaging();
                });
            // Shows one-based page numbers, e.g. "1 of 3" for pages 0 to 2.
            VView.PagingControls.PageLabel.Set(null, null, null, null, null, null, o => $"{CurrentPage + 1} of {LastPage + 1}");
            VView.PagingControls.PageNext.Set(null, null, null, null, null, null, null, null, o => CurrentPage < LastPage,
                tapped: () =>
                {
                    if (CurrentPage == LastPage)
                    {
                        return;
                    }

                    CurrentPage++;
                    PageDirection = PageDirection.Right;
                    VView.PagingControls.UpdateUI();
                    ApplyPaging();
                });
            VView.PagingControls.PageLast.Set(null, null, null, null, null, null, null, null, o => CurrentPage < LastPage,
                tapped: () =>
                {
                    if (CurrentPage == LastPage)
                    {
                        return;
                    }

                    CurrentPage = LastPage;
                    PageDirection = PageDirection.Right;
                    VView.PagingControls.UpdateUI();
                    ApplyPaging();
                });
        }

        public override void Initialise()
        {
            base.Initialise();

            // acthreshold doubles as the page size; -1, its default, leaves paging and search off.
            var acThreshold = Model.FormElement.GetAttributeValueInt("acthreshold", -1);
            if (acThreshold != -1)
            {
                PageSize = acThreshold;
                PagingAndSearchEnabled = true;
                //loading Paging and Search data again
                _rememberedPage = int.TryParse(Model.mTreeElement.GetAttributeValue(null, "CurrentPage"), out var page) ? page : null;
                _rememberedSearch = Model.mTreeElement.GetAttributeValue(null, "Search") ?? string.Empty;
            }

            SearchRegexPattern = Model.FormElement.GetAttributeValue("acregex");
            // Searches columns 1 to 7 and skips column 0, which UpdateTableUI uses as the image
            // file name.
            SearchColumns = Enumerable.Range(1, MAX_IMAGES+1).ToList();
            _searchFilterScheduler = Parent.BgWorker.GetScheduler(() =>
            {
                ApplySearch();
            });

            // Display columns must be known before rows are fetched, because the fetch runs
            // through to UpdateTableUI, which reads them.
            RefreshDisplayColumns();
            FetchInternalRows();
            // Built after the first fetch so its counts reflect the initial search and page;
            // tapping a thumbnail fills RowIdx before jumping.
            _info = new TableInfo
            {
                Widget = Model.FormIndex,
                TableStart = Model.TableIndex,
                TableTitle = Model.QuestionText,
                TotalRowCount = TotalRows,
                RowCount = PagedRows.Count
            };
        }

        /// <summary>
        /// The widget reports no answer of its own, and clearing it does nothing.
        /// </summary>
        public override IAnswerData GetAnswer() => null;

        public override void ClearAnswer() { }

        public override void RefreshWidget(FormElementStateChange changeFlag)
        {
            base.RefreshWidget(changeFlag);

            // A filter change refetches rows and clears any search, with a neutral page direction.
            if (changeFlag == FormElementStateChange.Filter)
            {
                PageDirection = PageDirection.None;
                FetchInternalRows(true);
            }
        }

        protected override bool DisplayHorizontal => false;
        protected override bool DisplaySmall => !VirtualUI.D.IsTablet;

        /// <summary>
        /// Entries may carry GPS data after a '|', which SetFile appends, so only the part before
        /// it is joined to the form's data directory.
        /// </summary>
        public string GetFilePath(string fileName)
        {
            if (!fileName.HasValue())
            {
                return string.Empty;
            }

            return Path.Combine(Parent.FormEntry.DataDirectory, fileName.Split('|')[0]);
        }

        /// <summary>
        /// For each new file: initialise hot data for its repeat node, load its date and geo from
        /// the GalleryMeta hot data, fire dependent triggers, then, if enabled, watermark the file
        /// with text evaluated against that node; triggers and watermark text can read the hot data
        /// set just before them.
        /// </summary>
        public void ApplyWatermarkAndTriggerHotDataDependencies(Dictionary<string, TreeReference> fileRefPairs)
        {
            if (!fileRefPairs.HasValues())
            {
                return;
            }

            ImageWatermarker watermarker = null;
            // One watermarker is configured once for the batch and released after the loop.
            if (ShouldApplyWatermark)
            {
                watermarker = VirtualUI.D.GetWatermarker();
                watermarker.BgColor = WatermarkBgColor;
                watermarker.Style = WatermarkStyle;
                watermarker.Alignment = WatermarkAlignment;
                watermarker.EnableWatermarkStrokeOutline = EnableWatermarkStrokeOutline;
            }

            var galleryItemDetails = EvaluationContext.GetHotData(HotDataType.GalleryMeta) as Dictionary<string, GalleryImageData>;
            foreach (var (fileName, treeRef) in fileRefPairs)
            {
                EvaluationContext.InitHotData(treeRef.GetNameLast());
                if (galleryItemDetails.HasValues() && galleryItemDetails.ContainsKey(fileName))
                {
                    EvaluationContext.SetHotData(HotDataType.ImgDate, galleryItemDetails[fileName].ImageDate);
                    EvaluationContext.SetHotData(HotDataType.GeoPosition, galleryItemDetails[fileName].GeoData);
                }

                Parent.FormController.FormDef.TriggerTriggerables(treeRef);

                if (ShouldApplyWatermark)
                {
                    //both template and formula can use hot data
                    watermarker.TextFn = () =>
                    {
                        try
                        {
                            var template = Model.FormElement.GetAttributeValue("templateValue");
                            if (template.HasValue())
                            {
                                return Model.EvalText(template, treeRef, false);
                            }

                            var formula = Model.FormElement.GetAttributeValue("formulaValue");
                            if (formula.HasValue())
                            {
                                return Model.EvalFormula(formula, treeRef);
                            }
                        }
                        catch (XPathException ex)
                        {
                            Parent.ShowAlert(ex.Message);
                        }

                        return string.Empty;
                    };

                    watermarker.ApplyToFile(GetFilePath(fileName.GetMediaFileName()));
                }
            }

            watermarker?.ClearInstance();
        }

        /// <summary>
        /// Truncates the caller's list in place to the open slots (at most 6), moves each file into
        /// the data directory under a timestamp name and returns the new names, or null for an
        /// empty list.
        /// </summary>
        public List<string> ProcessMediaFiles(List<string> filePaths)
        {
            if (!filePaths.HasValues())
            {
                return null;
            }

            var slots = Math.Min(MAX_IMAGES, _openImageSlots);
            if (filePaths.Count > slots)
            {
                filePaths.RemoveRange(slots, filePaths.Count - slots);
            }

            // Names start from the capture time stored as ImgDate hot data, or the current time,
            // plus one second per file, so a batch gets distinct names; ImgDate 10:00:00 gives
            // 10:00:01, 10:00:02 and so on in yyMMddHHmmssffffff form.
            var timestamp = CoreTime.Now;
            if (EvaluationContext.HasHotData(HotDataType.ImgDate))
            {
                timestamp = (DateTime)EvaluationContext.GetHotData(HotDataType.ImgDate);
            }

            var galleryItemDetails = EvaluationContext.GetHotData(HotDataType.GalleryMeta) as Dictionary<string, GalleryImageData>;
            var savedFileNames = new List<string>();
            foreach (var newFile in filePaths)
            {
                timestamp = timestamp.AddSeconds(1);
                var newFileName = SetFile(newFile, timestamp.ToString("yyMMddHHmmssffffff"));
                // Gallery metadata keyed by the source path is re-keyed to the new name so later
                // lookups by the saved name find it.
                if (galleryItemDetails != null && galleryItemDetails.ContainsKey(newFile))
                {
                    galleryItemDetails[newFileName] = galleryItemDetails[newFile];
                    galleryItemDetails.Remove(newFile);
                }

                savedFileNames.Add(newFileName);
            }

            // Clears the pending state and refreshes the choose button once the files are in
            // place.
            IsWaitingForData = false;
            _isCapture = false;
            VView.ChooseBtn.UpdateUI();
            return savedFileNames;
        }

        /// <summary>
        /// Moves the file by copying and then deleting it, keeping its extension; with includeGeo
        /// and GPS found in the image, the returned name gets "|" plus the GPS data string, which
        /// GetFilePath strips again.
        /// </summary>
        private string SetFile(string filePath, string destFileName)
        {
            if (!filePath.HasValue())
            {
                return string.Empty;
            }

            var extension = Path.GetExtension(filePath);
            var newFileName = destFileName + extension;
            var newFile = Path.Combine(Parent.FormEntry.DataDirectory, newFileName);
            AppConfig.FileSystem.FileCopy(filePath, newFile);
            AppConfig.FileSystem.FileDelete(filePath);
            // Only camera captures with gallerySave set are copied to the device gallery.
            if (_isCapture && CopyToGallery)
            {
                VirtualUI.D.CopyToGallery(Parent.Context, newFile);
            }

            if (!IncludeGeo)
            {
                return newFileName;
            }

            var gps = AppConfig.Geo.GetGpsDataFromImage(newFile);
            if (gps == null)
            {
                return newFileName;
            }

            var data = gps.ToDataString();
            return newFileName + "|" + data;
        }

        /// <summary>
        /// -1 or null means unlimited; otherwise there must be fewer repeats than repeatMax.
        /// </summary>
        private bool ValidateRepeatMax() => RepeatMax == null || RepeatMax.Value == -1 || RepeatMax.Value > RepeatCount;

        public void ChooseTapped()
        {
            if (!ValidateRepeatMax())
            {
                Parent.ShowAlert(VirtualUI.T.RepeatLimitHit);
                return;
            }

            _isCapture = false;
            IsWaitingForData = true;

            // With 6 or more open slots, the unlimited case included, the user is told the
            // per-pick maximum and the picker opens at once; with fewer, a dialog states the
            // remaining count and opens the picker when dismissed.
            if (_openImageSlots >= MAX_IMAGES)
            {
                Parent.ShowAlert(string.Format(VirtualUI.T.GalleryMaxImages, MAX_IMAGES));
                AppConfig.Navigation.Navigate(AppView.ExtImageMultiSelect, new object[] { }, (success) =>
                {
                    if (!success)
                    {
                        Parent.ShowAlert(VirtualUI.T.CouldNotCaptureImage);
                        IsWaitingForData = false;
                    }
                });
                return;
            }

            var page = Parent.Page;
            page.Dialog.Title = VirtualUI.T.PleaseNote;
            page.Dialog.Message = string.Format(VirtualUI.T.GalleryImagesLeft, _openImageSlots);
            page.Dialog.Option1 = VirtualUI.T.Ok;
            page.Dialog.Option2 = null;
            page.Dialog.Option3 = null;
            // Any option opens the picker, though only Ok is offered.
            page.Dialog.OptionSelected = (option) =>
            {
                AppConfig.Navigation.Navigate(AppView.ExtImageMultiSelect, new object[] { }, (success) =>
                {
                    // A failed navigation clears the pending flag so the widget does not stay
                    // waiting.
                    if (!success)
                    {
                        Parent.ShowAlert(VirtualUI.T.CouldNotCaptureImage);
                        IsWaitingForData = false;
                    }
                });
            };
            page.Dialog.Show();
        }

        public void CaptureTapped()
        {
            if (!ValidateRepeatMax())
            {
                Parent.ShowAlert(VirtualUI.T.RepeatLimitHit);
                return;
            }

            IsWaitingForData = true;
            _isCapture = true;

            var args = new List<object>();
            // With includeGeo the capture is refused when GPS is unavailable; otherwise location
            // capture starts before the camera opens, using the accuracy attribute and the
            // fast-acquisition flag.
            if (IncludeGeo)
            {
                if (!AppConfig.Geo.HasGPS)
                {
                    Parent.ShowAlert(VirtualUI.T.EnableGPS);
                    IsWaitingForData = false;
                    return;
                }

                AppConfig.Geo.CaptureLocation(null, 30, GeoAccuracy, !FastAcquisition, true, FastAcquisition);
            }

            try
            {
                var folder = AppConfig.TempImageCapturePath;
                args.AddRange(new object[] { folder, IncludeGeo });
                // Hot data for this prompt starts with the capture time, which ProcessMediaFiles
                // later uses as the base for file names.
                EvaluationContext.InitHotData(Model.DataName);
                EvaluationContext.SetHotData(HotDataType.ImgDate, CoreTime.Now);
                AppConfig.Navigation.Navigate(AppView.ExtImageCapture, args.ToArray());
            }
            catch (XPathException ex)
            {
                // Any failure stops the location capture started above and clears the pending
                // flag; XPath errors show their own message, while other errors are logged and get
                // a generic alert.
                AppConfig.Geo.RaiseLocationCapturedAndStop();
                Parent.ShowAlert(ex.Message);
                IsWaitingForData = false;
            }
            catch (Exception ex)
            {
                AppConfig.Geo.RaiseLocationCapturedAndStop();
                AppConfig.Logger.Error(ex);
                Parent.ShowAlert(VirtualUI.T.CouldNotCaptureImage);
                IsWaitingForData = false;
            }
        }

        public static bool IsDisplayColumn(QuestionDef q)
        {
            if (q == null || q.Attributes.ContainsKey("noDisplay"))
            {
                return false;
            }

            // Accepts input, select and image-choose controls or the gallery appearance, but never
            // columns marked noDisplay or with action or datasource appearances.
            if (q.ControlType != Constants.CONTROL_INPUT &&
                q.ControlType != Constants.CONTROL_SELECT_ONE &&
                q.ControlType != Constants.CONTROL_SELECT_MULTI &&
                q.AppearanceAttr != "gallery" &&
                q.ControlType != Constants.CONTROL_IMAGE_CHOOSE)
            {
                return false;
            }

            // A null appearance passes; otherwise it must contain neither "action" nor
            // "datasource" as a substring, so "gallery" passes.
            return q.AppearanceAttr == null || (!q.AppearanceAttr.Contains("action")
                                                && !q.AppearanceAttr.Contains("datasource"));
        }

        /// <summary>
        /// Appends, in order, the ordinal of each display-eligible question under the repeat's
        /// first child, up to 7; only eligible questions advance the counter, so eligible,
        /// action-appearance, eligible gives [0, 1]; Initialise calls it once.
        /// </summary>
        private void RefreshDisplayColumns()
        {
            var repeatGroup = Parent.FormController.FormDef.GetChild(Model.TableIndex) as GroupDef;
            var elements = repeatGroup.Children[0].Children;
            var index = 0;
            foreach (var child in elements)
            {
                var q = child as QuestionDef;
                if (!IsDisplayColumn(q))
                {
                    continue;
                }

                if (++index > MAX_IMAGES + 1)
                {
                    break;
                }

                DisplayColumnIndexes.Add(index - 1);
            }
        }

        private void FetchInternalRows(bool resetSearch = false)
        {
            // RepeatIndex is the row's position in the fetched list and becomes _info.RowIdx when
            // its thumbnail is tapped.
            SourceRows = Parent.GetRowsForTable(Model.TableIndex, MAX_IMAGES + 1, true)
                .Select((r, i) => new GalleryRow
                {
                    RepeatIndex = i,
                    DisplayRow = new RowData
                    {
                        Data = r
                    }
                }).ToList();
            // Every fetch is followed by a refilter; a reset also clears the search text.
            ApplySearch(resetSearch);
        }

        private void ApplySearch(bool reset = false)
        {
            // Without paging all rows pass through and the page is reset.
            if (!PagingAndSearchEnabled)
            {
                SearchedRows = SourceRows;
                ApplyPaging(true);
                return;
            }

            // A repeated non-empty term is skipped; an empty term is always reapplied so the
            // remembered search can be restored.
            if (!reset && Search.FastEqualsIgnoreCase(LastSearch) && LastSearch.HasValue())
            {
                return;
            }

            if (reset)
            {
                LastSearch = Search = string.Empty;
                _rememberedSearch = null;
            }
            // An empty term takes the search remembered from the tree element once, then drops it
            // so later clears stay empty.
            if (!Search.HasValue())
            {
                LastSearch = Search = _rememberedSearch ?? string.Empty;
                SearchedRows = SourceRows;
                _rememberedSearch = null;
            }
            LastSearch = Search;

            if (SearchRegexPattern.HasValue())
            {
                // The term is inserted without escaping, so regex characters typed by the user
                // take effect.
                var pattern = SearchRegexPattern.Replace(REGEXSEARCHTERMPARAMETER, Search ?? string.Empty);
                try
                {
                    var regex = new Regex(pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
                    SearchedRows = SourceRows.Where(r => r.DisplayRow.MatchesRegex(regex, SearchColumns)).ToList();
                }
                catch (ArgumentException)
                {
                    // An incomplete pattern, such as while still typing, falls back to plain text matching.
                    SearchedRows = SourceRows.Where(r => r.DisplayRow.MatchesText(Search, SearchColumns)).ToList();
                }
            }
            else
            {
                SearchedRows = SourceRows.Where(r => r.DisplayRow.MatchesText(Search, SearchColumns)).ToList();
            }
            // Stores the term on the tree element, or null when empty, so Initialise can restore
            // it.
            Model.mTreeElement.SetAttribute(null, "Search", Search.HasValue() ? Search : null);
            // Paging is always reset here, so a new search starts at the remembered page or at the
            // first page.
            ApplyPaging(true);
        }

        private void ApplyPaging(bool reset = false)
        {
            if (reset)
            {
                // The remembered page is used once and cleared below; clamping keeps it in range,
                // so a remembered page 3 with only two pages lands on page 1.
                CurrentPage = _rememberedPage ?? FirstPage;
            }

            // Without paging the whole search result is drawn.
            PagedRows = PagingAndSearchEnabled
                ? SearchedRows.Skip(PagingRowOffset).Take(PageSize).ToList()
                : SearchedRows;
            _rememberedPage = null;
            Model.mTreeElement.SetAttribute(null, "CurrentPage", CurrentPage.ToString());
            UpdateTableUI();
        }

        public override void Dispose()
        {
            // Releases the scheduler before base disposal and nulls it so the search box handler
            // skips scheduling afterwards.
            _searchFilterScheduler?.Dispose();
            _searchFilterScheduler = null;
            base.Dispose();
        }

        /// <summary>
        /// Rebuilds the view in groups of 3 items, each a thumbnail row followed by a caption row;
        /// it tries PageSize / 3 + 1 groups, e.g. 3 for page size 6, and stops at the first empty
        /// group.
        /// </summary>
        private void UpdateTableUI()
        {
            VView.Rows.Clear();
            for (var i = 0; i <= PageSize / ImagesPerRow; i++)
            {
                var rows = PagedRows.Skip(i * ImagesPerRow).Take(ImagesPerRow);
                if (!rows.Any())
                {
                    break;
                }
                
                var dvRow = new VLayout
                {
                    Flex =
                    {
                        Width = 1f,
                        Margin = 10.Top(),
                        AlignItems = FlexAlign.Center,
                        Justify = FlexAlign.SpaceEvenly
                    }
                };
                var drRow = new VLayout
                {
                    Flex =
                    {
                        Width = 1f,
                        Margin = 10.Bottom(),
                        Justify = FlexAlign.SpaceEvenly
                    }
                };

                foreach (var row in rows)
                {
                    // TakeWhile stops at the first column not in DisplayColumnIndexes, then the
                    // count is capped at 4 on phones or 7 on tablets; the first value is the image
                    // file name and the rest become caption lines.
                    var data = row.DisplayRow.Data.TakeWhile((d, index) => DisplayColumnIndexes.Contains(index)).Take(MaxDisplayColumns);
                    var sdVImage = new VImage
                    {
                        Flex =
                        {
                            WidthFn = () => ImageSize,
                            MinHeight = 20f
                        },
                        Path = GetFilePath(data.First()),
                        Tapped = () =>
                        {
                            // Tapping either the image or its caption opens the repeat row at this
                            // item's index.
                            _info.RowIdx = row.RepeatIndex;
                            Parent.JumpToTable(_info, TransitionAnimation.Right);
                        }
                    };
                    dvRow.Add(sdVImage);
                    var sdVLabel = new VLabel
                    {
                        Flex =
                        {
                            WidthFn = () => ImageSize,
                        },
                        Text = data.Skip(1).Join("\n") ?? string.Empty,
                        FontColor = VirtualUI.S.Color_TextDark,
                        FontSize = ColumnTextSize,
                        Tapped = () =>
                        {
                            _info.RowIdx = row.RepeatIndex;
                            Parent.JumpToTable(_info, TransitionAnimation.Right);
                        }
                    };
                    drRow.Add(sdVLabel);
                }

                VView.Rows.AddRange(new List<VVisualElement> {dvRow, drRow});
            }
            VView.UpdateUI();
        }

        /// <summary>
        /// Pairs a fetched row's data with its index in the fetched list.
        /// </summary>
        private class GalleryRow
        {
            public RowData DisplayRow { get; set; }
            public int RepeatIndex { get; set; } = -1;
        }
    }
}

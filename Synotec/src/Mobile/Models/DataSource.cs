/*
 * Describes a tabular data source and stores it through the SQLite and LiteDB attributes, keeping
 * headers and sort order as JSV strings that are parsed lazily. Row data lives on disk as one JSV
 * file per column, called a shard here. ShardRowsToDisk writes the shards and LoadRowsFromShards
 * reads them back, through a static cache keyed by Id that every instance with that Id shares.
 * Full or incremental rows from a download (FromDownload then FromDownloadRows) or a hosted
 * connector (FromHostedConnector) are merged in memory, every column shard is rewritten, and the
 * cache entry for that Id is dropped. Display helpers pick which columns a row shows and evaluate
 * each header's display rules for styles and colours. A shard read that fails twice queues a
 * redownload and surfaces an ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Synotec.Common;
using Synotec.Common.ServiceModel;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Firebase;
using Synotec.Mobile.Utils;
using Synotec.Mobile.Workers;
using LiteDB;
using NRosa.Core.Model;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Instance;
using SQLite;
using ServiceStack.Text;

namespace Synotec.Mobile.Models
{
    public class DataSource : IDataSource
    {
        /// <summary>
        /// Cached parse of HeadersJsv, or the list given to SetHeaderConfigs; once set, later
        /// changes to HeadersJsv are not seen by this instance.
        /// </summary>
        private List<HeaderConfig> _headers;
        private List<RowSortOrder> _sortOrders;
        /// <summary>
        /// Rows last produced by LoadRows or the Rows getter; after a filtered or partial LoadRows
        /// this holds only those rows, with unloaded cells left as empty strings.
        /// </summary>
        private List<RowData> _rows;
        /// <summary>
        /// Built once from all columns and used to merge incremental changes; its Remove and Add
        /// calls match entries through RowData's own equality.
        /// </summary>
        private HashSet<RowData> _hashRows;

        /// <summary>
        /// Id is the key in both stores, the key of the static lock and row-cache dictionaries, and
        /// part of every shard and filters file name.
        /// </summary>
        [PrimaryKey, BsonId]
        public Guid Id { get; set; }

        public int ProviderId { get; set; }

        public string Name { get; set; }

        public string ExternalId { get; set; }

        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// JSV text of the header list; Headers parses it on first access, treating null as an
        /// empty list.
        /// </summary>
        public string HeadersJsv { get; set; }

        public InteractionType Interaction { get; set; }

        public string InteractTarget { get; set; }

        /// <summary>
        /// GetDefaultDisplayColumns treats -1 as no interact column, and GetInteractionForRow falls
        /// back to column 0 when this is 0 or less or past the row's width.
        /// </summary>
        public int InteractColumn { get; set; }

        public string SortOrderJsv { get; set; }

        public DataSourceConnectorType ConnectorType { get; set; }

        public string ConnectorConfig { get; set; }

        /// <summary>
        /// FromDownload sets this to empty when the hosted connector's target URL changes.
        /// </summary>
        public string ConnectorLastUpdated { get; set; }

        /// <summary>
        /// Set from the length of shard 0 in FromDownloadRows, or from the row count in
        /// ShardRowsToDisk; Create resets it to 0.
        /// </summary>
        public int RowCount { get; set; }

        /// <summary>
        /// ReDownload sets this to empty, and FromDownload treats an app-type source with an empty
        /// ETag as new and inserts it.
        /// </summary>
        public string ETag { get; set; }

        public override string ToString()
        {
            return Name;
        }

        [Ignore, BsonIgnore]
        public List<HeaderConfig> Headers
        {
            get
            {
                if (_headers == null)
                {
                    _headers = TypeSerializer.DeserializeFromString<List<HeaderConfig>>(HeadersJsv ?? "[]");
                }

                return _headers;
            }
        }

        public List<HeaderConfig> GetHeaderConfigs()
        {
            return Headers;
        }

        /// <summary>
        /// Replaces only the in-memory list: HeadersJsv is untouched, so Update does not persist
        /// these headers, and the display-position memo and default title index are not reset.
        /// </summary>
        public void SetHeaderConfigs(List<HeaderConfig> headers)
        {
            _headers = headers;
        }

        /// <summary>
        /// Same lazy pattern as Headers: SortOrderJsv is parsed once, with null giving an empty
        /// list, and the result is kept for the instance's lifetime.
        /// </summary>
        [Ignore, BsonIgnore]
        public List<RowSortOrder> SortOrder
        {
            get
            {
                if (_sortOrders == null)
                {
                    _sortOrders = TypeSerializer.DeserializeFromString<List<RowSortOrder>>(SortOrderJsv ?? "[]");
                }

                return _sortOrders;
            }
        }

        /// <summary>
        /// A connector counts only when its type is set and its config text is non-empty; a type
        /// without config returns false.
        /// </summary>
        public bool HasConnector()
        {
            return ConnectorType != DataSourceConnectorType.None && !string.IsNullOrEmpty(ConnectorConfig);
        }

        /// <summary>
        /// A single-file path that Delete removes; row data itself is read and written through
        /// ColFilePath.
        /// </summary>
        [Ignore, BsonIgnore]
        public string DataSourceJsvPath => Path.Combine(AppConfig.DataSourcesPath, Id.ToString() + ".jsv");

        #region NEW STUFF
        /// <summary>
        /// One lock object per data source Id, shared by all instances with that Id; entries are
        /// added on demand and not removed here.
        /// </summary>
        private static Dictionary<Guid, object> _lockObjs = new Dictionary<Guid, object>();
        /// <summary>
        /// Records which column indexes have been filled into Rows; cells of columns not listed are
        /// still the empty strings they were created with.
        /// </summary>
        private class DataSourceRowCache
        {
            public List<int> ColumnsLoaded { get; set; }

            public List<RowData> Rows { get; set; }
        }
        /// <summary>
        /// Static across instances, so a load by one DataSource object serves later objects with
        /// the same Id; access is guarded by lock(_rowCache).
        /// </summary>
        private static Dictionary<Guid, DataSourceRowCache> _rowCache = new Dictionary<Guid, DataSourceRowCache>();

        /// <summary>
        /// A fresh list of 0 to Headers.Count - 1 on each access; for example, three headers give
        /// [0, 1, 2] and no headers give an empty list.
        /// </summary>
        [Ignore, BsonIgnore]
        public List<int> AllColumnIndexes
        {
            get
            {
                List<int> res = new List<int>();
                for (int i = 0; i < Headers.Count; i++)
                {
                    res.Add(i);
                }
                return res;
            }
        }

        [Ignore, BsonIgnore]
        public List<int> LoadedColumnIndexes { get; set; }

        /// <summary>
        /// The column index is appended straight after the Guid text, so for column 12 the file is
        /// "&lt;Id&gt;12.jsv" under DataSourcesPath.
        /// </summary>
        public string ColFilePath(int colIdx)
        {
            return Path.Combine(AppConfig.DataSourcesPath, Id.ToString() + colIdx.ToString() + ".jsv");
        }

        /// <summary>
        /// The lookup is locked, so two threads calling this for a new Id at the same time get
        /// the same object.
        /// </summary>
        public object GetLockObj()
        {
            // Entries are never removed, so the same object keeps serving this Id for the whole
            // process.
            lock (_lockObjs)
            {
                if (!_lockObjs.ContainsKey(Id))
                {
                    _lockObjs.Add(Id, new object());
                }

                return _lockObjs[Id];
            }
        }

        /// <summary>
        /// With four headers, 3 returns 3, while 4, -1 and null all return -1.
        /// </summary>
        public int GetColumnIndexIfInRange(int? tryIndex)
        {
            if (tryIndex.HasValue && tryIndex.Value >= 0 && tryIndex.Value < Headers.Count)
            {
                return tryIndex.Value;
            }

            return -1;
        }

        /// <summary>
        /// On first access this loads every column; once LoadRows has run, it returns that call's
        /// rows, which may be filtered, sorted or partial.
        /// </summary>
        [Ignore, BsonIgnore]
        public List<RowData> Rows
        {
            get
            {
                if (_rows == null)
                {
                    _rows = LoadRowsFromShards(AllColumnIndexes);
                }

                return _rows;
            }
        }

        /// <summary>
        /// Reads all columns through the shard cache once, then keeps the set; later shard writes
        /// do not refresh it.
        /// </summary>
        [Ignore, BsonIgnore]
        public HashSet<RowData> HashRows
        {
            get
            {
                if (_hashRows == null)
                {
                    var rows = LoadRowsFromShards(AllColumnIndexes);
                    _hashRows = new HashSet<RowData>();
                    foreach (var item in rows)
                    {
                        _hashRows.Add(item);
                    }
                }

                return _hashRows;
            }
        }
        #endregion // NEW STUFF

        /// <summary>
        /// Column 0 is always first. Then come the interact column, one column per display position
        /// that has a header, and each sort column. For example, interact column 3, a Title header
        /// at 2 and a sort on column 3 give [0, 3, 2].
        /// </summary>
        public List<int> GetDefaultDisplayColumns()
        {
            var usedColumns = new List<int> { 0 };

            //Add interact column if interact type is set
            if (Interaction != InteractionType.None && InteractColumn != -1)
            {
                usedColumns.AddIfNotExists(InteractColumn);
            }

            //Add all display header columns
            foreach (RowDisplayPosition displayAt in Enum.GetValues(typeof(RowDisplayPosition)))
            {
                if (displayAt != RowDisplayPosition.None)
                {
                    var header = GetHeaderForDisplayAt(displayAt);
                    if (header != null)
                    {
                        // IndexOf returns -1 if the memoised header object is no longer in
                        // Headers, and -1 would then be added as a column.
                        int headerIdx = Headers.IndexOf(header);
                        usedColumns.AddIfNotExists(headerIdx);
                    }
                }
            }

            //Add sort order columns
            if (SortOrder != null && SortOrder.Count > 0)
            {
                // Sort entries with Header -1 are skipped so they do not add an index.
                foreach (var order in SortOrder.Where(r => r.Header > -1))
                {
                    usedColumns.AddIfNotExists(order.Header);
                }
            }

            return usedColumns;
        }

        /// <summary>
        /// Adds to the caller's usedCols list in place. Column 0, every column with display rules,
        /// and each filter's own and referenced columns are appended before the shards are read.
        /// </summary>
        public void LoadRows(List<int> usedCols, bool applySortOrderIfAny = false, List<RowFormula> filters = null)
        {
            if (usedCols == null)
            {
                usedCols = GetDefaultDisplayColumns();
            }

            // Column 0 is always loaded; filtering, removal and interaction all work from it.
            usedCols.AddIfNotExists(0);

            //Add display rules columns
            for (int i = 0; i < Headers.Count; i++)
            {
                var displayRules = Headers[i].DisplayRules;
                if (displayRules != null && displayRules.Count > 0)
                {
                    usedCols.AddIfNotExists(i);
                }
            }

            if (filters != null)
            {
                foreach (var filter in filters)
                {
                    // A filter's own column is added if missing, along with its referenced
                    // row-variable columns.
                    if (!usedCols.Exists(c => c == filter.Header))
                    {
                        usedCols.AddIfNotExists(filter.Header);
                    }

                    //Add referenced TV columns
                    if (filter.FormulaRowVars != null)
                    {
                        foreach (var tvHeaderIdx in filter.FormulaRowVars.Keys)
                        {
                            usedCols.AddIfNotExists(tvHeaderIdx);
                        }
                    }

                    
                }
            }

            // Replaces _rows outright, so Rows and HashRows views built from earlier loads are no
            // longer the same data.
            _rows = LoadRowsFromShards(usedCols);
            if (filters != null)
            {
                try
                {
                    // Only app-type sources pass a date format; for others GetDateFormat returns
                    // null.
                    _rows = _rows.FilterAndDistinct(filters, Headers, dateFormat: GetDateFormat());
                }
                catch (Exception e)
                {
                    // Any failure during filtering reaches callers as DataSourceFilterException,
                    // with the original exception inside it.
                    throw new DataSourceFilterException(e.Message, e);
                }
            }
            
            if (applySortOrderIfAny)
            {
                // Sorts _rows in place after filtering, so sort columns must be among the loaded
                // ones, which GetDefaultDisplayColumns ensures when usedCols was null.
                _rows.FastSort(Headers, SortOrder);
            }
        }

        [Ignore, BsonIgnore]
        public List<SelectChoice> Choices { get; private set; }

        /// <summary>
        /// Loads the given columns sorted but unfiltered, then numbers each choice by its position
        /// in the sorted list; FilterChoices works on this list.
        /// </summary>
        public void LoadChoices(List<int> columns)
        {
            LoadRows(columns, true);

            Choices = new List<SelectChoice>();

            for (int i = 0; i < Rows.Count; i++)
            {
                var row = Rows[i];
                Choices.Add(new SelectChoice { Data = row.Data, Index = i });
            }
        }

        public List<SelectChoice> FilterChoices(List<RowFormula> filters, List<string> alwaysShowValues, int valueColumn, HashSet<string> previousAnswersToFilter = null)
        {
            // Choices stays null until LoadChoices has run.
            return Choices.FilterAndDistinct(filters, Headers, alwaysShowValues, valueColumn, previousAnswersToFilter);
        }

        /// <summary>
        /// Memo from display position to header. It also stores null results, so a position with no
        /// header is searched only once, and it is not cleared when the headers change.
        /// </summary>
        private Dictionary<RowDisplayPosition, HeaderConfig> _headerDisplayAts;
        public HeaderConfig GetHeaderForDisplayAt(RowDisplayPosition displayAt)
        {
            if (_headerDisplayAts == null)
            {
                _headerDisplayAts = new Dictionary<RowDisplayPosition, HeaderConfig>();
            }

            if (!_headerDisplayAts.ContainsKey(displayAt))
            {
                var res = Headers.FirstOrDefault(h => h.DisplayAt == displayAt);
                _headerDisplayAts.Add(displayAt, res);
            }

            return _headerDisplayAts[displayAt];
        }

        public string GetTextForDisplayAt(RowData item, RowDisplayPosition displayAt)
        {
            // Unless the row asks for the data source's display column, the Title comes from the
            // row's own DisplayColumn.
            if (displayAt == RowDisplayPosition.Title && !item.UseDSDisplayCol)
            {
                return item.CellString(item.DisplayColumn);
            }
            else if (GetHeaderForDisplayAt(displayAt) != null)
            {
                // The earlier GetHeaderForDisplayAt call fills the memo entry this line reads.
                return item.CellString(Headers.IndexOf(_headerDisplayAts[displayAt]));
            }

            return null;
        }

        /// <summary>
        /// Does not use the memo; gives -1 when no header has this position.
        /// </summary>
        public int GetHeaderIndexForDisplayAt(RowDisplayPosition displayAt)
        {
            var displayHeader = Headers.Where(h => h.DisplayAt == displayAt).FirstOrDefault();
            return Headers.IndexOf(displayHeader);
        }

        /// <summary>
        /// One evaluation context per instance, shared by GetStyleForRow, GetColourForRow and
        /// AutoDownloadImages; each call clears its variables and sets "this" to the current cell.
        /// </summary>
        private EvaluationContext _evalContext;
        /// <summary>
        /// Index of the column being read when a shard load failed; it goes into the error message
        /// from LoadRowsFromShards.
        /// </summary>
        private int _lastColLoaded;

        private EvaluationContext EvalContext
        {
            get
            {
                if (_evalContext == null)
                {
                    _evalContext = new EvaluationContext();
                }

                return _evalContext;
            }
        }
        /// <summary>
        /// Rules are tried in order and the first true condition's style wins. A disabled call, an
        /// out-of-range index or a header without rules returns defaultStyle.
        /// </summary>
        public ScreenDesignFontStyle GetStyleForRow(RowData item, int headerIdx, ScreenDesignFontStyle defaultStyle = null, bool disableStyling = false)
        {
            if (disableStyling)
            {
                return defaultStyle;
            }

            if (headerIdx < 0 || headerIdx >= Headers.Count)
            {
                return defaultStyle;
            }

            var header = Headers[headerIdx];

            if (header.DisplayRules == null || header.DisplayRules.Count == 0)
            {
                return defaultStyle;
            }

            EvalContext.SetVariables(null);
            EvalContext.SetVariable("this", item.CellString(headerIdx) ?? string.Empty);

            // A condition that matches RegexThis is compiled as a RowFormula and tested against
            // the whole row, so it can read other columns. Any other condition is evaluated as an
            // expression whose only variable is "this".
            var regex = FormulaUtils.RegexThis;
            foreach (var rule in header.DisplayRules)
            {
                if (!string.IsNullOrWhiteSpace(rule.Condition) && regex.Match(rule.Condition).Success)
                {
                    // The formula is rebuilt and prepared on each call, for every matching rule.
                    var testFormula = new RowFormula(rule.Condition, FormulaPlaceholderType.This, Headers);
                    testFormula.Prepare();
                    var isTrue = testFormula.IsTrueForFormula(item, Headers, null);
                    if (isTrue)
                    {
                        return rule.Style;
                    }
                }
                else if (FormulaUtils.EvalExpressionBool(EvalContext, rule.Condition, false, null))
                {
                    return rule.Style;
                }
            }

            return defaultStyle;
        }

        /// <summary>
        /// Only the expression path is used here, with the first matching rule's colour returned.
        /// Conditions that GetStyleForRow would route through RowFormula are evaluated with just
        /// "this" set.
        /// </summary>
        public string GetColourForRow(RowData item, int headerIdx, string defaultColor)
        {
            if (headerIdx < 0 || headerIdx >= Headers.Count)
            {
                return defaultColor;
            }

            var header = Headers[headerIdx];

            if (header.DisplayRules == null || header.DisplayRules.Count == 0)
            {
                return defaultColor;
            }

            EvalContext.SetVariables(null);
            EvalContext.SetVariable("this", item.CellString(headerIdx) ?? string.Empty);

            foreach (var rule in header.DisplayRules)
            {
                if (FormulaUtils.EvalExpressionBool(EvalContext, rule.Condition, false, null))
                {
                    return rule.Style.Color;
                }
            }

            return defaultColor;
        }

        /// <summary>
        /// Adds to the given list in place, or to a new one. For each rule that matches RegexThis,
        /// it adds the column indexes listed in FormulaRowVars.
        /// </summary>
        public List<int> GetDisplayRuleBinds(List<int> usedCols = null)
        {
            List<int> res = usedCols ?? new List<int>();

            var headersUsingRules = Headers.Where(h => h.DisplayRules != null);
            foreach (var header in headersUsingRules)
            {
                foreach (var rule in header.DisplayRules)
                {
                    if (!string.IsNullOrWhiteSpace(rule.Condition) && FormulaUtils.RegexThis.Match(rule.Condition).Success)
                    {
                        var testFormula = new RowFormula(rule.Condition, FormulaPlaceholderType.This, Headers);
                        foreach (var bindIdx in testFormula.FormulaRowVars.Keys)
                        {
                            res.AddIfNotExists(bindIdx);
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// -1 means not yet resolved; once set, the index is kept even if headers change.
        /// </summary>
        private int _defaultTitleIdx = -1;

        public string GetDefaultTitleText(RowData item)
        {
            if (_defaultTitleIdx < 0)
            {
                var defaultTitle = GetHeaderForDisplayAt(RowDisplayPosition.Title);
                if (defaultTitle == null)
                {
                    defaultTitle = GetHeaderForDisplayAt(RowDisplayPosition.TitleRight);
                }

                if (defaultTitle != null)
                {
                    _defaultTitleIdx = Headers.IndexOf(defaultTitle);
                }
                else
                {
                    // With neither a Title nor a TitleRight header, column 1 is used as the title.
                    _defaultTitleIdx = 1;
                }
            }

            return item.CellString(_defaultTitleIdx);
        }

        public ScreenDesignInteraction GetInteractionForRow(RowData row)
        {
            // Column 0 is used when InteractColumn is 0 or less, or beyond the row's width.
            var interactValue = row.Data[0];
            // For example, with InteractColumn 4 and a row of 3 cells, the value comes from cell
            // 0.
            if (InteractColumn > 0 && row.Data.Count > InteractColumn)
            {
                interactValue = row.Data[InteractColumn];
            }

            return new ScreenDesignInteraction
            {
                InteractionType = Interaction,
                InteractScreen = InteractTarget,
                InteractValue = interactValue
            };
        }

        /// <summary>
        /// The database comes first. If no record is stored, a reserved app-type id is built by the
        /// factory, and any other id gives null.
        /// </summary>
        public static DataSource Get(Guid id)
        {
            DataSource res = null;
            using (var db = DbHelper.GetConnection())
            {
                res = db.Get<DataSource>(id);
            }
            
            if (res != null)
            {
                return res;
            }

            if (AppDataSource.IsAppType(id))
            {
                return AppDataSourceFactory.GetForId(id);
            }

            return null;
        }

        /// <summary>
        /// Same lookup order as Get, matched on ExternalId; the first stored match is returned.
        /// </summary>
        public static DataSource GetByExternalId(string externalId)
        {
            DataSource res = null;
            using (var db = DbHelper.GetConnection())
            {
                res = db.Collection<DataSource>().Find(r => r.ExternalId == externalId).FirstOrDefault();
            }
            
            if (res != null)
            {
                return res;
            }

            if (AppDataSource.IsAppType(externalId))
            {
                return AppDataSourceFactory.GetForExternalId(externalId);
            }

            return null;
        }

        /// <summary>
        /// Stored sources, plus the drafts, history and open-tasks app sources when they are not
        /// already stored.
        /// </summary>
        public static List<DataSource> GetAll()
        {
            var res = new List<DataSource>();
            using (var db = DbHelper.GetConnection())
            {
                res.AddRange(db.Collection<DataSource>().FindAll().ToList());
            }

            if (!res.Any(ds => ds.Id == AppDataSource.ENTRY_DRAFTS))
            {
                res.Add(DataSource.Get(AppDataSource.ENTRY_DRAFTS));
            }

            if (!res.Any(ds => ds.Id == AppDataSource.ENTRY_HISTORY))
            {
                res.Add(DataSource.Get(AppDataSource.ENTRY_HISTORY));
            }

            if (!res.Any(ds => ds.Id == AppDataSource.TASKS_OPEN))
            {
                res.Add(DataSource.Get(AppDataSource.TASKS_OPEN));
            }

            return res;
        }

        /// <summary>
        /// Resets RowCount before the insert; rows are written separately through ShardRowsToDisk
        /// or FromDownloadRows.
        /// </summary>
        public void Create()
        {
            RowCount = 0;

            using (var db = DbHelper.GetConnection())
            {
                db.Insert(this);
            }
            
        }

        public void Update()
        {
            using (var db = DbHelper.GetConnection())
            {
                db.Update(this);
            }

        }

        /// <summary>
        /// Returns false if any screen lists this Id in its DataSourceIds, and true when there are
        /// no screens or none refers to it.
        /// </summary>
        public bool CanDelete()
        {
            using (var db = DbHelper.GetConnection())
            {
                var screens = Screen.GetAll<Screen>();
                if (screens == null)
                {
                    return true;
                }

                if (screens.Count(f => f.DataSourceIds != null && f.DataSourceIds.Contains(this.Id)) > 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Deletes the database record, then the single JSV file if it exists.
        /// </summary>
        public void Delete()
        {
            using (var db = DbHelper.GetConnection())
            {
                db.Delete(this);
            }

            if (AppConfig.FileSystem.FileExists(DataSourceJsvPath))
            {
                AppConfig.FileSystem.FileDelete(DataSourceJsvPath);
            }
        }

        /// <summary>
        /// Merges downloaded metadata into the stored record or a new one, and queues downloads for
        /// referenced sources. Rows are written for non-app types, and the record is then inserted
        /// or updated. Hosted-GET sources that already exist only update their metadata here.
        /// </summary>
        public static void FromDownload(DataSourceData data, DateTime lastUpdated, int priority)
        {
            var createNew = false;
            var item = Get(data.Id);
            if (item == null)
            {
                createNew = true;
                item = new DataSource { Id = data.Id, ProviderId = data.ProviderId };
            }
            else if (AppDataSource.IsAppType(item.Id) && !item.ETag.HasValue())
            {
                createNew = true;
            }

            item.ETag = data.ETag;
            item.LastUpdated = lastUpdated;
            item.Name = data.Name;
            item.ExternalId = data.ExternalId;
            item.HeadersJsv = data.HeadersJsv;
            item.SortOrderJsv = data.SortOrderJsv;
            item.Interaction = data.Interaction;
            item.InteractTarget = data.InteractTarget;
            item.InteractColumn = data.InteractColumn;
            if (item.Headers != null)
            {
                // Each header with a non-empty RefId points at another data source, which is
                // scheduled for download when it does not exist yet.
                foreach (var column in item.Headers.Where(h => h.RefId.HasValue && h.RefId.Value != Guid.Empty))
                {
                    TransferScheduler.DataSourceIfNotExists(column.RefId.Value, priority);
                }
            }

            var connectorType = DataSourceConnectorType.None;
            // The connector type arrives as text, and only an exact match with the HostedGet name
            // is kept; any other value stores None.
            if (data.ConnectorType == DataSourceConnectorType.HostedGet.ToString())
            {
                var oldUrl = HostedGetConfig.Get(item.ConnectorConfig)?.TargetUrl;
                var newUrl = HostedGetConfig.Get(data.ConnectorConfig)?.TargetUrl;

                // A change of target URL, including to or from none, sets ConnectorLastUpdated to
                // empty.
                if (!oldUrl.FastEqualsIgnoreCase(newUrl))
                {
                    item.ConnectorLastUpdated = string.Empty;
                }

                connectorType = DataSourceConnectorType.HostedGet;
            }
            item.ConnectorType = connectorType;
            item.ConnectorConfig = data.ConnectorConfig;

            if (createNew)
            {
                // Create inserts before the rows are written, so FromDownloadRows can later Update
                // the same record.
                item.Create();
            }

            // Existing hosted sources take their rows from the connector instead, so they stop
            // after the metadata update.
            if (!createNew && item.ConnectorType == DataSourceConnectorType.HostedGet)
            {
                item.Update();
                return;
            }

            if (!AppDataSource.IsAppType(item.Id))
            {
                // The per-Id lock keeps shard writes for one source from overlapping;
                // ShardRowsToDisk takes the same lock again, which Monitor allows on the same
                // thread.
                lock(item.GetLockObj())
                {
                    item.FromDownloadRows(data);
                }
            }

            if (!createNew)
            {
                item.Update();
            }
        }

        /// <summary>
        /// Chooses one of three modes. Prebuilt column shards are written as given, a full row list
        /// is split into shards, or added and deleted items are merged into HashRows and every
        /// shard rewritten. Each mode ends with the record updated.
        /// </summary>
        bool FromDownloadRows(DataSourceData data)
        {
            if (data.ShardedJsvColumns != null)
            {
                for (int i = 0; i < data.ShardedJsvColumns.Count; i++)
                {
                    // Shard i is taken to be column i, and the text is written without parsing,
                    // using the app's encryption setting.
                    var filePath = ColFilePath(i);
                    AppConfig.FileSystem.FileWriteText(filePath, data.ShardedJsvColumns[i], AppConfig.UseEncryption);
                }

                lock (_rowCache)
                {
                    _rowCache.Remove(Id);
                }

                if (data.ShardedJsvColumns.Count > 0)
                {
                    // RowCount is the number of entries in column 0; a null parse gives 0.
                    RowCount = TypeSerializer.DeserializeFromString<List<string>>(data.ShardedJsvColumns[0])?.Count ?? 0;
                }

                Update();
            }
            else if (!string.IsNullOrEmpty(data.ItemsJsv))
            {
                var rows = TypeSerializer.DeserializeFromString<List<RowData>>(data.ItemsJsv);
                ShardRowsToDisk(rows, AllColumnIndexes);
            }
            else if (!string.IsNullOrEmpty(data.NewItemsJsv) || (data.DeletedItems != null && data.DeletedItems.Count > 0))
            {
                HashSet<RowData> rows = null;
                if (!string.IsNullOrEmpty(data.NewItemsJsv))
                {
                    rows = TypeSerializer.DeserializeFromString<HashSet<RowData>>(data.NewItemsJsv);
                }

                //Empty changes
                if ((rows == null || rows.Count == 0) && (data.DeletedItems == null || data.DeletedItems.Count == 0))
                {
                    // Both the added rows and the deletions are empty, so nothing is rewritten.
                    return true;
                }

                if (data.DeletedItems != null && data.DeletedItems.Count > 0)
                {
                    //Remove deleted rows
                    foreach (var item in data.DeletedItems)
                    {
                        // Each deleted item is a single value wrapped as a one-cell row, which
                        // HashRows matches through RowData equality.
                        var deletedItem = new RowData { Data = new List<string> { item } };
                        HashRows.Remove(deletedItem);
                    }
                }

                if (rows != null && rows.Count > 0)
                {
                    //Overwrite existing rows
                    foreach (var item in rows)
                    {
                        // Remove then Add, so a row equal to an existing one replaces it instead
                        // of being ignored by the set.
                        HashRows.Remove(item);
                        HashRows.Add(item);
                    }
                }

                //Overwrite data
                ShardRowsToDisk(HashRows, AllColumnIndexes);
            }

            return true;
        }

        /// <summary>
        /// A non-empty Rows list replaces all data. Otherwise added and deleted rows are merged
        /// into HashRows and every column shard is rewritten. When neither is present nothing is
        /// written.
        /// </summary>
        public bool FromHostedConnector(HostedConnectorData data)
        {
            if (data.Rows != null && data.Rows.Count > 0)
            {
                var rows = RowsFromHostedConnectorData(data.Rows);
                ShardRowsToDisk(rows, AllColumnIndexes);
            }
            else if ((data.NewRows != null && data.NewRows.Count > 0) || (data.DeletedRows != null && data.DeletedRows.Count > 0))
            {

                if (data.DeletedRows != null && data.DeletedRows.Count > 0)
                {
                    //Remove deleted rows
                    foreach (var item in data.DeletedRows)
                    {
                        // A deleted row is matched by its first cell, and null or empty rows are
                        // skipped.
                        if (item != null && item.Count >= 1)
                        {
                            var deletedItem = new RowData { Data = new List<string> { item[0] } };
                            HashRows.Remove(deletedItem);
                        }
                    }
                }

                if (data.NewRows != null && data.NewRows.Count > 0)
                {
                    var rows = RowsFromHostedConnectorData(data.NewRows);

                    //Overwrite existing rows
                    foreach (var item in rows)
                    {
                        HashRows.Remove(item);
                        HashRows.Add(item);
                    }
                }

                //Overwrite data
                ShardRowsToDisk(HashRows, AllColumnIndexes);
            }

            return true;
        }

        /// <summary>
        /// Each row is fitted to Headers.Count cells. With three headers, ["a"] becomes ["a", "",
        /// ""] and ["a", "b", "c", "d"] becomes ["a", "b", "c"]. Null and empty rows are dropped.
        /// </summary>
        private List<RowData> RowsFromHostedConnectorData(List<List<string>> dataRows)
        {
            var rows = new List<RowData>();
            foreach (var row in dataRows)
            {
                if (row == null || row.Count == 0)
                {
                    continue;
                }
                var rowData = new RowData { Data = new List<string>(Headers.Count) };
                for (int i = 0; i < Headers.Count; i++)
                {
                    if (row.Count > i) 
                    { 
                        rowData.Data.Add(row[i]);
                    }
                    else
                    {
                        rowData.Data.Add(string.Empty);
                    }
                }
                rows.Add(rowData);
            }

            if (rows.Count == 0)
            {
                // When no usable rows remain, one placeholder row with "No data found" in every
                // column is returned, so the data is never empty.
                rows.Add(new RowData { Data = new List<string>(Headers.Count) });
                foreach (var header in Headers)
                {
                    rows[0].Data.Add("No data found");
                }
            }

            return rows;
        }

        /// <summary>
        /// Drops the cached rows for every data source in the process; later loads read the shards
        /// again.
        /// </summary>
        public static void ClearRowCache()
        {
            lock (_rowCache)
            {
                _rowCache.Clear();
            }
        }

        /// <summary>
        /// Splits rows into one list per requested column and overwrites each column's shard. It
        /// then drops the cache entry, sets RowCount to rows.Count and updates the record. App-type
        /// sources are skipped entirely.
        /// </summary>
        public void ShardRowsToDisk(ICollection<RowData> rows, List<int> columnsToSave)
        {
            if (AppDataSource.IsAppType(this.Id))
            {
                return;
            }

            // Duplicates are removed first because each column becomes a dictionary key, and Add
            // throws on a repeated key.
            var columns = columnsToSave.Distinct().ToList();

            lock (GetLockObj())
            {
                try
                {
                    var cols = new Dictionary<int, List<string>>();
                    foreach (var column in columns)
                    {
                        cols.Add(column, new List<string>());
                    }

                    foreach (var row in rows)
                    {
                        foreach (var column in columns)
                        {
                            // Rows shorter than a column get an empty string there, and null cells
                            // are stored as empty strings too.
                            if (column >= row.Data.Count)
                            {
                                cols[column].Add(string.Empty);
                            }
                            else
                            {
                                cols[column].Add(row.Data[column] ?? string.Empty);
                            }

                            // For image columns with a value, the header's download formula is
                            // checked per row, and a match requests the file.
                            if (column < row.Data.Count && row.Data[column].HasValue() && Headers[column].DataType == ItemDataType.Image && AutoDownloadImages(row, column))
                            {
                                //Auto download images
                                FileLoader.RequestFilePath(row.Data[column], null, true, false);
                            }
                        }
                    }

                    foreach (var column in columns)
                    {
                        var filePath = ColFilePath(column);
                        // FileMode.Create truncates an existing shard, so each column file holds
                        // exactly this write's values.
                        using (var fs = AppConfig.FileSystem.FileOpen(filePath, FileMode.Create))
                        using (var sw = new StreamWriter(fs))
                        {
                            TypeSerializer.SerializeToWriter(cols[column], sw);
                            sw.Close();
                            fs.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Attaches the Id and header count to the exception before rethrowing it
                    // unchanged.
                    ex.Data.Add("DS Id", this.Id);
                    ex.Data.Add("Column Count", Headers.Count);

                    throw;
                }

                // Cached rows for this Id would now be stale, so the entry is dropped inside the
                // same per-Id lock as the writes.
                lock (_rowCache)
                {
                    _rowCache.Remove(this.Id);
                }
            }

            // RowCount and Update run after the lock is released.
            RowCount = rows.Count;
            Update();
        }

        /// <summary>
        /// The caller holds lock(_rowCache). When an entry exists, each loaded column is copied
        /// into its rows in place, skipping out-of-range cells and rows. Otherwise a new entry
        /// records the rows and columns.
        /// </summary>
        private void CacheRows(List<RowData> loadedRows, List<int> loadedCols)
        {
            if (_rowCache.ContainsKey(Id))
            {
                for (var rowIdx = 0; rowIdx < _rowCache[Id].Rows.Count; rowIdx++)
                {
                    var row = _rowCache[Id].Rows[rowIdx];
                    foreach (var colIdx in loadedCols)
                    {
                        if (colIdx >= 0 && colIdx < row.Data.Count && rowIdx < loadedRows.Count)
                        {
                            row.Data[colIdx] = loadedRows[rowIdx].Data[colIdx];
                        }
                    }
                }

                return;
            }

            var cached = new DataSourceRowCache { ColumnsLoaded = loadedCols, Rows = loadedRows };
            _rowCache.Add(Id, cached);
        }

        /// <summary>
        /// Tries the shard read, and if a cache entry existed it drops it and tries once more from
        /// disk. A failure with no cache, or a second failure, queues a redownload, clears the
        /// cache, logs, and throws with the last column index and the name.
        /// </summary>
        private List<RowData> LoadRowsFromShards(List<int> columns)
        {
            try
            {
                try
                {
                    _lastColLoaded = 0;
                    return LoadRowsFromShardsInternal(columns);
                }
                catch (Exception)
                {
                    lock (_rowCache)
                    {
                        if (!_rowCache.ContainsKey(Id))
                        {
                            throw;
                        }

                        _rowCache.Remove(Id);
                    }
                    _lastColLoaded = 0;
                    return LoadRowsFromShardsInternal(columns);
                }
            }
            catch (Exception e)
            {
                ReDownload(10);

                lock (_rowCache)
                {
                    _rowCache.Remove(Id);
                }
                AppConfig.Logger.Error("DataSource.LoadFromShards", e);

                throw new ArgumentException(AppStrings.Current.FailedToLoadColumn.FormatWith(_lastColLoaded, this.Name));
            }
        }

        /// <summary>
        /// Shows a syncing notification, then queues a fetch: hosted-GET sources go through the
        /// hosted scheduler, and others get a DataSources transfer. The transfer worker is started
        /// in both cases.
        /// </summary>
        public void ReDownload(int priority)
        {
            AppConfig.DeviceInfo.ShowNotification(AppStrings.Current.AppName, AppStrings.Current.Synchronising, false);

            if (ConnectorType == DataSourceConnectorType.HostedGet)
            {
                TransferScheduler.HostedDataSources(priority, Id, true);
            }
            else
            {
                // LastUpdated and ETag are reset and saved before the transfer is queued.
                this.LastUpdated = DateTime.MinValue;
                this.ETag = string.Empty;

                Update();

                // At most one DataSources transfer is created per Id; an existing one is left as
                // it is.
                if (Transfer.Get(Id, TransferType.DataSources) == null)
                {
                    new Transfer
                    {
                        TransferType = TransferType.DataSources,
                        TypeId = Id,
                        ProviderId = AppConfig.Provider.Id,
                        Priority = priority
                    }.Create();
                }
            }

            TransferWorker.Start(null, priority);
        }

        /// <summary>
        /// Starts from the cached rows when there are any and reads only the requested columns
        /// missing from them. Rows are created from the first column file that has entries, and
        /// later columns fill cells by position. The result is cached and a copy is returned.
        /// </summary>
        private List<RowData> LoadRowsFromShardsInternal(List<int> columns)
        {
            DataSourceRowCache cached = null;
            var colsToLoad = columns.ToList();
            lock (_rowCache)
            {
                _rowCache.TryGetValue(Id, out cached);
            }

            if (cached != null)
            {

                if (cached.ColumnsLoaded.ContainsAll(columns))
                {
                    // Returns a new list, but the RowData objects are the cached ones, so changes
                    // to their cells reach every reader of this Id.
                    return cached.Rows.ToList();
                }

                // For example, if columns [0, 2] are cached and [0, 1, 2] are requested, only
                // column 1 is read from disk.
                colsToLoad.RemoveAll(c => cached.ColumnsLoaded.Contains(c));
            }
            
            var res = cached?.Rows ?? new List<RowData>();
            var rowCreateRequired = cached == null;
            var serializer = new TypeSerializer<List<string>>();

            if (AppDataSource.IsAppType(Id))
            {
                // App-type rows come from the factory on each call, with no file access or
                // caching.
                return AppDataSourceFactory.GetRowsFor(this);
            }

            lock (GetLockObj())
            {
                foreach (var colIdx in colsToLoad)
                {
                    _lastColLoaded = colIdx;
                    // Indexes past the header list are skipped, since rows have only Headers.Count
                    // cells.
                    if (colIdx >= Headers.Count)
                    {
                        continue;
                    }

                    List<string> col = null;
                    
                    var filePath = ColFilePath(colIdx);
                    using (var fs = AppConfig.FileSystem.FileOpen(filePath, FileMode.Open))
                    using (var sw = new StreamReader(fs))
                    {
                        col = serializer.DeserializeFromReader(sw);
                        sw.Close();
                        fs.Close();
                    }

                    // A column file that parses to null leaves those cells empty.
                    if (col == null)
                    {
                        continue;
                    }

                    for (int i = 0; i < col.Count; i++)
                    {
                        if (rowCreateRequired)
                        {
                            // Each new row is pre-filled with one empty string per header, so any
                            // column index can be assigned later, and Index is its position in the
                            // file.
                            var rowData = new List<string>();
                            foreach (var header in Headers)
                            {
                                rowData.Add(string.Empty);
                            }

                            res.Add(new RowData { Data = rowData, Index = i });
                        }

                        try
                        {
                            // If a later column file has more entries than the rows already
                            // created, this throws; LoadRowsFromShards catches that and retries or
                            // redownloads.
                            res[i].Data[colIdx] = col[i];
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }

                    // Row creation stops after the first column that yields rows; a first column
                    // whose file is empty keeps creation on for the next one.
                    rowCreateRequired = rowCreateRequired && !res.HasValues();
                }
            }

            if (cached != null)
            {
                // The cache entry should cover the cached columns as well as the ones just read.
                colsToLoad.AddRange(cached.ColumnsLoaded);
            }

            lock (_rowCache)
            {
                CacheRows(res, colsToLoad);
                // Returns a copy of the cached list, so callers can reorder or filter it without
                // changing the cache.
                return _rowCache[Id].Rows.ToList();
            }
        }

        /// <summary>
        /// Returns true only when the column's DownloadImagesFormula holds for this row. An empty
        /// formula, or an XPath evaluation error, gives false.
        /// </summary>
        public bool AutoDownloadImages(RowData item, int colIdx)
        {
            var condition = Headers[colIdx].DownloadImagesFormula;
            if (string.IsNullOrEmpty(condition))
            {
                return false;
            }

            EvalContext.SetVariables(null);
            EvalContext.SetVariable("this", item.CellString(colIdx) ?? string.Empty);

            var tryFormula = new RowFormula(condition, FormulaPlaceholderType.This, Headers);
            tryFormula.Prepare();

            bool result = false;
            try
            {
                result = tryFormula.IsTrueForFormula(item, Headers);
            }
            catch (NRosa.Xpath.XPathException)
            {
                //Ignore
            }

            return result;
        }

        /// <summary>
        /// Filters are kept per source in "filters-&lt;Id&gt;.jsv" next to the shards.
        /// </summary>
        public string FiltersPath()
        {
            return Path.Combine(AppConfig.DataSourcesPath, "filters-" + Id.ToString() + ".jsv");
        }

        /// <summary>
        /// Returns null when no filters file exists, and otherwise the parsed list.
        /// </summary>
        public List<RowFormula> ReadFilters()
        {
            var filtersPath = FiltersPath();
            if (!AppConfig.FileSystem.FileExists(filtersPath))
            {
                return null;
            }

            List<RowFormula> res = null;
            using (var fs = AppConfig.FileSystem.FileOpen(filtersPath, FileMode.Open))
            using (var sw = new StreamReader(fs))
            {
                var serializer = new TypeSerializer<List<RowFormula>>();
                res = serializer.DeserializeFromReader(sw);
                sw.Close();
                fs.Close();
            }

            return res;
        }

        public void WriteFilters(List<RowFormula> filters)
        {
            // A null list is saved as an empty list, so a written file always parses to a list.
            if (filters == null)
            {
                filters = new List<RowFormula>();
            }

            var filtersPath = FiltersPath();
            var serializedFilters = TypeSerializer.SerializeToString(filters);

            AppConfig.FileSystem.FileWriteText(filtersPath, serializedFilters, AppConfig.UseEncryption);
        }

        /// <summary>
        /// App-type sources use the provider's date-time format, or "dd-MMM-yyyy HH:mm:ss" when
        /// that is empty; all other sources return null.
        /// </summary>
        public string GetDateFormat()
        {
            if (AppDataSource.IsAppType(Id))
            {
                var appDateFormat = AppConfig.Provider.Config.GetDateTimeFormat();
                if (!appDateFormat.HasValue())
                {
                    appDateFormat = "dd-MMM-yyyy HH:mm:ss";
                }
                return appDateFormat;
            }

            return null;
        }
    }
}

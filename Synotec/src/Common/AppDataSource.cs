/*
 * Builds three fixed app-level data source descriptions (drafts, history and open tasks) by
 * filling in an IDataSource the caller passes in. Each source has two keys, a constant GUID and a
 * constant external-id string. IsAppType tests either key, and the matching InitFor method sends
 * the call to one private initializer. Each initializer stamps the id, name, external id and
 * current UTC time, then replaces the column layout with a fixed ordered list of HeaderConfig
 * entries. The position of each entry is the column index that row cells and filters use.
 */
using System;
using System.Collections.Generic;

namespace Synotec.Common
{
    /// <summary>
    /// Provides sets of standard data sources that can be used to display certain pieces of information, such as
    /// list of tasks and completed forms.
    /// </summary>
    public static class AppDataSource
    {
        /// <summary>
        /// Fixed GUID keys; the initializers write them into IDataSource.Id, and IsAppType(Guid)
        /// and InitForId compare against them by value.
        /// </summary>
        public static readonly Guid ENTRY_DRAFTS = Guid.Parse("00000000-0000-0000-0000-000000000003");
        public static readonly Guid ENTRY_HISTORY = Guid.Parse("00000000-0000-0000-0000-000000000004");
        public static readonly Guid TASKS_OPEN = Guid.Parse("00000000-0000-0000-0000-000000000005");

        /// <summary>
        /// External-id counterparts of the three GUIDs. Each initializer writes both keys of a
        /// pair, and either key selects the same initializer.
        /// </summary>
        public static readonly string ENTRY_DRAFTS_EXID = "APPDRAFTS";
        public static readonly string ENTRY_HISTORY_EXID = "APPHISTORY";
        public static readonly string TASKS_OPEN_EXID = "APPTASKS";

        public static bool IsAppType(Guid id)
        {
            return id == ENTRY_DRAFTS || id == ENTRY_HISTORY || id == TASKS_OPEN;
        }

        /// <summary>
        /// The three checks are independent ifs, but the GUIDs differ, so at most one initializer
        /// runs. An unknown id leaves ds unchanged rather than throwing.
        /// </summary>
        public static void InitForId(IDataSource ds, Guid id)
        { 
            if (id == ENTRY_DRAFTS) InitAsEntryDrafts(ds);
            if (id == ENTRY_HISTORY) InitAsEntryHistory(ds);
            if (id == TASKS_OPEN) InitAsOpenTasks(ds);
        }

        /// <summary>
        /// Plain string equality is ordinal and case-sensitive, so "apptasks" or a value with
        /// surrounding spaces is not recognised, and null gives false.
        /// </summary>
        public static bool IsAppType(string externalId)
        {
            return externalId == ENTRY_DRAFTS_EXID || externalId == ENTRY_HISTORY_EXID || externalId == TASKS_OPEN_EXID;
        }

        /// <summary>
        /// Same dispatch as InitForId, keyed by external id; a non-matching or null string leaves
        /// ds untouched.
        /// </summary>
        public static void InitForExternalId(IDataSource ds, string externalId)
        {
            if (externalId == ENTRY_DRAFTS_EXID) InitAsEntryDrafts(ds);
            if (externalId == ENTRY_HISTORY_EXID) InitAsEntryHistory(ds);
            if (externalId == TASKS_OPEN_EXID) InitAsOpenTasks(ds);
        }

        /// <summary>
        /// Overwrites identity and columns on ds. LastUpdated takes the time of this call, so
        /// initialising an existing source again moves its timestamp forward.
        /// </summary>
        private static void InitAsEntryDrafts(IDataSource ds)
        {
            ds.Id = ENTRY_DRAFTS;
            ds.Name = "App: Entry Drafts";
            ds.ExternalId = ENTRY_DRAFTS_EXID;
            ds.LastUpdated = CoreTime.UtcNow;

            // Column order matters because row cells are addressed by header index: Id is column 0
            // and Start Time is column 8. Only Display Title, Display Icon and Saved Time get a
            // row position (title, thumbnail, lower-left); the rest use None but keep filtering
            // enabled.
            ds.SetHeaderConfigs(new List<HeaderConfig>() {
                new HeaderConfig() { Name = "Id", DataType = ItemDataType.String, DisplayAt = RowDisplayPosition.None, DisableFilter = false },
                new HeaderConfig() { Name = "Form Name", DataType = ItemDataType.String, DisplayAt = RowDisplayPosition.None, DisableFilter = false },
                new HeaderConfig() { Name = "Form Version", DataType = ItemDataType.String, DisplayAt = RowDisplayPosition.None, DisableFilter = false },
                new HeaderConfig() { Name = "Form External ID", DataType = ItemDataType.String, DisplayAt = RowDisplayPosition.None, DisableFilter = false },
                new HeaderConfig() { Name = "Display Title", DataType = ItemDataType.String, DisplayAt = RowDisplayPosition.Title, DisableFilter = false },
                new HeaderConfig() { Name = "Display Icon", DataType = ItemDataType.Icon, DisplayAt = RowDisplayPosition.Thumb, DisableFilter = false },
                new HeaderConfig() { Name = "Saved Time", DataType = ItemDataType.DateTime, DisplayAt = RowDisplayPosition.SubLeft, DisableFilter = false },
                new HeaderConfig() { Name = "Location", DataType = ItemDataType.String, DisplayAt = RowDisplayPosition.None, DisableFilter = false },
                new HeaderConfig() { Name = "Start Time", DataType = ItemDataType.DateTime, DisplayAt = RowDisplayPosition.None, DisableFilter = false },
            });
        }

        private static void InitAsEntryHistory(IDataSource ds)
        {
            ds.Id = ENTRY_HISTORY;
            ds.Name = "App: Entry History";
            ds.ExternalId = ENTRY_HISTORY_EXID;
            ds.LastUpdated = CoreTime.UtcNow;

            // The first six columns match the drafts layout, then it differs: Location is column
            // 6, Start Time 7 and Complete Time 8 (lower-left), with no Saved Time. Filters
            // written by index for one layout therefore do not carry over to the other.
            ds.SetHeaderConfigs(new List<HeaderConfig>() {
                new HeaderConfig() { Name = "Id", DataType = ItemDataType.String, DisplayAt = RowDisplayPosition.None, DisableFilter = false },
                new HeaderConfig() { Name = "Form Name", DataType = ItemDataType.String, DisplayAt = RowDisplayPosition.None, DisableFilter = false },
                new HeaderConfig() { Name = "Form Version", DataType = ItemDataType.String, DisplayAt = RowDisplayPosition.None, DisableFilter = false },
                new HeaderConfig() { Name = "Form External ID", DataType = ItemDataType.String, DisplayAt = RowDisplayPosition.None, DisableFilter = false },
                new HeaderConfig() { Name = "Display Title", DataType = ItemDataType.String, DisplayAt = RowDisplayPosition.Title, DisableFilter = false },
                new HeaderConfig() { Name = "Display Icon", DataType = ItemDataType.Icon, DisplayAt = RowDisplayPosition.Thumb, DisableFilter = false },
                new HeaderConfig() { Name = "Location", DataType = ItemDataType.String, DisplayAt = RowDisplayPosition.None, DisableFilter = false },
                new HeaderConfig() { Name = "Start Time", DataType = ItemDataType.DateTime, DisplayAt = RowDisplayPosition.None, DisableFilter = false },
                new HeaderConfig() { Name = "Complete Time", DataType = ItemDataType.DateTime, DisplayAt = RowDisplayPosition.SubLeft, DisableFilter = false },
            });
        }

        private static void InitAsOpenTasks(IDataSource ds)
        {
            ds.Id = TASKS_OPEN;
            ds.Name = "App: Incomplete Tasks";
            ds.ExternalId = TASKS_OPEN_EXID;
            ds.LastUpdated = CoreTime.UtcNow;

            // Ten columns, from Id at 0 to Expected Start at 9. Description is the row title and
            // Complete By the lower-left DateTime. Complete At is typed String, so eq and ne
            // filters on it compare text.
            ds.SetHeaderConfigs(new List<HeaderConfig>() {
                new HeaderConfig() { Name = "Id", DataType = ItemDataType.String, DisplayAt = RowDisplayPosition.None, DisableFilter = false },
                new HeaderConfig() { Name = "Description", DataType = ItemDataType.String, DisplayAt = RowDisplayPosition.Title, DisableFilter = false },
                new HeaderConfig() { Name = "External ID", DataType = ItemDataType.String, DisplayAt = RowDisplayPosition.None, DisableFilter = false },
                new HeaderConfig() { Name = "Status", DataType = ItemDataType.String, DisplayAt = RowDisplayPosition.None, DisableFilter = false },
                new HeaderConfig() { Name = "Display Icon", DataType = ItemDataType.Icon, DisplayAt = RowDisplayPosition.Thumb, DisableFilter = false },
                new HeaderConfig() { Name = "Complete By", DataType = ItemDataType.DateTime, DisplayAt = RowDisplayPosition.SubLeft, DisableFilter = false },
                new HeaderConfig() { Name = "Complete At", DataType = ItemDataType.String, DisplayAt = RowDisplayPosition.None, DisableFilter = false },
                new HeaderConfig() { Name = "Location", DataType = ItemDataType.String, DisplayAt = RowDisplayPosition.None, DisableFilter = false },
                new HeaderConfig() { Name = "Additional Info", DataType = ItemDataType.String, DisplayAt = RowDisplayPosition.None, DisableFilter = false },
                new HeaderConfig() { Name = "Expected Start", DataType = ItemDataType.DateTime, DisplayAt = RowDisplayPosition.None, DisableFilter = false },
            });
        }
    }
}

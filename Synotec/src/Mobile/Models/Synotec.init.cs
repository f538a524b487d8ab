/*
 * Builds the app's local models: built-in data sources whose rows come from task, history and
 * draft records; messenger messages sent around a data source refresh; device event logs; and
 * downloaded document definitions. `AppDataSourceFactory` creates a `DataSource` through
 * `Common.AppDataSource` and then turns local records into rows padded to the source's header
 * count. `DeviceEvent` helpers set the event type and UTC time, and `Create` adds user, provider,
 * device and location details before inserting into the users database.
 * `DocDefinition.FromDownload` inserts or updates a document record and can queue its file through
 * `Transfer`. `Delete` later removes the record, its file and its transfers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Synotec.Mobile.Utils;
using Synotec.Common;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using ServiceStack;
using SQLite;
using LiteDB;

namespace Synotec.Mobile.Models
{
    /// <summary>
    /// Settings read from JSV text; only a target URL is carried.
    /// </summary>
    public class HostedGetConfig
    {
        public string TargetUrl { get; set; }

        /// <summary>
        /// Uses ServiceStack's `FromJsv`, so a text with no `TargetUrl` member leaves the property
        /// null.
        /// </summary>
        public static HostedGetConfig Get(string configJsv)
        {
            return configJsv.FromJsv<HostedGetConfig>();
        }
    }
}

namespace Synotec.Mobile.Models
{
    public static class AppDataSourceFactory
    {
        /// <summary>
        /// Both factory methods start from an empty `DataSource` and let `Common.AppDataSource`
        /// fill it, one keyed by Guid and the other by external id.
        /// </summary>
        public static DataSource GetForId(Guid id)
        {
            var appDs = new DataSource();
            Common.AppDataSource.InitForId(appDs, id);
            return appDs;
        }
        public static DataSource GetForExternalId(string externalId)
        {
            var appDs = new DataSource();
            Common.AppDataSource.InitForExternalId(appDs, externalId);
            return appDs;
        }
        /// <summary>
        /// Only the drafts, history and open-task sources have local rows; any other id gives an
        /// empty list, never null, so callers can loop over the result directly.
        /// </summary>
        public static List<RowData> GetRowsFor(DataSource ds)
        {
            if (ds.Id == Common.AppDataSource.ENTRY_DRAFTS)
                return GetAppDraftRows(ds);
            if (ds.Id == Common.AppDataSource.ENTRY_HISTORY)
                return GetAppHistoryRows(ds);
            if (ds.Id == Common.AppDataSource.TASKS_OPEN)
                return GetAppTaskRows(ds);

            return new List<RowData>();
        }
        static List<RowData> GetAppTaskRows(DataSource tasksDS)
        {
            // This fallback format is used when the provider has no `DateFormat`; otherwise the
            // provider's own date-time format is used. `AppConfig.Provider` is dereferenced here,
            // so it must be set.
            var dtf = "dd-MMM-yyyy HH:mm:ss";
            if (!string.IsNullOrEmpty(AppConfig.Provider.Config.DateFormat))
            {
                dtf = AppConfig.Provider.Config.GetDateTimeFormat();
            }
            var tasks = Task.GetTasks(true);
            var rows = new List<RowData>(tasks.Count);
            int ix = 0;
            foreach (var e in tasks)
            {
                // Cell positions must match the data source headers: id, name, external id,
                // status, icon (Flag when null), complete-by in local time, completion text, "lat
                // lon", additional info, start-by in local time.
                var row = new List<string>
                {
                    e.Id.ToString(), e.Name, e.ExternalId, e.Status.ToString(), e.Icon ?? SystemIcon.Flag.ToString(), e.CompleteBy.ToLocalTime().ToString(dtf),
                    e.CompleteAtText, e.CompleteAtLat +" "+e.CompleteAtLon, e.AdditionalInfo, e.StartBy.ToLocalTime().ToString(dtf)
                };
                var cols = row;
                // Pads short rows with empty cells, e.g. 10 values against 12 headers adds two
                // trailing empty strings; rows longer than the headers are left as they are.
                while (tasksDS.Headers.Count > cols.Count)
                {
                    cols.Add(string.Empty);
                }
                // `Index` is the zero-based position in the order `GetTasks` returned, not a
                // database key.
                rows.Add(new RowData { Data = cols, Index = ix++ });
            }
            return rows;
        }
        static List<RowData> GetAppHistoryRows(DataSource historyDS)
        {
            // History times come from the entry's own display methods rather than the provider
            // date format used for tasks and drafts.
            var entries = HistoryEntry.GetEntries();
            var rows = new List<RowData>(entries.Count);
            int ix = 0;
            foreach (var e in entries)
            {
                // The title cell falls back to the form name when the entry has no display title,
                // so the column is only empty when both are.
                var row = new List<string>
                {
                    e.Id.ToString(), e.FormName, e.FormVersion.ToString(), e.FormExternalId,
                    string.IsNullOrEmpty(e.DisplayTitle)?e.FormName:e.DisplayTitle,
                    e.Icon, e.Latitude+" "+e.Longitude, e.StartTimeDisplay(), e.CompleteTimeDisplay()
                };
                var cols = row;
                while (historyDS.Headers.Count > cols.Count)
                {
                    cols.Add(string.Empty);
                }
                rows.Add(new RowData { Data = cols, Index = ix++ });
            }
            return rows;
        }
        static List<RowData> GetAppDraftRows(DataSource draftsDS)
        {
            // Same format choice as the task rows: the fixed pattern unless the provider sets a
            // date format.
            var dtf = "dd-MMM-yyyy HH:mm:ss";
            if (!string.IsNullOrEmpty(AppConfig.Provider.Config.DateFormat))
            {
                dtf = AppConfig.Provider.Config.GetDateTimeFormat();
            }
            var entries = FormEntry.GetEntries(false);
            var rows = new List<RowData>(entries.Count);
            int ix = 0;
            foreach (var e in entries)
            {
                // Each draft's `FormScreen` is dereferenced for name, version, external id and
                // icon. Unlike history rows, the saved time comes before the location and the
                // start time comes last.
                var row = new List<string>
                {
                    e.Id.ToString(), e.FormScreen.Name, e.FormScreen.VersionNo.ToString(), e.FormScreen.ExternalId,
                    string.IsNullOrEmpty(e.DisplayTitle)?e.FormScreen.Name:e.DisplayTitle,
                    e.FormScreen.Icon, e.SavedDateTime.ToLocalTime().ToString(dtf), e.Latitude+" "+e.Longitude, e.StartTime.ToLocalTime().ToString(dtf)
                };
                var cols = row;
                // Padding works as for tasks, so every draft row has at least as many cells as
                // `draftsDS.Headers`.
                while (draftsDS.Headers.Count > cols.Count)
                {
                    cols.Add(string.Empty);
                }
                rows.Add(new RowData { Data = cols, Index = ix++ });
            }
            return rows;
        }
    }
}

namespace Synotec.Mobile.Models
{
    /// <summary>
    /// Sent when a refresh of the data source named by `DataSourceId` begins; `ErrorMessage` can
    /// carry failure text.
    /// </summary>
    public class DSUpdateStartMessage : TinyMessenger.ITinyMessage
    {
        public object Sender { get; private set; }
        public Guid DataSourceId { get; set; }
        public string ErrorMessage { get; set; }
        public DSUpdateStartMessage()
        {
        }
    }

    /// <summary>
    /// Sent when the refresh ends; `DataSourceChanged` tells listeners whether the stored rows
    /// differ, so they can skip reloading.
    /// </summary>
    public class DSUpdateEndMessage : TinyMessenger.ITinyMessage
    {
        public object Sender { get; private set; }
        public Guid DataSourceId { get; set; }
        public bool DataSourceChanged { get; set; }
        public string ErrorMessage { get; set; }
        public DSUpdateEndMessage()
        {
        }
    }
}

namespace Synotec.Mobile.Models
{
    /// <summary>
    /// Its only constructor needs both a message and the inner exception, so it always wraps an
    /// underlying failure.
    /// </summary>
    public class DataSourceFilterException : Exception
    {
        public DataSourceFilterException(string message, Exception inner) : base(message, inner)
        {
        }
    }

}

namespace Synotec.Mobile.Models
{
    /// <summary>
    /// A logged device event with a snapshot of the user, device, app version and position, stored
    /// in the users database.
    /// </summary>
    public class DeviceEvent
    {
        /// <summary>
        /// Auto-increment key; `DeleteCollection` matches events by this value.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [BsonId]
        public int Id { get; set; }
        public int ProviderId { get; set; }
        public DateTime EventDate { get; set; }
        public DeviceEventType EventType { get; set; }
        public Guid RelatedId { get; set; }
        public string EventData { get; set; }
        public DeviceOS OS { get; set; }
        public string OSVersion { get; set; }
        public string Hardware { get; set; }
        public int UserId { get; set; }
        public Guid DeviceId { get; set; }
        public string AppVersion { get; set; }
        public string AppCode { get; set; }
        public string UserFirstName { get; set; }
        public string UserLastName { get; set; }
        public string UserEmail { get; set; }
        public string UserLoginId { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>
        /// Returns every stored event, oldest first by `EventDate`; the list is empty, not null,
        /// when none exist.
        /// </summary>
        public static List<DeviceEvent> GetEvents()
        {
            var events = new List<DeviceEvent>();
            using (var db = DbHelper.GetUsersConnection())
            {
                events.AddRange(db.Collection<DeviceEvent>().FindAll().OrderBy(p => p.EventDate));
            }
            return events;
        }

        /// <summary>
        /// `userOverride` takes priority over `AppConfig.User`. When both are null, the user fields
        /// keep their defaults (`UserId` 0, empty `DeviceId`).
        /// </summary>
        public void Create(AppUser userOverride = null)
        {
            AppVersion = AppConfig.AppVersion;
            AppCode = "EDATA";
            var user = userOverride ?? AppConfig.User;
            if (user != null)
            {
                DeviceId = user.DeviceIdPlain;
                UserFirstName = user.FirstName;
                UserLastName = user.LastName;
                UserEmail = user.EmailAddress;
                UserLoginId = user.LoginId;
                UserId = user.Id;
            }
            // Provider, OS and location are each filled only when their source is available, so a
            // missing one leaves its fields at the default (0, null, or 0,0 for position).
            if (AppConfig.Provider != null)
            {
                ProviderId = AppConfig.Provider.Id;
            }
            if (AppConfig.DeviceInfo != null)
            {
                OS = AppConfig.DeviceInfo.OS;
                OSVersion = AppConfig.DeviceInfo.OSVersion;
                // The position check sits inside the `DeviceInfo` check, so a known position is
                // not recorded when `DeviceInfo` is null.
                if (AppConfig.Geo.LastPosition != null)
                {
                    Latitude = AppConfig.Geo.LastPosition.Latitude;
                    Longitude = AppConfig.Geo.LastPosition.Longitude;
                }
            }

            // The insert happens after all stamping, so the stored row includes the values set
            // above.
            using (var db = DbHelper.GetUsersConnection())
            {
                db.Insert(this);
            }
        }

        /// <summary>
        /// Records that a document was read, storing the document's version `Id` (not its `DocKey`)
        /// as `RelatedId`.
        /// </summary>
        public static void ReadDoc(DocDefinition defn)
        {
            new DeviceEvent
            {
                EventDate = CoreTime.UtcNow,
                EventType = DeviceEventType.ReadDoc,
                RelatedId = defn.Id
            }.Create();
        }

        /// <summary>
        /// The crash text goes into `EventData`; the current `AppConfig.User` is stamped because no
        /// override is passed.
        /// </summary>
        public static void AppCrash(string crashLog)
        {
            new DeviceEvent
            {
                EventDate = CoreTime.UtcNow,
                EventType = DeviceEventType.AppCrash,
                EventData = crashLog
            }.Create();
        }

        /// <summary>
        /// Debug and error logs accept a user override, for logging on behalf of someone other than
        /// `AppConfig.User`.
        /// </summary>
        public static void DebugLog(string debugLog, AppUser userOverride = null)
        {
            new DeviceEvent
            {
                EventDate = CoreTime.UtcNow,
                EventType = DeviceEventType.DebugLog,
                EventData = debugLog
            }.Create(userOverride);
        }

        public static void ErrorLog(string errorLog, AppUser userOverride = null)
        {
            new DeviceEvent
            {
                EventDate = CoreTime.UtcNow,
                EventType = DeviceEventType.ErrorLog,
                EventData = errorLog
            }.Create(userOverride);
        }

        /// <summary>
        /// Skipped when a signed-in user has `LogLevel` 0 or lower; with no user signed in, the
        /// failure is always logged.
        /// </summary>
        public static void TransferFailed(Transfer task, Exception ex)
        {
            if (AppConfig.User != null && AppConfig.User.LogLevel <= 0)
                return;
            var errorLog = ex.ToLogString();
            // Despite its name, this value becomes `EventData`: transfer type, newline, exception
            // log, newline, then "url|filePath" with nulls as empty, e.g.
            // "DocFile\n...\n|/docs/a.pdf" for a transfer without a URL.
            var relatedId = task.TransferType.ToString() + "\n" + errorLog + "\n" + (task.Url ?? string.Empty) + "|" + (task.FilePath ?? string.Empty);
            new DeviceEvent
            {
                EventDate = CoreTime.UtcNow,
                EventType = DeviceEventType.TransferFailed,
                RelatedId = task.TypeId,
                EventData = relatedId
            }.Create();
        }

        /// <summary>
        /// Deletes exactly the given events by `Id`, for example after they have been sent. A list
        /// `HasValues` reports as empty returns at once, and errors are logged rather than thrown.
        /// </summary>
        public static void DeleteCollection(List<DeviceEvent> events)
        {
            try
            {
                if (!events.HasValues())
                    return;
                var ids = events.Select(e => e.Id).ToList();
                using (var db = DbHelper.GetUsersConnection())
                {
                    db.Collection<DeviceEvent>().DeleteMany(e => ids.Contains(e.Id));
                }
            } catch(Exception ex)
            {
                AppConfig.Logger.Error(ex, null, false, nameof(DeleteCollection));
            }
        }

        /// <summary>
        /// The cutoff is now minus `days` in UTC, so `days`=7 removes events more than 7×24 hours
        /// old. A negative value moves the cutoff into the future and removes every current event.
        /// Errors are logged, not thrown.
        /// </summary>
        public static void DeleteOlderThanDays(int days)
        {
            try
            {
                using (var db = DbHelper.GetUsersConnection())
                {
                    var oldest = CoreTime.UtcNow.AddDays(-days);
                    db.Collection<DeviceEvent>().DeleteMany(e => e.EventDate < oldest);
                }
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error(ex, null, false, nameof(DeleteOlderThanDays));
            }
        }

        /// <summary>
        /// Drops the whole collection; unlike the other delete methods, exceptions reach the
        /// caller.
        /// </summary>
        public static void DeleteAll()
        {
            using (var db = DbHelper.GetUsersConnection())
            {
                db.DropCollection<DeviceEvent>();
            }
        }
    }
}

namespace Synotec.Mobile.Models
{
    /// <summary>
    /// One version of a document. `Id` identifies the version, while `DocKey` groups all versions
    /// of the same document, as `GetLatest` and the icon board both show.
    /// </summary>
    public class DocDefinition : IDisplayable
    {
        [PrimaryKey]
        [BsonId]
        public Guid Id { get; set; }
        public Guid DocKey { get; set; }
        public string ExternalId { get; set; }
        public int ProviderId { get; set; }
        public string Name { get; set; }
        public int VersionNo { get; set; }
        public string Description { get; set; }
        public DateTime LastUpdated { get; set; }
        public double ReadWithin { get; set; }
        public string Icon { get; set; }
        public string SubHeading => string.Empty;
        public int DisplayOrder { get; set; }
        public string FileName { get; set; }
        public bool IsFileDownloaded { get; set; }
        public Guid RelatedFormId { get; set; }
        public bool LogUserHasRead { get; set; }
        public bool IsHidden { get; set; }
        public string ETag { get; set; }

        public override string ToString() { return Name; }

        /// <summary>
        /// Computed on every read and not persisted; reading it can throw when `FileName` points
        /// outside the documents folder.
        /// </summary>
        [Ignore]
        [BsonIgnore]
        public string DocFilePath => ResolveDocFilePath(FileName);

        /// <summary>
        /// Combines the docs folder with `fileName` and returns that combined path only if its full
        /// form lies under the folder. The base gets a trailing separator so a sibling like "docs2"
        /// is not taken as inside "docs". With base "/data/docs", "../x.pdf" resolves to
        /// "/data/x.pdf" and throws. An empty name resolves to the folder itself and also throws.
        /// </summary>
        private static string ResolveDocFilePath(string fileName)
        {
            var basePath = AppConfig.DocsPath;
            var combined = Path.Combine(basePath, fileName);
            // An empty `basePath` is treated as the current directory, so the check still has a
            // base.
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(string.IsNullOrEmpty(combined) ? "." : combined);
            if (!full.StartsWith(baseFull, StringComparison.Ordinal))
                throw new InvalidOperationException("Document file name resolves outside the documents folder.");
            return combined;
        }

        /// <summary>
        /// Looks up one version by primary key; `FromDownload` treats a null result as an unknown
        /// id.
        /// </summary>
        public static DocDefinition Get(Guid docGuid)
        {
            using (var db = DbHelper.GetConnection())
            {
                return db.Get<DocDefinition>(docGuid);
            }
        }
        /// <summary>
        /// Returns the version with the highest `VersionNo` among rows sharing the `DocKey`, or
        /// null when none match.
        /// </summary>
        public static DocDefinition GetLatest(Guid docKey)
        {
            using (var db = DbHelper.GetConnection())
            {
                return db.Collection<DocDefinition>().Find(p => p.DocKey == docKey).OrderByDescending(p => p.VersionNo).FirstOrDefault();
            }
        }
        /// <summary>
        /// A blank external id returns null without opening the database.
        /// </summary>
        public static DocDefinition GetLatest(string externalId)
        {
            if (string.IsNullOrWhiteSpace(externalId))
                return null;
            using (var db = DbHelper.GetConnection())
            {
                return db.Collection<DocDefinition>().Find(p => p.ExternalId == externalId).OrderByDescending(p => p.VersionNo).FirstOrDefault();
            }
        }
        

        /// <summary>
        /// Returns every stored version, highest version number first.
        /// </summary>
        public static List<DocDefinition> GetAll()
        {
            using (var db = DbHelper.GetConnection())
            {
                return db.Collection<DocDefinition>().FindAll().OrderByDescending(p=>p.VersionNo).ToList();
            }
        }

        /// <summary>
        /// Builds icon board items for non-hidden documents. A non-empty `AppConfig.User.DocIds`
        /// limits them to those version ids, while an empty list allows all. `AppConfig.User` must
        /// be set.
        /// </summary>
        public static List<IconBoardDesignControl> GetAllAsIcons()
        {
            var icons = new List<IconBoardDesignControl>();
            List<DocDefinition> docs = null;
            using (var db = DbHelper.GetConnection())
            {
                docs = db.Collection<DocDefinition>().Find(p => p.IsHidden == false).ToList();
            }
            if (docs == null)
                return icons;
            if (AppConfig.User.DocIds.Count > 0)
            {
                docs = docs.Where(d => AppConfig.User.DocIds.Contains(d.Id)).ToList();
            }
            // Sorting comes before de-duplication, so for each `DocKey` the icon comes from the
            // first version in `DisplayOrder`/`Name` order, not necessarily the highest
            // `VersionNo`.
            docs = docs.OrderBy(d => d.DisplayOrder).ThenBy(d => d.Name).ToList();
            foreach (var doc in docs)
            {
                // The button stores the `DocKey`, not the version `Id`, as `InteractScreen`, and
                // that value is also used to skip duplicates.
                if (!icons.Exists(d => d.IconBtn.Interaction.InteractScreen == doc.DocKey.ToString()))
                {
                    icons.Add(new IconBoardDesignControl
                    {
                        IconBtn = new ScreenDesignButton
                        {
                            Icon = doc.Icon,
                            Title = new ScreenDesignTranslationText(doc.Name, true),
                            Style = new ScreenDesignFontStyle { Color = AppConfig.Styles.Color_TextDark },
                            Interaction = new ScreenDesignInteraction { InteractionType = InteractionType.OpenDoc, InteractScreen = doc.DocKey.ToString() }
                        },
                        Type = IconBoardControlType.iconItem
                    });
                }
            }
            return icons;
        }

        public void Create()
        {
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
        /// Returns false while the server list still contains this version's `Id` or any
        /// `TaskActivity` refers to its `DocKey`; a null server list skips the first test.
        /// </summary>
        public bool CanDelete(List<Guid> serverDocIds)
        {
            if (serverDocIds!=null && serverDocIds.Contains(Id))
                return false;
            using (var db = DbHelper.GetConnection())
            {
                var count = db.Collection<TaskActivity>().Find(t => t.RelatedId == DocKey).Count();
                if (count > 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the record first, then the file (only when `FileName` is set and the file
        /// exists), then transfers keyed by this `Id`. A failing `DocFilePath` stops the later
        /// steps after the row is already gone.
        /// </summary>
        public void Delete()
        {
            using (var db = DbHelper.GetConnection())
            {
                db.Delete<DocDefinition>(this);
            }
            if (FileName != null && AppConfig.FileSystem.FileExists(DocFilePath))
            {
                AppConfig.FileSystem.FileDelete(DocFilePath);
            }
            Transfer.DeleteByTransferId(Id);
        }

        /// <summary>
        /// Inserts or updates the local record from server data; every listed field is overwritten.
        /// `IsFileDownloaded` is not copied, so an existing record keeps its local flag.
        /// </summary>
        public static DocDefinition FromDownload(DocDefinitionData data, int filePriority)
        {
            bool isNew = false;
            var dfn = Get(data.Id);
            if (dfn == null)
            {
                dfn = new DocDefinition();
                isNew = true;
            }
            dfn.Id = data.Id;
            dfn.ProviderId = data.ProviderId;
            dfn.Name = data.Name;
            dfn.DocKey = data.DocKey;
            dfn.ExternalId = data.ExternalId;
            dfn.Description = data.Description;
            dfn.LastUpdated = data.LastUpdated;
            dfn.VersionNo = data.VersionNo;
            dfn.ReadWithin = data.ReadWithin;
            dfn.LogUserHasRead = data.LogUserHasRead;
            dfn.Icon = data.Icon;
            dfn.DisplayOrder = data.DisplayOrder;
            dfn.IsHidden = data.IsHidden;
            dfn.RelatedFormId = data.RelatedFormId;
            dfn.FileName = data.FileName;
            dfn.ETag = data.ETag;
            if (isNew)
                dfn.Create();
            else
                dfn.Update();
            // A download is queued only when the server does not mark the file as on-demand and
            // the record is new or its file is not yet downloaded.
            if (!data.DownloadOnDemand)
            {
                if (isNew || !dfn.IsFileDownloaded)
                {
                    dfn.ScheduleFileDownload(filePriority);
                }
            }
            return dfn;
        }

        /// <summary>
        /// Queues a DocFile transfer for this version's `Id` to `DocFilePath` at the given
        /// priority; `Delete` later removes such transfers by the same `Id`.
        /// </summary>
        public void ScheduleFileDownload(int priority)
        {
            new Transfer
            {
                TransferType = TransferType.DocFile,
                TypeId = Id,
                ProviderId = ProviderId,
                FilePath = DocFilePath,
                Priority = priority
            }.Create();
        }
    }
}

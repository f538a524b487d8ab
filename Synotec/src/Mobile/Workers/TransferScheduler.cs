/*
 * Queues background work by creating Transfer records, each carrying a TransferType, a related id,
 * URL or file path, a provider id and a priority. Several schedulers return early when no provider
 * is configured, while others read provider ids from their arguments or from AppConfig.Provider
 * directly. DataSourceIfNotExists and EntryUpload skip creating a record when a matching one
 * already exists. HostedDataSources clears earlier hosted records before adding fresh ones.
 * CheckAndDownloadDataSources returns stored data sources when all are present; otherwise it
 * queues downloads, may start the worker, and throws.
 */
using System;
using SQLite;
using Synotec.Mobile.Models;
using Synotec.Common.ServiceModel.Mobile;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using System.Web;
using static Synotec.AppComponent;
using Synotec.Common.Utils;
using Synotec.Common;
using System.IO;
using Synotec.Common.Extensions;
using Synotec.Common.Providers;
using Synotec.Common.ServiceModel.Webservice;

namespace Synotec.Mobile.Workers
{
    public static class TransferScheduler
    {

        public static void AllDataSourceUpdates()
        {
            if (AppConfig.Provider == null) return;

            new Transfer
            {
                TransferType = TransferType.DataSources,
                ProviderId = AppConfig.Provider.Id,
                Priority = 3,
            }.Create();
        }

        public static void DataSourceIfNotExists(Guid dsid, int priority)
        {
            // Nothing is queued when the data source is already stored locally or a DataSources
            // transfer for this id already exists, so repeated calls add at most one record.
            if (DataSource.Get(dsid) != null) return;
            if (Transfer.Get(dsid, TransferType.DataSources) == null)
            {
                new Transfer
                {
                    TransferType = TransferType.DataSources,
                    TypeId = dsid,
                    ProviderId = AppConfig.Provider.Id,
                    Priority = priority,
                }.Create();
            }
        }

        public static void HostedDataSources(int priority, Guid? id = null, bool replaceAllRows = false) {
            if (AppConfig.Provider == null) return;

            //drop existing hosted ds transfers
            Transfer.DeleteHostedDS();
            // The old hosted transfers were deleted just above, so a key that cannot be decrypted
            // leaves no hosted transfers queued at all.
            if (AppConfig.Provider.DecryptPublicKey() == null) return;

            // Only data sources with a HostedGet connector and an external id qualify, narrowed to
            // the single given id when one is passed.
            var items = DataSource.GetAll()?.Where(d => d.HasConnector() && d.ConnectorType == DataSourceConnectorType.HostedGet 
                    && d.ExternalId.HasValue()
                    && (!id.HasValue || (d.Id == id)))?.ToList();
            if (items == null || items.Count == 0) return;
            foreach (var item in items)
            {
                HostedGetConfig hgc = null;
                // Each item has its own try block, so a bad config or URL is logged and the loop
                // moves on to the next item.
                try
                {
                    hgc = HostedGetConfig.Get(item.ConnectorConfig);
                    if (string.IsNullOrEmpty(hgc.TargetUrl)) continue;
                    var uriBuilder = new UriBuilder(hgc.TargetUrl);
                    var query = HttpUtility.ParseQueryString(uriBuilder.Query);
                    DateTime dummy;
                    // hda is true only when the first 19 characters of ConnectorLastUpdated parse
                    // exactly as yyyy-MM-ddTHH:mm:ss, so any trailing fraction or zone text is
                    // ignored for the check.
                    var hda = item.ConnectorLastUpdated.HasValue() && DateTime.TryParseExact(item.ConnectorLastUpdated.SubstringSafe(0,19),
                        "yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.None, out dummy);

                    query.Set("ids", item.ExternalId);
                    // There are three cases. With a valid timestamp and no replace, both
                    // parameters carry the stored value. With replaceAllRows, both are empty.
                    // Without a valid timestamp, lastupdated gets the fixed baseline and
                    // lastupdateds is empty.
                    var check = hda && !replaceAllRows;
                    query.Set("lastupdated", check ? item.ConnectorLastUpdated : replaceAllRows ? "" : "2013-01-01T00:00:00");
                    query.Set("lastupdateds", check ? item.ConnectorLastUpdated : "");

                    // Set replaces any existing ids and lastupdated keys taken from TargetUrl
                    // while other query parameters are kept.
                    uriBuilder.Query = query.ToString();

                    new Transfer
                    {
                        TransferType = TransferType.HostedDS,
                        ProviderId = AppConfig.Provider.Id,
                        Priority = priority,
                        Url = uriBuilder.Uri.ToString()
                    }.Create();
                } catch (Exception ex)
                {
                    // hgc is still null here if HostedGetConfig.Get threw, so the message then
                    // shows only the timestamp.
                    AppConfig.Logger.Error("Could not schedule hosted get: " + item?.ConnectorLastUpdated + " " + hgc?.TargetUrl + " ", ex);
                }
            }
        }


        public static void UserContentSearch(int priority)
        {
            if (AppConfig.Provider == null) return;

            new Transfer
            {
                TransferType = TransferType.UserContentSearch,
                ProviderId = AppConfig.Provider.Id,
                Priority = priority
            }.Create();
        }


        public static void UserTaskSearch(int priority)
        {
            if (AppConfig.Provider == null) return;

            new Transfer
            {
                TransferType = TransferType.UserTaskSearch,
                ProviderId = AppConfig.Provider.Id,
                Priority = priority
            }.Create();
        }


        public static void EntryUpload(FormEntry entry)
        {
            // At most one FormEntry transfer exists per entry id.
            if (Transfer.Get(entry.Id, TransferType.FormEntry) != null) return;
            new Transfer
            {
                TransferType = TransferType.FormEntry,
                TypeId = entry.Id,
                ProviderId = entry.ProviderId,
                Priority = 10
            }.Create();
        }

        public static void EntryFileUpload(List<string> fileNames, Guid entryId, int providerId, string dataDirectory, int priority)
        {
            if(fileNames == null || fileNames.Count == 0) return;
            // Each file gets its own transfer under the same entry id, with an absolute path built
            // from dataDirectory, and no check for existing records.
            foreach (var fileName in fileNames)
            {
                new Transfer
                {
                    TransferType = TransferType.FormEntryFileUp,
                    TypeId = entryId,
                    ProviderId = providerId,
                    FilePath = Path.Combine(dataDirectory, fileName), // full path
                    Priority = priority
                }.Create();
            }
        }

        /// <summary>
        /// The caller chooses the transfer type, so one method serves several kinds of file
        /// download.
        /// </summary>
        public static void FileDownload(string filePath, Guid relatedId, TransferType type, int priority){
            new Transfer
            {
                TransferType = type,
                TypeId = relatedId,
                ProviderId = AppConfig.Provider.Id,
                FilePath = filePath,
                Priority = priority
            }.Create();
        }

        /// <summary>
        /// No duplicate check is made, so each call adds another TaskUpdate record.
        /// </summary>
        public static void TaskUpdate(Task task)
        {
            new Transfer
            {
                TransferType = TransferType.TaskUpdate,
                TypeId = task.Id,
                ProviderId = task.ProviderId,
                Priority = 3
            }.Create();
        }

        /// <summary>
        /// This returns only when the id is found locally. A missing id makes the inner call throw
        /// before the lookup runs.
        /// </summary>
        public static DataSource CheckAndDownloadDataSource(Guid datasourceId)
        {
            var ds = CheckAndDownloadDataSources(new List<Guid>() { datasourceId });
            var res = ds[datasourceId.ToString()];
            return res as DataSource;
        }

        public static Dictionary<string, IDataSource> CheckAndDownloadDataSources(List<Guid> datasourceIds) {

            var res = new Dictionary<string, IDataSource>();
            var missing = new List<Guid>();
            // Results are keyed by the Guid's string form. A repeated id that is found makes Add
            // throw.
            foreach (var i in datasourceIds)
            {
                var ds = DataSource.Get(i);
                if (ds == null)
                    missing.Add(i);
                else
                    res.Add(i.ToString(), ds);
            }

            // The method returns normally only when every id resolved locally.
            if (missing.Count == 0) return res;

            // Unlike DataSourceIfNotExists, no check for an existing transfer is made, so repeated
            // calls queue repeated downloads.
            foreach(var i in missing) { 
                new Transfer
                {
                    TransferType = TransferType.DataSources,
                    TypeId = i,
                    ProviderId = AppConfig.Provider.Id,
                    Priority = 3
                }.Create();
            }
            // The worker is started only if it is idle and a presenter is currently shown.
            if (!TransferWorker.IsRunning && AppConfig.Navigation.CurrentPresenter != null)
            {
                TransferWorker.Start(null, 3);
            }
            // The method always throws once anything is missing, discarding the partially filled
            // dictionary. Callers must catch this and retry after the downloads finish.
            throw new MissingMemberException(AppStrings.Current.MissingDataSourceMessage);
        }
    }
}

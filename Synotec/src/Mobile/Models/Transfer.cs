/*
 * Persists queued transfer jobs through DbHelper connections and selects the next one to process.
 * The selection methods load pending records, order them by highest Priority, then fewest
 * Attempts, then lowest Id, and take the first. The chosen record is marked InProgress, stamped,
 * saved, and then any other record considered its duplicate is deleted. Create also removes
 * duplicates before inserting. The static helpers move records between statuses in bulk or delete
 * them by status, type or TypeId.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.Utils;
using Synotec.Mobile.Utils;
using LiteDB;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Synotec.Mobile.Models
{
    public class Transfer
    {
        /// <summary>
        /// The realtime priority is far above the background tiers, so a minPriority of 3 selects
        /// only high-background and realtime work.
        /// </summary>
        public const int PRIORITY_REALTIME = 10;
        public const int PRIORITY_BG_HIGH = 3;
        public const int PRIORITY_BG_NORMAL = 2;
        public const int PRIORITY_BG_LOW = 1;

        /// <summary>
        /// The key is marked for both SQLite and LiteDB.
        /// </summary>
        [PrimaryKey, AutoIncrement, BsonId]
        public int Id { get; set; }
        public TransferType TransferType { get; set; }
        public int ProviderId { get; set; }
        public Guid TypeId { get; set; }
        public int Attempts { get; set; }
        public TransferStatus TransferStatus { get; set; }
        public DateTime TransferCreated { get; set; }
        public DateTime TransferStart { get; set; }
        public DateTime TransferEnd { get; set; }
        public int Priority { get; set; }
        public string LastError { get; set; }
        public string FilePath { get; set; }
        public string Url { get; set; }
        public string Details { get; set; }

        /// <summary>
        /// Every match is loaded into memory before ordering. Example: (Priority 3, Attempts 2, Id
        /// 5) and (Priority 3, Attempts 0, Id 9) give Id 9. Returns null when nothing is pending.
        /// </summary>
        public static Transfer GetNextForProcessing(int minPriority)
        {
            using (var db = DbHelper.GetConnection())
            {
                var transfers = db.Collection<Transfer>()
                    .Find(t => t.TransferStatus == TransferStatus.Pending && t.Priority >= minPriority)
                    .ToList();

                var nextItem = transfers
                    .OrderByDescending(t => t.Priority)
                    .ThenBy(t => t.Attempts)
                    .ThenBy(t => t.Id)
                    .FirstOrDefault();

                nextItem?.UpdateForProcessing();
                return nextItem;
            }
        }

        /// <summary>
        /// Uses the same ordering, but filters by type instead of by a priority floor.
        /// </summary>
        public static Transfer GetNextForProcessing(TransferType type)
        {
            using (var db = DbHelper.GetConnection())
            {
                var transfers = db.Collection<Transfer>()
                    .Find(t => t.TransferStatus == TransferStatus.Pending && t.TransferType == type)
                    .ToList();

                var nextItem = transfers
                    .OrderByDescending(t => t.Priority)
                    .ThenBy(t => t.Attempts)
                    .ThenBy(t => t.Id)
                    .FirstOrDefault();

                nextItem?.UpdateForProcessing();
                return nextItem;
            }
        }

        /// <summary>
        /// Takes the first record of the type in the order Find returns, without checking status.
        /// </summary>
        public static Transfer GetFirstForProcessing(TransferType type)
        {
            using (var db = DbHelper.GetConnection())
            {
                var item = db.Collection<Transfer>().Find(d => d.TransferType == type).FirstOrDefault();
                item?.UpdateForProcessing();
                return item; 
            }
        }

        /// <summary>
        /// forceUrlCheck is true here, so duplicates must also match on Url.
        /// </summary>
        private void UpdateForProcessing()
        {
            TransferStatus = TransferStatus.InProgress;
            TransferStart = CoreTime.UtcNow;
            Update();
            DeleteDuplicatesOf(this, true);
        }

        public static Transfer Get(Guid typeId, TransferType type)
        {
            using (var db = DbHelper.GetConnection())
            {
                return db.Collection<Transfer>().Find(d => d.TypeId == typeId && d.TransferType == type).FirstOrDefault();
            }
        }

        public static List<Transfer> Get(TransferType type)
        {
            using (var db = DbHelper.GetConnection())
            {
                return db.Collection<Transfer>().Find(d => d.TransferType == type).ToList();
            }
        }

        /// <summary>
        /// Duplicates are removed before the insert, so the new record replaces them.
        /// </summary>
        public void Create()
        {
            DeleteDuplicatesOf(this, false);
            TransferCreated = CoreTime.UtcNow;
            using (var db = DbHelper.GetConnection())
                db.Insert(this);
        }

        public void Update()
        {
            using (var db = DbHelper.GetConnection())
                db.Update(this);
        }

        public void Delete()
        {
            using (var db = DbHelper.GetConnection())
                db.Delete(this);
        }

        /// <summary>
        /// Each matching record is updated one at a time on the same connection.
        /// </summary>
        public static void UpdateStatus(TransferStatus from, TransferStatus to)
        {
            using (var db = DbHelper.GetConnection())
            {
                var items = db.Collection<Transfer>().Find(t => t.TransferStatus == from);
                foreach (var item in items)
                {
                    item.TransferStatus = to;
                    db.Update(item);
                }
            }
        }

        public static void ResetInProgressToPending() => UpdateStatus(TransferStatus.InProgress, TransferStatus.Pending);

        public static void ResetErrorsToPending() => UpdateStatus(TransferStatus.Error, TransferStatus.Pending);

        public static void DeleteCompleted()
        {
            using (var db = DbHelper.GetConnection())
                db.Delete<Transfer>(t => t.TransferStatus == TransferStatus.Complete);
        }

        /// <summary>
        /// A duplicate has a different Id, the same TransferType and TypeId, and a FilePath that is
        /// either null or equal to this record's FilePath, where a null FilePath counts as empty.
        /// The Url is also compared, as null or equal, when forceUrlCheck is set or this record has
        /// a Url. Example: FilePath null, Url null and no force match records with FilePath null or
        /// "" and any Url. Errors are logged and swallowed.
        /// </summary>
        public static void DeleteDuplicatesOf(Transfer transfer, bool forceUrlCheck)
        {
            string filePath = transfer.FilePath ?? string.Empty;
            string url = transfer.Url ?? string.Empty;

            try
            {
                using (var db = DbHelper.GetConnection())
                {
                    var dupes = db.Collection<Transfer>().Find(t => t.Id != transfer.Id && t.TransferType == transfer.TransferType && t.TypeId == transfer.TypeId).Where(t => t.FilePath == null || t.FilePath == filePath);
                    if (forceUrlCheck || url.HasValue())
                        dupes = dupes.Where(t => t.Url == null || t.Url == url);

                    foreach (var dupe in dupes)
                        db.Delete(dupe);
                }
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error("DeleteDuplicatesOf", ex);
            }
        }

        public static void DeleteHostedDS()
        {
            using (var db = DbHelper.GetConnection())
                db.Delete<Transfer>(t => t.TransferType == TransferType.HostedDS);
        }

        /// <summary>
        /// Deletes records of any TransferType that share the TypeId.
        /// </summary>
        public static void DeleteByTransferId(Guid typeId)
        {
            using (var db = DbHelper.GetConnection())
                db.Delete<Transfer>(t => t.TypeId == typeId);
        }
    }
}

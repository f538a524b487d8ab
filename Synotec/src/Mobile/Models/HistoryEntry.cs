/*
 * Records a completed form submission in the local database, with its answers kept beside it as a
 * JSV file in a folder named after the entry Id. New copies form details from a form screen. Save
 * takes the Id, times and location from the form entry and upserts the record before writing the
 * answers. Entries expire a set number of days after completion; GetForForm hides expired ones and
 * DeleteExpired removes them. Deleting an entry can also delete its form entry, depending on
 * pending uploads.
 */
using Synotec.Mobile.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SQLite;
using ServiceStack.Text;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using LiteDB;
using Synotec.Common.ServiceModel.Mobile;

namespace Synotec.Mobile.Models
{
    public class HistoryEntry : IDisplayable
    {
        /// <summary>
        /// Lazily loaded answers; null means they have not yet been read from the answers file.
        /// </summary>
        private List<FormAnswer> _answers;

        [PrimaryKey, BsonId]
        public Guid Id { get; set; }
        public Guid FormId { get; set; }
        public Guid FormKey { get; set; }
        public string FormName { get; set; }
        public int FormVersion { get; set; }
        public string FormExternalId { get; set; }
        public int ProviderId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime CompleteTime { get; set; }
        public string SubHeading { get { return string.Empty; } }
        public string Icon { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTime ExpireDate { get; set; }
        public string DisplayTitle { get; set; }
        public bool CanPrint { get; set; }

        [Ignore, BsonIgnore]
        public string DataDirectory
        {
            // There is one folder per entry under the form entries path, keyed by Id, so Id must
            // be set before any path is used. Save sets it from the form entry.
            get { return Path.Combine(AppConfig.FormEntriesPath, Id.ToString()); }
        }

        [Ignore, BsonIgnore]
        public string AnswersJSVPath
        {
            get { return Path.Combine(DataDirectory, "answers.jsv"); }
        }

        [Ignore, BsonIgnore]
        public string SubmissionXmlPath
        {
            get { return Path.Combine(AppConfig.FormEntriesPath, "submission.xml"); }
        }

        [Ignore, BsonIgnore]
        public List<FormAnswer> Answers
        {
            get
            {
                // Reads the file once and caches the list. With no file an empty list is cached
                // instead, so the getter returns null only if null is assigned through the setter.
                if (_answers == null)
                {
                    if (AppConfig.FileSystem.FileExists(AnswersJSVPath))
                    {
                        using (var fs = AppConfig.FileSystem.FileOpen(AnswersJSVPath, FileMode.Open))
                        using (var sr = new StreamReader(fs))
                        {
                            _answers = TypeSerializer.DeserializeFromReader<List<FormAnswer>>(sr);
                            sr.Close();
                            fs.Close();
                        }
                    }
                    else
                    {
                        _answers = new List<FormAnswer>();
                    }
                }
                return _answers;
            }
            set { _answers = value; }
        }

        [Ignore, BsonIgnore]
        public bool IsExpired { get { return CoreTime.UtcNow > ExpireDate; } }

        public string StartTimeDisplay()
        {
            // Falls back to a fixed day-month-year pattern when the provider config has no
            // DateFormat. StartTime is converted to local time before formatting.
            var fmt = "dd-MMM-yyyy HH:mm:ss";
            if (!string.IsNullOrEmpty(AppConfig.Provider.Config.DateFormat))
            {
                fmt = AppConfig.Provider.Config.GetDateTimeFormat();
            }
            return StartTime.ToLocalTime().ToString(fmt);
        }

        public string CompleteTimeDisplay()
        {
            var fmt = "dd-MMM-yyyy HH:mm:ss";
            if (!string.IsNullOrEmpty(AppConfig.Provider.Config.DateFormat))
            {
                fmt = AppConfig.Provider.Config.GetDateTimeFormat();
            }
            return CompleteTime.ToLocalTime().ToString(fmt);
        }

        public override string ToString()
        {
            var title = FormName;
            // DisplayTitle replaces FormName when it is set, and the completion time follows on a
            // second line.
            if (!string.IsNullOrEmpty(DisplayTitle))
            {
                title = DisplayTitle;
            }
            return title + "\n" + CompleteTimeDisplay();
        }

        public string GetFilePath(string answerFileName)
        {
            return Path.Combine(DataDirectory, answerFileName);
        }

        public static HistoryEntry Get(Guid entryId)
        {
            using (var cnn = DbHelper.GetConnection())
                return cnn.Get<HistoryEntry>(entryId);
        }

        public static List<HistoryEntry> GetForForm(Guid formId)
        {
            // Filters by form in the query, then drops expired entries in memory, because
            // IsExpired is computed and not stored.
            using (var cnn = DbHelper.GetConnection())
                return cnn.Collection<HistoryEntry>().Find(e => e.FormId == formId).ToList().Where(h => h.IsExpired != true).ToList();
        }

        public static List<HistoryEntry> GetEntries()
        {
            var entries = new List<HistoryEntry>();
            using (var cnn = DbHelper.GetConnection())
            {
                // Newest completion first.
                var histories = cnn.Collection<HistoryEntry>().FindAll().OrderByDescending(e => e.CompleteTime).ToList();
                entries.AddRange(histories);
            }
            return entries;
        }

        public static int EntryCount()
        {
            using (var cnn = DbHelper.GetConnection())
            {
                return cnn.Collection<HistoryEntry>().Count();
            }
        }

        public void Save(FormEntry forEntry, int expireDays)
        {
            var isNew = true;
            // Checks for an existing record by the form entry's Id before Id is overwritten, so
            // saving the same form entry again updates the stored row instead of inserting a
            // second one.
            if (Get(forEntry.Id) != null)
            {
                isNew = false;
            }

            Id = forEntry.Id;
            CompleteTime = forEntry.CompleteTime;
            StartTime = forEntry.StartTime;
            // For example, expireDays of 30 makes an entry completed at noon expire at noon thirty
            // days later; zero makes it expire right after completion.
            ExpireDate = forEntry.CompleteTime.AddDays(expireDays);
            Latitude = forEntry.Latitude;
            Longitude = forEntry.Longitude;
            using (var cnn = DbHelper.GetConnection())
            {
                if (isNew)
                {
                    cnn.Insert(this);
                }
                else
                {
                    cnn.Update(this);
                }
            }

            // Reading Answers here may load them from disk first. An empty list writes no file,
            // leaving any earlier answers file in place.
            if (Answers != null && Answers.Count > 0)
            {
                var txtVal = TypeSerializer.SerializeToString(Answers);
                AppConfig.FileSystem.FileWriteText(AnswersJSVPath, txtVal, AppConfig.UseEncryption);
            }

        }

        /// <summary>
        /// Removes the record and the answers file and then, if asked, may also delete the matching
        /// form entry. Any exception is logged and not rethrown, so callers get no error and the
        /// remaining steps are skipped.
        /// </summary>
        public void Delete(bool clearDataFiles = true)
        {
            try
            {
                using (var cnn = DbHelper.GetConnection())
                {
                    cnn.Delete(this);
                }
                if (AppConfig.FileSystem.FileExists(AnswersJSVPath))
                {
                    AppConfig.FileSystem.FileDelete(AnswersJSVPath);
                }
                if (clearDataFiles)
                {
                    var entry = FormEntry.Get(Id);
                    // Only a completed entry that no longer waits to upload goes with its history,
                    // and its files too unless some still wait to upload.
                    if (entry != null && entry.IsComplete && Transfer.Get(Id, TransferType.FormEntry) == null)
                    {
                        // Reuses the flag: the form entry's own files are deleted only when no
                        // FormEntryFileUp transfer is pending for this Id.
                        clearDataFiles = Transfer.Get(Id, TransferType.FormEntryFileUp) == null;
                        entry.Delete(clearDataFiles);
                    }
                }
            }
            catch (Exception bvEx)
            {
                AppConfig.Logger.Error(bvEx);
            }
        }

        public static void DeleteAll()
        {
            var entries = GetEntries();
            if (entries != null)
            {
                foreach (var entry in entries)
                {
                    // Passes clearDataFiles as true, so each entry follows the form entry rules in
                    // Delete.
                    entry.Delete(true);
                }
            }
        }

        public static void DeleteExpired()
        {
            var entries = GetEntries();
            if (entries != null)
            {

                // IsExpired is evaluated per entry against the current time as the list is walked.
                foreach (var entry in entries.Where(e => e.IsExpired))
                {
                    entry.Delete(true);
                }
            }
        }

        public static HistoryEntry New(FormScreen defn)
        {
            // Answers starts as an empty list, so a fresh entry does not look for an answers file
            // before its Id is set.
            var entry = new HistoryEntry
            {
                ProviderId = defn.ProviderId,
                FormId = defn.Id,
                FormKey = defn.ScreenKey,
                FormName = defn.Name,
                FormVersion = defn.VersionNo,
                FormExternalId = defn.ExternalId,
                Icon = defn.Icon,
                Answers = new List<FormAnswer>(),
                CanPrint = defn.HasPrintingTemplate
            };

            return entry;
        }

        /// <summary>
        /// Fills the static map once, when the type is first used. Codes 2 and 13 both map to
        /// Integer, so the map is not one-to-one.
        /// </summary>
        static HistoryEntry()
        {
            NRosaElementMap = new Dictionary<int, FormElementType>();
            NRosaElementMap.Add(1, FormElementType.Text);
            NRosaElementMap.Add(2, FormElementType.Integer);
            NRosaElementMap.Add(13, FormElementType.Integer);
            NRosaElementMap.Add(3, FormElementType.Decimal);
            NRosaElementMap.Add(4, FormElementType.Date);
            NRosaElementMap.Add(5, FormElementType.Time);
            NRosaElementMap.Add(6, FormElementType.DateTime);
            NRosaElementMap.Add(7, FormElementType.SelectOne);
            NRosaElementMap.Add(8, FormElementType.SelectMulti);
            NRosaElementMap.Add(9, FormElementType.Boolean);
            NRosaElementMap.Add(10, FormElementType.GeoPoint);
            NRosaElementMap.Add(11, FormElementType.Barcode);
        }

        [BsonIgnore]
        public static Dictionary<int, FormElementType> NRosaElementMap { get; private set; }
    }
}

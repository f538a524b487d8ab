/*
 * Task is a locally stored task record that holds persisted fields alongside display-only computed
 * properties, which Ignore and BsonIgnore keep out of storage. FromDownload merges server TaskData
 * into it. That merge saves the task, upserts its activities by SeqNo and makes sure form
 * definitions and form entries exist on the device. It then queues downloads for the task's files.
 * Delete removes the task and its activities, and drops incomplete form entries that no active
 * task still references. ToDTO sends status, timing, position and activity outcomes back, and file
 * paths are kept inside a per-task folder under AppConfig.TasksPath.
 */
using System;
using SQLite;
using LiteDB;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.ServiceModel.Screens;
using ServiceStack.Text;
using Synotec.Mobile.Managers;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Common.ServiceModel.Base;
using Synotec.Mobile.Utils;
using Synotec.Mobile.Workers;

namespace Synotec.Mobile.Models
{
    public class Task : IDisplayable
    {
        /// <summary>
        /// Cache behind Files, filled from FilesJsv on first read and never cleared, so changing
        /// FilesJsv later does not change the list an instance has already returned.
        /// </summary>
        List<TaskFileData> _files = null;
        /// <summary>
        /// The Guid is the primary key for both the SQLite and LiteDB mappings; FromDownload copies
        /// it from the server data, so local and remote ids are the same.
        /// </summary>
        [PrimaryKey, BsonId]
        public Guid Id { get; set; }
        public int ProviderId { get; set; }
        public Guid AppUserId { get; set; }
        public string Name { get; set; }
        public string ExternalId { get; set; }
        public TaskStatus Status { get; set; }
        public string Icon { get; set; }
        /// <summary>
        /// JSV text of a List&lt;TaskFileData&gt;; it is only replaced when a download carries a
        /// non-empty file list.
        /// </summary>
        public string FilesJsv { get; set; }
        public DateTime StartBy { get; set; }
        public DateTime CompleteBy { get; set; }
        public string CompleteAtText { get; set; } 
        public double CompleteAtLat { get; set; }
        public double CompleteAtLon { get; set; }
        public int PerformWithin { get; set; }
        public string AdditionalInfo { get; set; }
        public string UserNotes { get; set; }
        public bool UserCanReject { get; set; }
        public bool UserMustClaim { get; set; }
        public bool UserCanReassign { get; set; }
        public bool DisableNotes { get; set; }
        public bool AutoComplete { get; set; }

        public string StatusReason { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime CompleteTime { get; set; }
        public double ActualCompleteLat { get; set; }
        public double ActualCompleteLon { get; set; }
        public string ETag { get; set; }

        [Ignore, BsonIgnore]
        public List<TaskFileData> Files
        {
            get
            {
                if (this._files == null)
                {
                    // A null FilesJsv is parsed as "[]", so Files yields an empty list rather than
                    // null.
                    this._files = (this.FilesJsv ?? "[]").FromJsv<List<TaskFileData>>();
                }
                return this._files;
            }
        }

        [Ignore, BsonIgnore]
        public bool IsOverdue
        {
            get
            {
                // CompleteBy is compared with a UTC clock here, consistent with the display
                // properties treating it as UTC and calling ToLocalTime.
                return CoreTime.UtcNow > CompleteBy;
            }
        }
        [Ignore, BsonIgnore]
        public string SubHeading
        {
            get
            {
                return this.ClaimedStatus;
            }
        }

        [Ignore, BsonIgnore]
        public string ClaimedStatus
        {
            get
            {
                // Branch order decides the label: an unclaimed Sent task reads Unclaimed even when
                // past due, and an InProgress task reads Started even when past due. Any other
                // status past CompleteBy, Completed included, reads Overdue, and the rest read
                // Assigned.
                if (this.UserMustClaim && this.Status == TaskStatus.Sent)
                {
                    return AppStrings.Current.Unclaimed;
                }
                else if (this.Status == TaskStatus.InProgress)
                {
                    return AppStrings.Current.Started;
                }
                else if (this.IsOverdue)
                {
                    return AppStrings.Current.Overdue;
                }
                return AppStrings.Current.Assigned;
            }
        }

        [Ignore, BsonIgnore]
        public string ClaimedColour
        {
            get
            {
                // The colour is picked by comparing the localized text from ClaimedStatus, which
                // is recomputed for each branch; the final fallback applies only when the text
                // matches none of the four strings.
                if (this.ClaimedStatus == AppStrings.Current.Overdue)
                {
                    return AppConfig.Styles.Color_Overdue;
                }
                else if (this.ClaimedStatus == AppStrings.Current.Unclaimed)
                {
                    return AppConfig.Styles.Color_DefaultBg1;
                }
                else if (ClaimedStatus == AppStrings.Current.Assigned)
                {
                    return "#127DF7";
                }
                else if (ClaimedStatus == AppStrings.Current.Started)
                {
                    return AppConfig.Styles.Color_GreenBtnBg;
                }

                return AppConfig.Styles.Color_TextDark;
            }
        }

        [Ignore, BsonIgnore]
        public string StartByTimeText
        {
            get
            {
                String dateTimeFormat = AppConfig.Styles.DefaultDateTimeDisplayFormat;
                // A provider-configured date format overrides the default style format, and the
                // value is converted to device local time before formatting.
                if (!String.IsNullOrEmpty(AppConfig.Provider.Config.DateFormat))
                {
                    dateTimeFormat = AppConfig.Provider.Config.GetDateTimeFormat();
                }

                return StartBy.ToLocalTime().ToString(dateTimeFormat);
            }
        }

        [Ignore, BsonIgnore]
        public string StartByText
        {
            get
            {
                // The StartBy string is a format whose {0} receives the formatted start time.
                return String.Format(AppStrings.Current.StartBy, this.StartByTimeText);
            }
        }

        [Ignore, BsonIgnore]
        public string CompleteByTimeText
        {
            get
            {
                String dateTimeFormat = AppConfig.Styles.DefaultDateTimeDisplayFormat;
                // Uses the same format choice as StartByTimeText.
                if (!String.IsNullOrEmpty(AppConfig.Provider.Config.DateFormat))
                {
                    dateTimeFormat = AppConfig.Provider.Config.GetDateTimeFormat();
                }

                return CompleteBy.ToLocalTime().ToString(dateTimeFormat);
            }
        }

        [Ignore, BsonIgnore]
        public string CompleteByText
        {
            get
            {
                return String.Format(AppStrings.Current.DueBy, this.CompleteByTimeText);
            }
        }

        [Ignore, BsonIgnore]
        public string DataDirectory
        {
            get
            {
                // Each task's files live in a folder named after the task Guid.
                return Path.Combine(AppConfig.TasksPath, this.Id.ToString());
            }
        }

        public string GetFilePath(string fileName)
        {
            // Path.Combine returns fileName unchanged when it is rooted, and ".." segments can
            // climb out of the folder, so the result is checked first. For example,
            // "../other/x.pdf" throws ArgumentException.
            string path = Path.Combine(this.DataDirectory, fileName);
            if (!IsWithinDirectory(this.DataDirectory, path))
            {
                throw new ArgumentException("File name must refer to a location inside the task directory.", nameof(fileName));
            }
            return path;
        }

        private static bool IsWithinDirectory(string directory, string path)
        {
            // Both paths go through GetFullPath, and the base gets exactly one trailing separator.
            // A sibling folder whose name merely starts with the task id therefore fails the
            // prefix test, as does the directory itself. The comparison is ordinal and
            // case-sensitive.
            string basePath = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
        }

        public override string  ToString()
        {
            // Produces three lines: the name, the start-by text and the due-by text.
            return this.Name + "\n" + this.StartByText + "\n" + this.CompleteByText;
        }

        #region Statics

        public static Task Get(Guid taskId)
        {
            // FromDownload treats a null result as an unknown task and creates it.
            using (var db = DbHelper.GetConnection())
            {
                return db.Get<Task>(taskId);
            }
        }

        public static List<Task> GetTasks(bool activeOnly)
        {
            // Every stored task is read sorted by CompleteBy ascending, so the earliest due comes
            // first, and is then filtered in memory. With activeOnly set, Completed and Rejected
            // tasks are dropped and the order of the rest is kept.
            List<Task> tasks = new List<Task>();

            // Get in correct order
            List<Task> all = new List<Task>();
            using (var db = DbHelper.GetConnection())
            {
                all.AddRange(db.Collection<Task>().FindAll().OrderBy(t => t.CompleteBy));
            }

            if (all.Count == 0)
            {
                return tasks;
            }

            foreach (Task t in all)
            {
                if (activeOnly)
                {
                    if (t.Status == TaskStatus.Completed || t.Status == TaskStatus.Rejected)
                    {
                        continue;
                    }
                }

                tasks.Add(t);
            }
            return tasks;
        }

        #endregion

        #region CRUD

        public void Create()
        {
            using (var db = DbHelper.GetConnection())
            {
                // Inserts with the caller-set Id; FromDownload assigns it from the server data
                // beforehand.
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

        public void Delete()
        {
            // The task row is deleted first, and the activities are read before DeleteForTask
            // removes them, because their OutcomeIds are needed to find the form entries.
            List<TaskActivity> actList;

            using (var db = DbHelper.GetConnection())
            {
                db.Delete(this);
            }

            // Check if any of the forms aren't required by an
            // active task, if so delete it and the related FormEntry
            actList = TaskActivity.GetActivities(this.Id);

            // With no activities there are no form entries to consider.
            if (actList == null || actList.Count == 0)
            {
                return;
            }

            TaskActivity.DeleteForTask(this.Id);

            using (var db = DbHelper.GetConnection())
            {
                foreach (TaskActivity a in actList)
                {
                    // Only form activities with an outcome point at a FormEntry. The entry is
                    // deleted only if it is incomplete and no activity of a task that is neither
                    // Completed nor Rejected references it, and completed entries are kept. This
                    // task's own activities are already gone, so they do not count as references.
                    if (a.ActivityType == TaskActivityType.FillOutForm && a.OutcomeId != Guid.Empty)
                    {
                        FormEntry entry = FormEntry.Get(a.OutcomeId);
                        if (entry != null)
                        {
                            bool required = Task.IsFormEntryRequiredForActiveTasks(a.OutcomeId);
                            if (!required && !entry.IsComplete)
                            {
                                entry.Delete(true);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        public void CompleteTask()
        {
            // Stamps the completion time and, if a position is known, the last GPS fix; with no
            // fix the previous ActualComplete values stay.
            CompleteTime = CoreTime.UtcNow;
            Status = TaskStatus.Completed;
            if (AppConfig.Geo.LastPosition != null)
            {
                ActualCompleteLat = AppConfig.Geo.LastPosition.Latitude;
                ActualCompleteLon = AppConfig.Geo.LastPosition.Longitude;
            }
            Update();
        }

        #region DTO Serialisation

        public static bool FromDownload(TaskData data, int priority)
        {
            bool isNew = false;
            Task task = Task.Get(data.Id);

            if (task == null)
            {
                task = new Task();
                isNew = true;
            }

            task.Id = data.Id;
            task.ProviderId = data.ProviderId;
            task.Name = data.Name;
            task.ExternalId = data.ExternalId;
            task.Icon = data.Icon;
            task.AppUserId = data.AppUserId;
            task.AdditionalInfo = data.AdditionalInfo;
            task.UserNotes = data.UserNotes;
            task.CompleteAtLat = data.CompleteAtLat;
            task.CompleteAtLon = data.CompleteAtLon;
            task.CompleteAtText = data.CompleteAtText;
            task.StartBy = data.StartBy;
            task.CompleteBy = data.CompleteBy;

            task.PerformWithin = data.PerformWithin;
            task.Status = data.Status;
            task.UserCanReject = data.UserCanReject;
            task.UserMustClaim = SharedUtils.IsTrue(data.UserMustClaim);
            task.UserCanReassign = SharedUtils.IsTrue(data.UserCanReassign);
            task.DisableNotes = data.DisableNotes;
            task.AutoComplete = SharedUtils.IsTrue(data.AutoComplete);
            task.StatusReason = data.StatusReason;
            task.ETag = data.ETag;

            // A missing or empty file list leaves the existing FilesJsv alone, so files from an
            // earlier download stay listed.
            if (data.Files != null && data.Files.Count > 0)
            {
                task.FilesJsv = data.Files.ToJsv();
            }

            // The task is saved before its activities, which carry task.Id.
            if (isNew)
            {
                task.Create();
            }
            else
            {
                task.Update();
            }

            // Get any existing activities.
            List<TaskActivity> activities = TaskActivity.GetActivities(task.Id);

            foreach (TaskActivityData actData in data.Activities)
            {
                isNew = false;

                // Activities are matched within this task by SeqNo; locally stored activities
                // absent from the download are left untouched.
                var act = activities.FirstOrDefault(a => a.SeqNo == actData.SeqNo);
                if (act == null)
                {
                    act = new TaskActivity();
                    isNew = true;
                }

                // An equal non-empty ETag means the server copy is unchanged, so the activity and
                // all its form or document handling are skipped.
                if (!String.IsNullOrEmpty(actData.ETag) && actData.ETag == act.ETag)
                {
                    // No need to update it
                    continue;
                }

                act.SeqNo = actData.SeqNo;
                act.TaskId = task.Id;
                act.ActivityType = actData.ActivityType;
                act.Details = actData.Details;
                act.RelatedId = actData.RelatedId;
                act.OutcomeId = actData.OutcomeId;
                // A placeholder icon, replaced below by the form or document icon.
                act.Icon = SystemIcon.Form.ToString();
                act.ETag = actData.ETag;
                // Local completion sticks: a server value of false never clears it, and setting
                // true on an incomplete activity stamps CompleteTime with the current time.
                act.IsComplete = act.IsComplete || actData.IsComplete;
                act.IsOptional = actData.IsOptional;

                // Create assigns the next integer Id because a new activity's Id is 0.
                if (isNew)
                {
                    act.Create();
                }
                else
                {
                    act.Update();
                }

                if (act.ActivityType == TaskActivityType.FillOutForm)
                {
                    // The definition is looked up by exact id first, then as the latest version
                    // for the screen key. If none is found, or the version differs from the
                    // download, the downloaded definition is stored through Screen.FromDownload at
                    // the caller's priority.
                    Screen form = Screen.Get<Screen>(actData.Form.Id);
                    if (form == null)
                    {
                        form = Screen.GetLatest<Screen>(actData.Form.ScreenKey);
                    }

                    if (form == null || form.VersionNo != actData.Form.VersionNo)
                    {
                        form = Screen.FromDownload(actData.Form, priority);
                    }

                    act.Icon = form.Icon;

                    // Always update or create the form entry if a change to the form def has occurred
                    if (!act.IsComplete)
                    {
                        // Only the first entry stored for this task and SeqNo is considered.
                        List<FormEntry> list = FormEntry.GetForTask(task.Id, act.SeqNo);
                        FormEntry entry = (list == null ? null : list.FirstOrDefault());
                        bool downloaded = false;
                        if (actData.FormEntry?.XmlData != null)
                        {
                            // Downloaded entry data is applied when there is no local entry or the
                            // task is not InProgress. When it is applied, OutcomeId keeps the
                            // value copied from the download.
                            if (entry == null || !SharedUtils.In(task.Status, TaskStatus.InProgress))
                            {
                                // Don't update an in-progress task
                                FormEntry.FromDownload(actData.FormEntry, act);
                                downloaded = true;
                            }
                        }

                        if (!downloaded)
                        {
                            if (entry == null)
                            {
                                // Shouldn't get here! Only got here once so not sure how but might through
                                // errors if we can't always get the form. This basically ensures that
                                // we always have a form entry and it must be related to a form def
                                // that's actually available on the device
                                FormScreen def = Screen.Get<FormScreen>(form.Id);
                                // The new entry is built from the definition stored on the device
                                // and tied to this task and SeqNo before OutcomeId points at it.
                                entry = FormEntry.New(task.ProviderId, def);
                                entry.TaskId = task.Id;
                                entry.ActivitySeqNo = act.SeqNo;
                                entry.Save();
                            }

                            act.OutcomeId = entry.Id;
                        }
                    }

                    // A second save persists the Icon and OutcomeId changes made after the first
                    // one.
                    act.Update();
                }
                else if (act.ActivityType == TaskActivityType.ReadDoc)
                {
                    // Read-doc activities store the downloaded document definition at priority 1,
                    // not the caller's priority, and take its icon.
                    DocDefinition doc = DocDefinition.FromDownload(actData.Doc, 1);
                    act.Icon = doc.Icon;
                    act.Update();
                }
            }

            // Queue up download tasks for files
            if (task.Files != null)
            {
                // Only files not marked OnDemand whose names resolve inside the task folder are
                // queued. Repeating the GetFilePath check here skips a bad name instead of letting
                // it throw midway through the loop.
                var files = task.Files.Where(f => !f.OnDemand && IsWithinDirectory(task.DataDirectory, Path.Combine(task.DataDirectory, f.Name)));

                foreach (TaskFileData f in files)
                {
                    TransferScheduler.FileDownload(task.GetFilePath(f.Name), task.Id, TransferType.TaskFile, 3);
                }
            }

            return isNew;
        }

        public static bool IsFormEntryRequiredForActiveTasks(Guid formEntryId)
        {
            // Collects the FillOutForm activities of every task that is neither Completed nor
            // Rejected, and reports whether any of them uses this entry as its outcome.
            IEnumerable<TaskActivity> activities = TaskActivity.GetActivities(Task.GetTasks(true).Select(task => task.Id), TaskActivityType.FillOutForm);

            return activities.Any(a => a.OutcomeId == formEntryId);
        }

        public TaskData ToDTO()
        {
            // Only status, timing, location, notes and activity outcomes go back to the server.
            // Stored times are relabelled as UTC with SpecifyKind, not converted.
            TaskData catData = new TaskData();
  
            catData.Id = this.Id;
            catData.ProviderId = this.ProviderId;
            catData.AppUserId = this.AppUserId;
            catData.StartBy = DateTime.SpecifyKind(this.StartBy, DateTimeKind.Utc);
            catData.StartTime = DateTime.SpecifyKind(this.StartTime, DateTimeKind.Utc);
            catData.CompleteTime = DateTime.SpecifyKind(this.CompleteTime, DateTimeKind.Utc);
            catData.ActualCompleteLat = this.ActualCompleteLat;
            catData.ActualCompleteLon = this.ActualCompleteLon;
            catData.Status = this.Status;
            catData.StatusReason = this.StatusReason;
            catData.DisableNotes = this.DisableNotes;
            catData.UserNotes = this.UserNotes;

            catData.Activities = new List<TaskActivityData>();

            // Activities are sent in Id order.
            foreach (TaskActivity act in TaskActivity.GetActivities(this.Id))
            {
                catData.Activities.Add(act.ToDTO());
            }

            return catData;
        }
        #endregion
    }
}

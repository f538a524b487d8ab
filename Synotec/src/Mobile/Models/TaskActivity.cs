/*
 * A TaskActivity is one step of a Task, stored with an integer key and linked to its task by
 * TaskId and its position SeqNo. Completion is held only as CompleteTime, and IsComplete derives
 * from it. Static helpers read activities per task or for a set of tasks, and Create allocates
 * keys itself. GetFileDownloadStats counts the media files of an activity's form entry that are
 * not yet on the device and feeds Subtitle.
 */
using System;
using SQLite;
using LiteDB;
using System.Collections.Generic;
using System.Linq;
using Synotec.Mobile.Models.Validators;
using Synotec.Mobile.Managers;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Utils;
using Synotec.Common.ServiceModel.Mobile;

namespace Synotec.Mobile.Models
{
    public class TaskActivity : IDisplayable
    {
        /// <summary>
        /// Even with AutoIncrement, Create sets the key itself whenever Id is 0.
        /// </summary>
        [PrimaryKey, AutoIncrement, BsonId]
        public int Id { get; set; }
        /// <summary>
        /// Position within the task; FromDownload and Get identify an activity by TaskId plus
        /// SeqNo.
        /// </summary>
        public int SeqNo { get; set; }
        [Indexed]
        public Guid TaskId { get; set; }
        public TaskActivityType ActivityType { get; set; }
        public string Details { get; set; }
        public Guid RelatedId { get; set; }
        /// <summary>
        /// For form activities this holds the FormEntry id.
        /// </summary>
        public Guid OutcomeId { get; set; }
        public DateTime CompleteTime { get; set; }
        public bool IsOptional { get; set; }
        public string Icon { get; set; }

        [Ignore, BsonIgnore]
        public bool IsComplete
        {
            get
            {
                // Complete means CompleteTime falls within the last year, so the default
                // DateTime.MinValue reads as incomplete, and so does an activity completed 13
                // months ago.
                return this.CompleteTime > CoreTime.UtcNow.AddYears(-1);
            }
            set
            {
                // Setting true stamps the current time, and setting false moves the time back two
                // years, outside the window. Setting the current value again changes nothing, so
                // an earlier completion time is kept.
                if (!this.IsComplete && value == true)
                {
                    CompleteTime = CoreTime.UtcNow;
                }
                else if (this.IsComplete && value == false)
                {
                    CompleteTime = CoreTime.UtcNow.AddYears(-2);
                }
            }
        }

        public string SubHeading
        {
            get { return string.Empty; }
        }

        public string ETag { get; set; }

        [Ignore, BsonIgnore]
        public string Subtitle
        {
            get
            {
                var r = this.GetFileDownloadStats();
                var toDownload = r.Item1;
                var totalFiles = r.Item2;

                // Formatted with the missing count and then the total; when nothing is missing,
                // Subtitle is null.
                if (toDownload > 0)
                {
                    return String.Format(AppStrings.Current.FilesToDownload, toDownload, totalFiles);
                }

                return null;
            }
        }

        public override string ToString()
        {
            return Details;
        }

        #region Statics

        public static TaskActivity Get(Guid taskId, int seqNo)
        {
            using (var db = DbHelper.GetConnection())
            {
                // Skip 0 with limit int.MaxValue returns every match, and the first one is taken.
                return db.Collection<TaskActivity>().Find(t => t.SeqNo == seqNo && t.TaskId == taskId, 0, int.MaxValue).FirstOrDefault();
            }
        }

        public static List<TaskActivity> GetActivities(Guid taskId)
        {
            List<TaskActivity> list = new List<TaskActivity>();

            using (var db = DbHelper.GetConnection())
            {
                // Sorted by Id, which follows creation order because Create allocates increasing
                // ids.
                list.AddRange(db.Collection<TaskActivity>().Find(a => a.TaskId == taskId, 0, int.MaxValue).OrderBy(a => a.Id));
            }

            return list;
        }

        public static IEnumerable<TaskActivity> GetActivities(IEnumerable<Guid> taskIds, TaskActivityType? type = null)
        {
            List<TaskActivity> activities = null;
            using (var db = DbHelper.GetConnection())
            {
                // All activities are loaded and the connection is closed before filtering. The
                // filter runs lazily when the caller enumerates the result, and then it walks
                // taskIds once per activity.
                activities = db.Collection<TaskActivity>().FindAll().OrderBy(a => a.Id).ToList();
            }
            var results = activities.Where(a => taskIds.Any(taskId => taskId == a.TaskId));
            if (type.HasValue)
            {
                results = results.Where(a => a.ActivityType == type.Value);
            }
            return results;

        }

        #endregion

        #region CRUD

        public void Create()
        {
            using (var db = DbHelper.GetConnection())
            {
                // An Id of 0 means no key has been assigned yet.
                if (this.Id == 0)
                {
                    // Make unique
                    BsonValue maxId = db.Collection<TaskActivity>().Count() == 0 ? BsonValue.Null : db.Collection<TaskActivity>().Max();

                    var id = (maxId.IsNull ? 0 : maxId.AsInt32);
                    this.Id = id + 1;
                }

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

        public static void DeleteForTask(Guid taskId)
        {
            using (var db = DbHelper.GetConnection())
            {
                // Removes every activity of the task in one call.
                db.Delete<TaskActivity>(a => a.TaskId == taskId);
            }
        }

        #endregion

        #region DTO Serialisation
        public TaskActivityData ToDTO()
        {
            // Only the completion time, outcome and SeqNo go back; the server matches on SeqNo.
            return new TaskActivityData
            {
                CompleteTime = this.CompleteTime,
                OutcomeId = this.OutcomeId,
                SeqNo = this.SeqNo
            };
        }
        #endregion

        /// <summary>
        /// Returns (missing, total). It returns (0, 0) for a non-form activity, for a form
        /// definition not on the device, for a form without audio, video, image or file elements,
        /// and for any exception. RelatedId is used as the form definition id and OutcomeId as the
        /// entry whose files are checked.
        /// </summary>
        public (int, int) GetFileDownloadStats()
        {
            try
            {
                int toDownload = 0;
                if (this.ActivityType != TaskActivityType.FillOutForm)
                {
                    return (0, 0);
                }

                FormScreen form = Screen.Get<FormScreen>(this.RelatedId);
                if (form == null)
                {
                    return (0, 0);
                }

                var hasMultimedia = form.Elements.Any(f => f.ElementType.In(FormElementType.Audio, FormElementType.Video, FormElementType.Image, FormElementType.File));
                if (!hasMultimedia)
                {
                    return (0, 0);
                }
                var files = FormEntry.GetFileList(this.OutcomeId, true);
                foreach (var file in files)
                {
                    var path = FormEntry.GetFilePath(this.OutcomeId, file);
                    if (!AppConfig.FileSystem.FileExists(path))
                    {
                        toDownload++;
                    }
                }

                return (toDownload, files.Count);
            }
            catch
            {
                return (0, 0);
            }
        }
    }
}

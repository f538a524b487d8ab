/*
 * Task records and the request/response types for the mobile v2 task endpoints: search, update,
 * claim and reassign. TaskData holds a task's schedule, target and actual completion positions,
 * flags on what the user may do, and lists of TaskActivityData steps and TaskFileData attachments.
 * Each activity can embed a ScreenData form, a FormEntryData entry or a DocDefinitionData.
 * TaskSearch returns ids, new tasks, user data and a HasMoreTasks flag. TaskUpdate sends one whole
 * TaskData back, and TaskClaim and TaskReassign act on a task by its id.
 */
namespace Synotec.Common.ServiceModel.Mobile
{
    using System;
    using System.Collections.Generic;
    using Synotec.Common.Attributes;
    using Synotec.Common.ServiceModel.Screens;
    using Synotec.Common.Utils;
    using ServiceStack.ServiceInterface.ServiceModel;

#pragma warning disable 1591 // Ignore missing ducmentation for now

    public class TaskData
    {

        public Guid Id { get; set; }
        public int ProviderId { get; set; }
        public Guid AppUserId { get; set; }
        public string Name { get; set; }
        public string ExternalId { get; set; }
        public string Icon { get; set; }
        public TaskStatus Status { get; set; }
        public string StatusReason { get; set; }
        public DateTime StartBy { get; set; }
        public DateTime CompleteBy { get; set; }
        public string CompleteAtText { get; set; }
        /// <summary>
        /// CompleteAtLat and CompleteAtLon are plain doubles, so a task with no completion point
        /// carries 0,0; the same holds for ActualCompleteLat and ActualCompleteLon.
        /// </summary>
        public double CompleteAtLat { get; set; }
        public double CompleteAtLon { get; set; }
        public int PerformWithin { get; set; }
        public string AdditionalInfo { get; set; }
        public string UserNotes { get; set; }
        public bool UserCanReject { get; set; }
        /// <summary>
        /// UserMustClaim, UserCanReassign and AutoComplete are nullable, so they can be absent as
        /// well as true or false. UserCanReject and DisableNotes are plain bools and default to
        /// false.
        /// </summary>
        public bool? UserMustClaim { get; set; }
        public bool? UserCanReassign { get; set; }
        public bool DisableNotes { get; set; }
        public bool? AutoComplete { get; set; }
        public List<TaskActivityData> Activities { get; set; }
        public List<TaskFileData> Files { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime CompleteTime { get; set; }
        public double ActualCompleteLat { get; set; }
        public double ActualCompleteLon { get; set; }

        // Local use only
        public string ETag { get; set; }
    }

    public class TaskActivityData
    {
        /// <summary>
        /// SeqNo is just an int on each activity; nothing in this type keeps Activities sorted or
        /// the numbers unique.
        /// </summary>
        public int SeqNo { get; set; }
        public TaskActivityType ActivityType { get; set; }
        public string Details { get; set; }
        public Guid RelatedId { get; set; }
        public Guid OutcomeId { get; set; }
        public DateTime CompleteTime { get; set; }
        // new fields      
        public bool IsComplete { get; set; }
        public bool IsOptional { get; set; }

        // these can be null on purpose
        public ScreenData Form { get; set; }
        /// <summary>
        /// FormEntry reuses FormEntryData, the same record that POST /mobile/v2/formentry sends.
        /// </summary>
        public FormEntryData FormEntry { get; set; }
        public DocDefinitionData Doc { get; set; }
        // Local use only
        public string ETag { get; set; }
    }

    public class TaskFileData
    {
        public string Name { get; set; }
        public long FileSize { get; set; }
        public string Desc { get; set; }
        public bool OnDemand { get; set; }
    }

    // This datacontract is a new version of the one at the same location, 
    // that is apparently auto-generated. I have moved this outside the partial class
    // deliberately, so that it doesn't get overwritten.
    [Route("/mobile/v2/tasksearch", "POST")]
    public class TaskSearch
    {
        public string AccessKey { get; set; }
        public DateTime LastUpdated { get; set; }

        //v22.06.1
        public List<EntityTag> TaskTags { get; set; }
    }

    public class TaskSearchResponse
    {
        /// <summary>
        /// TaskIds lists tasks by id only, while NewTasks carries full TaskData records, and
        /// HasMoreTasks marks that the reply is not complete.
        /// </summary>
        public List<Guid> TaskIds { get; set; }

        public List<TaskData> NewTasks { get; set; }

        /// <summary>
        /// UserData reuses UserTx from the login contracts, so a task search can also return the
        /// user's details.
        /// </summary>
        public UserTx UserData { get; set; }

        public DateTime LastUpdated { get; set; }

        public ResponseStatus ResponseStatus { get; set; }

        public bool HasMoreTasks { get; set; }
    }

    [Route("/mobile/v2/taskupdate", "POST")]
    public class TaskUpdate
    {
        public string AccessKey { get; set; }
        /// <summary>
        /// Task is a full TaskData, so an update sends the whole record, activities and files
        /// included, not only the changed fields.
        /// </summary>
        public TaskData Task { get; set; }
    }

    public class TaskUpdateResponse
    {
        public DateTime LastUpdated { get; set; }

        public ResponseStatus ResponseStatus { get; set; }
    }

    [Route("/mobile/v2/taskclaim", "PUT")]
    public class TaskClaim
    {
        public string AccessKey { get; set; }
        /// <summary>
        /// TaskId is a non-nullable Guid, so a request that omits it carries Guid.Empty.
        /// </summary>
        public Guid TaskId { get; set; }      
    }

    public class TaskClaimResponse
    {
        public bool Success { get; set; }
    }

    [Route("/mobile/v2/taskreassign", "PUT")]
    public class TaskReassign
    {
        public string AccessKey { get; set; }
        public Guid TaskId { get; set; }
        /// <summary>
        /// ReassignTo is nullable, so a reassign request may be sent with no target user.
        /// </summary>
        public Guid? ReassignTo { get; set; }
        public string UserNotes { get; set; }
    }

    public class TaskReassignResponse
    {
        public bool Success { get; set; }

        /// <summary>
        /// AvailableUsers is a list of KeyValue, returned alongside the Success flag.
        /// </summary>
        public List<KeyValue> AvailableUsers { get; set; }
    }  

#pragma warning restore 1591 // Ignore missing ducmentation for now
}

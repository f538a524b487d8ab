/*
 * Fourteen built-in task fields numbered 0 to 13; several come as local and UTC pairs, such as
 * TASKSTARTTIME and TASKSTARTTIMEUTC.
 */
namespace Synotec.Common
{
    public enum TaskBuiltIn
    {
        TASKADDITIONALINFO,
        TASKCOMPLETEAT,
        TASKCOMPLETEATLAT,
        TASKCOMPLETEATLON,
        TASKEXTERNALID,
        TASKGUID,
        TASKGUIDFULL,
        TASKNAME,
        TASKPERFORMWITHIN,
        TASKCOMPLETEBY,
        TASKCOMPLETEBYUTC,
        TASKSTARTTIME,
        TASKSTARTTIMEUTC,
        TASKSTATUS
    };
}

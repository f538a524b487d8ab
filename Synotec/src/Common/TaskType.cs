/*
 * CurrentTasks 0 and RecurringTasks 1; CurrentTasks is the default.
 */
namespace Synotec.Common
{
    public enum TaskType
    {
        CurrentTasks,
        RecurringTasks
    }
}

/*
 * Five schedule states; NotStarted is 0, and Unknown is last at 4.
 */
namespace Synotec.Common
{
    public enum TaskRecurringScheduleStatus
    {
        NotStarted,
        InProgress,
        Finished,
        EmptySchedule,
        Unknown
    }
}

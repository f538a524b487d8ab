/*
 * Daily, Weekly or Monthly recurrence; Daily is 0 and the default.
 */
namespace Synotec.Common
{
    public enum TaskRecurringType
    {
        Daily,
        Weekly,
        Monthly
    }
}

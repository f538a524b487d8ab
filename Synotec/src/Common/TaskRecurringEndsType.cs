/*
 * A recurrence ends Never, After or On; Never is 0, the default.
 */
using Synotec.Common.ServiceModel.Screens;
using NRosa.Core.Model;

namespace Synotec.Common
{
    public enum TaskRecurringEndsType
    {
        Never,
        After,
        On
    }
}

/*
 * Nine device event kinds numbered 0 to 8 in declared order; UserCreate is the default.
 */
using Synotec.Common.Utils;

namespace Synotec.Common.ServiceModel.Mobile
{
    public enum DeviceEventType
    {
        UserCreate,
        UserDetailsChange,             
        LoggedIn,
        ReadDoc,
        AppCrash,
        TransferFailed,
        ErrorLog,
        DebugLog,
        FormEntry
    }
}

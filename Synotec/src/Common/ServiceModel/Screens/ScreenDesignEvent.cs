/*
 * Two trigger events: OnLoad at 0, the default, and OnCondition at 1.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using NRosa.Core.Model;

namespace Synotec.Common.ServiceModel.Screens
{
    public enum ScreenDesignEvent
    {
        OnLoad,
        OnCondition
    };
}

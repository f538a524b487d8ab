/*
 * Medium is declared first, so it is 0 and the default size.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using NRosa.Core.Model;

namespace Synotec.Common.ServiceModel.Screens
{
    public enum ScreenDesignFieldSize
    {
        Medium,
        Small,
        Large
    };
}

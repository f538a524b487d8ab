/*
 * Three icon board control kinds; titleBar is 0 and the default.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;

namespace Synotec.Common.ServiceModel.Screens
{
    public enum IconBoardControlType
    {
        titleBar,
        iconItem,
        trayItem
    };
}

/*
 * Eleven icon set choices; default(IconSet) is Default at 0, and Win10 is 10.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using NRosa.Core.Model;

namespace Synotec.Common.ServiceModel.Screens
{
    public enum IconSet
    {
        Default,
        Color,
        ColorCute,
        ColorDrawn,
        IOSFilled,
        IOSOutline,
        Lollipop,
        OfficeLarge,
        ColorPastel,
        Win8,
        Win10
    };
}

/*
 * Medium 0, Small 1, Large 2, matching ScreenDesignFieldSize member for member.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using NRosa.Core.Model;

namespace Synotec.Common.ServiceModel.Screens
{
    public enum ScreenDesignFontSize
    {
        Medium,
        Small,
        Large
    };
}

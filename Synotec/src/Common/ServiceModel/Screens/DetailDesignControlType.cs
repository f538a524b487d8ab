/*
 * Four control kinds; the default is titleBar (0), not none, which is last at 3.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using NRosa.Core.Model;

namespace Synotec.Common.ServiceModel.Screens
{
    public enum DetailDesignControlType
    {
        titleBar,
        sectionHeader,
        detailLine,
        none
    };
}

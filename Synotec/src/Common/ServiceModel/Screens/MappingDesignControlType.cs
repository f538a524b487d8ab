/*
 * Same first two values as the listing kinds; mapPin takes value 2.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using NRosa.Core.Model;

namespace Synotec.Common.ServiceModel.Screens
{
    public enum MappingDesignControlType
    {
        titleBar,
        filterBar,
        mapPin
    };
}

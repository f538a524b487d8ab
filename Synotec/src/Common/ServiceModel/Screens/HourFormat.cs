/*
 * Twelve- or twenty-four-hour display; Hours12 is 0 and the default.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using NRosa.Core.Model;

namespace Synotec.Common.ServiceModel.Screens
{
    public enum HourFormat
    {
        Hours12,
        Hours24
    };
}

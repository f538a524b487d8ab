/*
 * Result as raw text or Json; RawText is 0 and the default.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using NRosa.Core.Model;

namespace Synotec.Common.ServiceModel.Screens
{
    public enum ResultMode
    {
        RawText,
        Json
    };
}

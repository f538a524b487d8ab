/*
 * Read-only Icon and SubHeading; any class's inherited ToString meets the ToString member.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using NRosa.Core.Model;

namespace Synotec.Common.ServiceModel.Screens
{
    public interface IDisplayable
    {
        string ToString();
        string Icon { get; }
        string SubHeading { get; }
    }
}

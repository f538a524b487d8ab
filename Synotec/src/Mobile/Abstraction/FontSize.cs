/*
 * Enumerates three font size steps, Small, Medium and Large, in that order, so their underlying
 * values are 0, 1 and 2.
 */
using Synotec.Mobile.Dependency;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;
using Synotec.Common.Utils;
using Synotec.Common.DataTransfer.Maps;
using Synotec.Mobile.Repositories;
using Synotec.Common.DataTransfer.Menu;
using NRosa.Hosting.ServiceInterface.ServiceModel;
using Synotec.Common.Models;
using Synotec.Common.DataTransfer.Files;
using Synotec.Common.DataTransfer.Forms;

namespace Synotec.Mobile.Abstraction
{
    public enum FontSize
    {
        Small,
        Medium,
        Large,
    }
}

/*
 * Style applies to Background (0, the default) or Foreground (1).
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using NRosa.Core.Model;

namespace Synotec.Common.ServiceModel.Screens
{
    public enum ScreenDesignStyleTarget
    {
        Background,
        Foreground
    };
}

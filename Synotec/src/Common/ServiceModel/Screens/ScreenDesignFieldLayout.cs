/*
 * Three layouts: Vert is 0, Horiz 1, HorizTabOnly 2.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using NRosa.Core.Model;

namespace Synotec.Common.ServiceModel.Screens
{
    public enum ScreenDesignFieldLayout
    {
        Vert,
        Horiz,
        HorizTabOnly
    };
}

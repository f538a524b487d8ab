/*
 * Nine alignments ordered row by row, right then left then center; TopRight is 0 and the default,
 * and BottomCenter is 8.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using NRosa.Core.Model;

namespace Synotec.Common.ServiceModel.Screens
{
    public enum ScreenDesignAlignment
    {
        TopRight,
        TopLeft,
        TopCenter,
        MiddleRight,
        MiddleLeft,
        MiddleCenter,
        BottomRight,
        BottomLeft,
        BottomCenter,
    };
}

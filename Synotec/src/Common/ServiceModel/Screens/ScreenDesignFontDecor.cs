/*
 * Normal 0, Italic 1, Bold 2; Mobile.UI FontStyle swaps Italic and Bold.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using NRosa.Core.Model;

namespace Synotec.Common.ServiceModel.Screens
{
    public enum ScreenDesignFontDecor
    {
        Normal,
        Italic,
        Bold
    };
}

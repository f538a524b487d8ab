/*
 * Declares two enums: three form animations (left, right, fade) and four form views (start, end,
 * validation, entry).
 */
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Services;
using Synotec.Mobile.UI;
using Synotec.Mobile.ViewModels.FormWidgets;
using NRosa.Formmanager.Model;

namespace Synotec.Mobile.ViewModels
{
    public enum FormAnimation
    {
        Left,
        Right,
        Fade,
    }

    public enum FormView
    {
        Start,
        End,
        Validation,
        Entry,
    }
}

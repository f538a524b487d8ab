/*
 * Extends IViewModel with start-screen and title-logo flags and a Reload that returns a bool.
 */
using Synotec.Common;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Services;

namespace Synotec.Mobile.ViewModels
{
    public interface IScreenViewModel : IViewModel
    {
        bool IsStartScreen { get; }
        bool TitleLogoEnabled { get; }
        bool Reload(bool callerIsBackground, bool force);
    }
}

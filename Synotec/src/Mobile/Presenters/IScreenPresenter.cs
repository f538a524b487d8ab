/*
 * Page presenter plus start-screen and title-logo flags and a Reload taking two flags.
 */
namespace Synotec.Mobile.Presenters
{
    public interface IScreenPresenter : IPagePresenter
    {
        bool IsStartScreen { get; }
        bool TitleLogoEnabled { get; }
        void Reload(bool callerIsBackground, bool force);
    }
}

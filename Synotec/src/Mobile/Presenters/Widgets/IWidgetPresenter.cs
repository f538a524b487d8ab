/*
 * Disposable widget presenter with a parameterless Initialise.
 */
using System;

namespace Synotec.Mobile.Presenters.Widgets
{
    public interface IWidgetPresenter : IDisposable
    {
        void Initialise();
    }
}

/*
 * Holds one navigation request (target view, presenter, parameters and a boolean result callback),
 * and Exit releases them.
 */
using System;

using Synotec.Mobile.Presenters;

namespace Synotec.Mobile.Abstraction
{

    public class NavigationAction
    {
        public IPagePresenter Presenter { get; set; }
        public AppView AppView { get; set; }
        public Action<bool> Result { get; set; }
        public object[] Parameters { get; set; }

        /// <summary>
        /// The presenter is disposed before the references are dropped, and AppView is kept; a
        /// second call finds Presenter null and only clears the fields again.
        /// </summary>
        public void Exit()
        {
            Presenter?.Dispose();
            Presenter = null;
            Parameters = null;
            Result = null;
        }
        
    }

}

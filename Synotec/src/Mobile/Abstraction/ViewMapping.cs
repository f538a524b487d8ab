/*
 * Pairs an app view value with the presenter type and the view type that serve it.
 */
using System;

namespace Synotec.Mobile.Abstraction
{
    public class ViewMapping
    {
        public AppView AppView { get; set; }
        public Type PresenterType { get; set; }
        public Type ViewType { get; set; }
    }
}

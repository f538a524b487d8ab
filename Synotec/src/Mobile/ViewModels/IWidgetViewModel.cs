/*
 * A view model that also carries a settable visibility flag.
 */
using Synotec.Mobile.ViewModels.FormWidgets;

namespace Synotec.Mobile.ViewModels
{
    public interface IWidgetViewModel : IViewModel
    {
        bool IsVisible { get; set; }
    }
}

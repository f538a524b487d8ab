/*
 * Contract with a single method, ChoiceSelected_Execute, which takes an untyped object parameter,
 * so callers may pass any value.
 */
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Services;
using Synotec.Mobile.UI;
using Synotec.Mobile.ViewModels.FormWidgets;
using Synotec.Mobile.Views;
using NRosa.Formmanager.Model;
using NRosa.Formmanager.View;
using Synotec.Common.FormWidgets;

namespace NRosa.Formmanager.View
{
    public interface IChoicesWidget
    {
        void ChoiceSelected_Execute(object parameter);
    }
}

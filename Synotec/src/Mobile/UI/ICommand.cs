/*
 * Command contract: execute with a parameter, test executability, and signal changes.
 */
using System;

namespace Synotec.Mobile.UI
{
    public interface ICommand
    {
        void Execute(object parameter);
        bool CanExecute(object parameter);
        event EventHandler CanExecuteChanged;
    }
}

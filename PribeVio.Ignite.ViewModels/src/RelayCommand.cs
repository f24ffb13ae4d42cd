/*
 * Wraps a parameterless action as an ICommand for binding. CanExecute asks the optional predicate
 * and treats a missing one as always enabled, and Execute checks it again before running the
 * action. Nothing raises CanExecuteChanged by itself, so callers must call RaiseCanExecuteChanged
 * whenever the predicate's inputs change.
 */
using System;
using System.Windows.Input;

namespace PribeVio.Ignite.ViewModels
{
    /// <summary>
    /// Command that runs an action, enabled while the optional predicate holds.
    /// </summary>
    public class RelayCommand : ICommand
    {
        readonly Action _execute;
        readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute();
            }
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

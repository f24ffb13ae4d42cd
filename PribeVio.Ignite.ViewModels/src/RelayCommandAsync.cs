/*
 * Wraps an asynchronous action as an ICommand. Execute is the async void entry point that bindings
 * call, and it only awaits ExecuteAsync, which checks the optional predicate and then awaits the
 * action. Code that must wait for completion or observe exceptions should await ExecuteAsync
 * directly, because an exception escaping async void Execute cannot be caught by its caller.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PribeVio.Ignite.ViewModels
{
    /// <summary>
    /// Command that runs an asynchronous action, enabled while the optional predicate holds.
    /// </summary>
    public class RelayCommandAsync : ICommand
    {
        readonly Func<Task> _execute;
        readonly Func<bool> _canExecute;

        public RelayCommandAsync(Func<Task> execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public async void Execute(object parameter)
        {
            await ExecuteAsync();
        }

        public async Task ExecuteAsync()
        {
            // The command parameter is ignored and null is passed, because the predicate takes no
            // argument.
            if (CanExecute(null))
            {
                await _execute();
            }
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

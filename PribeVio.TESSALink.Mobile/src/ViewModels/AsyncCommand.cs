/*
 * Wraps an async Func<Task> as an ICommand. ExecuteAsync runs the action only when CanExecute
 * allows it, marks the command busy for the whole run, and raises CanExecuteChanged at the start
 * and at the end so that bound controls disable and re-enable. ICommand.Execute does not await the
 * run; it passes the task and the optional error handler to FireAndForgetSafeAsync.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PribeVio.TESSALink.Mobile.ViewModels
{
    /// <summary>
    /// Runs an asynchronous action as a command. While the action runs the command cannot run
    /// again, so a double tap does not start the same work twice.
    /// </summary>
    public class AsyncCommand : IAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;
        private readonly IErrorHandler _errorHandler;
        private bool _isExecuting;

        public event EventHandler CanExecuteChanged;

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null, IErrorHandler errorHandler = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
            _errorHandler = errorHandler;
        }

        public bool CanExecute()
        {
            // Blocked while a run is in flight. With no predicate given, the command is otherwise
            // always runnable.
            return !_isExecuting && (_canExecute?.Invoke() ?? true);
        }

        public async Task ExecuteAsync()
        {
            if (CanExecute())
            {
                try
                {
                    _isExecuting = true;
                    RaiseCanExecuteChanged();
                    await _execute();
                }
                finally
                {
                    // Cleared in finally, so an action that throws still frees the command for the
                    // next tap.
                    _isExecuting = false;
                    RaiseCanExecuteChanged();
                }
            }
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute();
        }

        void ICommand.Execute(object parameter)
        {
            // The returned task is not awaited here.
            ExecuteAsync().FireAndForgetSafeAsync(_errorHandler);
        }
    }
}

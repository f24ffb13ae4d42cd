/*
 * Typed variant of the relay command. Cast converts the untyped parameter from a binding to T
 * before the predicate and the action see it, and Execute rechecks the predicate before running
 * the action.
 */
using System;
using System.Windows.Input;

namespace PribeVio.Ignite.ViewModels
{
    /// <summary>
    /// Command that runs an action with the command parameter, enabled while the optional predicate holds.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        readonly Action<T> _execute;
        readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(Cast(parameter));
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute(Cast(parameter));
            }
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Converts in three steps. Null becomes default(T), which is 0 for int and null for
        /// reference types. An instance of T passes through unchanged. Anything else is converted
        /// to the underlying type of a Nullable&lt;T&gt;, so "3" reaches a RelayCommand&lt;int?&gt;
        /// as 3.
        /// </summary>
        static T Cast(object parameter)
        {
            if (parameter == null)
            {
                return default;
            }

            if (parameter is T value)
            {
                return value;
            }

            // Bindings hand over strings, e.g. CommandParameter="1" for a RelayCommand<int>.
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            // Enums are parsed from the parameter's ToString text. Other types go through
            // Convert.ChangeType, which throws for values it cannot convert, so an unconvertible
            // parameter throws from both CanExecute and Execute.
            return (T)(target.IsEnum ? Enum.Parse(target, parameter.ToString()) : Convert.ChangeType(parameter, target));
        }
    }
}

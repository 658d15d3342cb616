using System;
using System.Windows.Input;

namespace EMApplication.Tools
{
    /// <summary>
    /// ICommand wrapping a delegate, with an optional predicate deciding whether it may run.
    /// </summary>
    class StackCommand : ICommand
    {
        /// <summary>
        /// Create a new command that can always execute.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public StackCommand(Action<object> execute) : this(execute, null)
        {
        }

        /// <summary>
        /// Create a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public StackCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // A command must always have an action; only the predicate may be null.
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            if (_canExecute == null)
                return true;
            return _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Subscriptions are forwarded to CommandManager, so WPF requeries CanExecute on its
            // own input events instead of this class raising the event.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        readonly Action<object> _execute;
        readonly Predicate<object> _canExecute;
    }
}

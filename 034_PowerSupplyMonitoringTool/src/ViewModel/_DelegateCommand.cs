/*
 * Wraps an execute delegate and an optional predicate as an ICommand.
 */
using System;
using System.Windows.Input;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    /// <summary>
    /// A command that runs a delegate; with no canExecute it is always enabled.
    /// </summary>
    class _DelegateCommand : ICommand
    {
        private readonly Action<object> _execute_;
        private readonly Func<object, bool> _canExecute_;

        public _DelegateCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute_ = execute;
            _canExecute_ = canExecute;
        }

        /// <summary>
        /// Handlers are forwarded to CommandManager.RequerySuggested, so WPF re-queries CanExecute
        /// on its own, for example after input or focus changes.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // A null predicate means the command can always run.
            return _canExecute_ == null || _canExecute_(parameter);
        }

        public void Execute(object parameter)
        {
            _execute_(parameter);
        }
    }
}

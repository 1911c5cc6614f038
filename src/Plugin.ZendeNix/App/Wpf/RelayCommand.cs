/*
 * Adapts delegates to WPF's ICommand so view models can bind buttons to plain lambdas; any
 * exception the delegates throw is logged and swallowed.
 */
using Serilog;
using System;
using System.Windows.Input;

namespace Plugin.ZendeNix.App.Wpf
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        /// <summary>
        /// Forwarding to CommandManager.RequerySuggested lets WPF re-query CanExecute on its own
        /// input and focus events.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            try
            {
                // A null predicate means the command is always enabled; a predicate that throws
                // disables it.
                return _canExecute == null || _canExecute(parameter);
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
                return false;
            }
        }

        public void Execute(object parameter)
        {
            try
            {
                _execute(parameter);
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
            }
        }
    }
}

/*
 * ICommand implementation that hands Execute to a supplied delegate and CanExecute to an optional
 * predicate, letting view models bind buttons to their private methods.
 */
using System;
using System.Windows.Input;

namespace DrawingNotes
{
    public class ViewModelCommand : ICommand
    {
        private readonly Action<object> _executeAction;
        private readonly Predicate<object> _canExecuteAction;

        public ViewModelCommand(Action<object> executeAction)
        {
            this._executeAction = executeAction;
            this._canExecuteAction = null;
        }

        public ViewModelCommand(Action<object> executeAction, Predicate<object> canExecuteAction)
        {
            this._executeAction = executeAction;
            this._canExecuteAction = canExecuteAction;
        }

        // Forces the system to check CanExecute logic
        public event EventHandler CanExecuteChanged
        {
            // Routing subscriptions to CommandManager.RequerySuggested makes WPF re-query
            // CanExecute on its own input and focus changes, so the command never raises the event
            // itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // A command built without a predicate is always enabled.
            if (this._canExecuteAction == null)
            {
                return true;
            }
            return this._canExecuteAction(parameter);
        }

        public void Execute(object parameter)
        {
            this._executeAction(parameter);
        }   
    }
}

/*
 * Wraps a delegate as a WPF ICommand. With no predicate it can always execute, and
 * CanExecuteChanged hooks CommandManager.RequerySuggested, so WPF re-queries CanExecute on its
 * own.
 */
using System;
using System.Windows.Input;

namespace NoteBuilder.ViewModels
{
    public class ViewModelCommand : ICommand
    {
        private readonly Action<object> _executeAction;
        private readonly Predicate<object> _canExecuteAction;

        public ViewModelCommand(Action<object> executeAction)
        {
            _executeAction = executeAction;
            _canExecuteAction = null;
        }

        public ViewModelCommand(Action<object> executeAction, Predicate<object> canExecuteAction)
        {
            _executeAction = executeAction;
            _canExecuteAction = canExecuteAction;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter)
        {
            // A null predicate means enabled for any parameter; the one-argument constructor gives
            // that.
            return _canExecuteAction == null || _canExecuteAction.Invoke(parameter);
        }

        public void Execute(object parameter)
        {
            _executeAction.Invoke(parameter);
        }
    }
}

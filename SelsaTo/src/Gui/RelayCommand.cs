/*
 * Wraps an execute delegate and a can-execute predicate as a WPF command.
 */
using System;
using System.Windows.Input;

namespace SelsaTo.Gui
{
    public class RelayCommand : ICommand
    {
        private Action<object> _execute;
        private Func<object, bool> _canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // A null predicate makes the command permanently disabled.
            return _canExecute != null && _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Forwarding to RequerySuggested lets WPF's CommandManager re-check CanExecute
            // whenever it requeries.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}

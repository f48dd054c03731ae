/*
 * A WPF command that is always enabled and shuts the application down with exit code 1. Its
 * CanExecuteChanged accessors drop their handlers, so it never notifies.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace JetDrive.View.Commands
{
    public class CloseApplicationCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            Application.Current.Shutdown(1);
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }
    }
}

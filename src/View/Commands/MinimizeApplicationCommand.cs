using System;
using System.Windows;
using System.Windows.Input;

namespace JetDrive.View.Commands
{
    public class MinimizeApplicationCommand : ICommand
    {
        /// <summary>
        /// After minimizing, bound controls are told to ask CanExecute again and disable while the
        /// window is minimized. CanExecuteChanged rides on CommandManager.RequerySuggested, so they
        /// ask again, and enable, once the restored window gets focus or input.
        /// </summary>
        public void Execute(object parameter)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            CommandManager.InvalidateRequerySuggested();
        }

        public bool CanExecute(object parameter)
        {
            // False only while the main window is minimized.
            return Application.Current.MainWindow.WindowState != WindowState.Minimized;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}

/*
 * Each run maximizes the main window, or restores it to normal if it was maximized, so a minimized
 * window also goes to maximized. The command is always enabled.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace JetDrive.View.Commands
{
    public class ToggleApplicationSizeCommand : ICommand
    {
        public void Execute(object parameter)
        {
            Application.Current.MainWindow.WindowState = Application.Current.MainWindow.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            // Raised after every toggle, even though CanExecute stays true.
            if(CanExecuteChanged!=null)
                CanExecuteChanged(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}

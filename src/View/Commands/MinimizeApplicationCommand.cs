using System;
using System.Windows;
using System.Windows.Input;

namespace JetDrive.View.Commands
{
    public class MinimizeApplicationCommand : ICommand
    {
        /// <summary>
        /// After minimizing, CanExecuteChanged is raised so bound controls ask CanExecute again and
        /// disable while the window is minimized.
        /// </summary>
        public void Execute(object parameter)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            if (this.CanExecuteChanged != null)
            {
                this.CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter)
        {
            // False only while the main window is minimized.
            return Application.Current.MainWindow.WindowState != WindowState.Minimized;
        }

        public event EventHandler CanExecuteChanged;
    }
}

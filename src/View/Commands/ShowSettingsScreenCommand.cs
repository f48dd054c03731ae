/*
 * An always-enabled WPF command whose Execute raises its own showSettings event, and does nothing
 * when that has no subscriber. It never raises CanExecuteChanged.
 */
using System;
using System.Windows.Input;

namespace JetDrive.View.Commands
{
    public class ShowSettingsScreenCommand : ICommand
    {
        public delegate void ShowSettings();

        public event ShowSettings showSettings;

        public void Execute(object parameter)
        {
            if(showSettings!=null)showSettings();
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}

using JetDrive.HddCheck;
using JetDrive.Helper;
using JetDrive.Model;
using JetDrive.View.Controls.CheckedListBox;
using JetDrive.Defragmentation;
using JetDriveDefrag.DefragCore;
using CytaLin;
using System;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using AlbeLix.Helper;
using JetDrive.Helper.DriveScheduler;

namespace JetDrive.View.Views
{
    /// <summary>
    /// Interaktionslogik für SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Saved straight away, unlike the schedule and shutdown choices, which are only set in
        /// memory.
        /// </summary>
        private void updatecheck_Click(object sender, RoutedEventArgs e)
        {
            Settings.Instance.checkForUpdatesOnStart = updatecheck.IsChecked.Value;
            Settings.Instance.Save();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            updatecheck.IsChecked = Settings.Instance.checkForUpdatesOnStart;
            shutdown.IsChecked = Settings.Instance.shutdownafterfinished;
            versionInfo.Content = "Version " + App.GetAppInformation().Version;

            // 0 means off, 1 daily, 2 weekly. Any other value leaves all three radio buttons
            // unchecked.
            if (Settings.Instance.autodefragType == 0)
            {
                schedule_off.IsChecked = true;
                schedule_weekly.IsChecked = false;
                schedule_daily.IsChecked = false;
            }
            else if (Settings.Instance.autodefragType == 1)
            {
                schedule_daily.IsChecked = true;
                schedule_off.IsChecked = false;
                schedule_weekly.IsChecked = false;
            }
            else if(Settings.Instance.autodefragType == 2)
            {
                schedule_weekly.IsChecked = true;
                schedule_off.IsChecked = false;
                schedule_daily.IsChecked = false;
            }
        }

        private void btnSupport_Click(object sender, RoutedEventArgs e)
        {
            InternetHelper.OpenUrl(Localizer.Translate("supportURL"));
        }

        /// <summary>
        /// Only sets the value; there is no Save call here.
        /// </summary>
        private void schedule_off_Click(object sender, RoutedEventArgs e)
        {
            Settings.Instance.autodefragType = 0;
        }

        private void schedule_daily_Click(object sender, RoutedEventArgs e)
        {
            Settings.Instance.autodefragType = 1;
        }

        private void schedule_weekly_Click(object sender, RoutedEventArgs e)
        {
            Settings.Instance.autodefragType = 2;
        }

        private void shutdown_Click(object sender, RoutedEventArgs e)
        {
            // The cast throws on null. A CheckBox that is not IsThreeState only switches between
            // true and false.
            Settings.Instance.shutdownafterfinished = (bool)shutdown.IsChecked;
        }
    }
}

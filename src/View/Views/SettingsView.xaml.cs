/*
 * Settings screen: on load it fills its controls from the shared Settings.Instance, and each click
 * handler writes one value back. The drive list has one checkable item per fixed drive; ticking or
 * unticking an item adds or removes its root name in Settings.Instance.autodefrag. The three
 * schedule controls map to autodefragType values 0, 1 and 2.
 */
using JetDrive.HddCheck;
using JetDrive.Helper;
using JetDrive.Model;
using JetDrive.View.Controls.CheckedListBox;
using JetDrive.Defragmentation;
using JetDriveDefrag.DefragCore;
using System;
using System.ComponentModel;
using System.IO;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using AlbeLix.Helper;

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

        private void updatecheck_Click(object sender, RoutedEventArgs e)
        {
            Settings.Instance.checkForUpdatesOnStart = updatecheck.IsChecked.Value;
            // Only this handler calls Save; the other handlers change Settings.Instance in memory
            // only.
            Settings.Instance.Save();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            updatecheck.IsChecked = Settings.Instance.checkForUpdatesOnStart;
            shutdown.IsChecked = Settings.Instance.shutdownafterfinished;
            versionInfo.Content = "Version " + App.GetAppInformation().Version;

            // One item for each fixed drive, ticked when it is among the drives to defragment
            // automatically.
            listBox_select.ItemsList.Clear();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.Fixed)
                {
                    // Ticked when autodefrag already holds the drive name, such as "C:\". The
                    // handler is attached after the initial state is set, so loading the screen
                    // adds nothing to the list.
                    CheckedListItem<Item> item = new CheckedListItem<Item>(new Item() { Name = drive.Name }, Settings.Instance.autodefrag.Contains(drive.Name));
                    item.PropertyChanged += autodefragItem_PropertyChanged;
                    listBox_select.ItemsList.Add(item);
                }
            }

            // 0 is off, 1 is daily and 2 is weekly; any other value leaves all three controls as
            // they are.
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

        /// <summary>
        /// Keeps Settings.autodefrag in step with the ticked drives.
        /// </summary>
        private void autodefragItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CheckedListItem<Item> item = (CheckedListItem<Item>)sender;
            // Runs on every property change of the item and reads IsChecked again, so the name is
            // added or removed to match the tick.
            if (item.IsChecked)
            {
                Settings.Instance.autodefrag.Add(item.Item.Name);
            }
            else
            {
                Settings.Instance.autodefrag.Remove(item.Item.Name);
            }
        }

        private void btnSupport_Click(object sender, RoutedEventArgs e)
        {
            // The support address comes from the localized "supportURL" string.
            InternetHelper.OpenUrl(Localizer.Translate("supportURL"));
        }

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
            // The cast throws if IsChecked is null.
            Settings.Instance.shutdownafterfinished = (bool)shutdown.IsChecked;
        }
    }
}

/*
 * Drive-list screen: it builds one checkable entry per local volume, then shows used and free
 * space for the ticked entries as text and as a bar image. On load it shows a spinner, runs
 * refreshDrives, and subscribes to driveWatcher so that later drive changes run it again.
 * refreshDrives works on a new thread holding the static refreshdrivelock. It matches each volume
 * from the shared DefragFactory against the disks from HddType by drive name, and builds every
 * entry on the UI thread through Dispatcher.Invoke. Its last UI step, and every entry click, call
 * refreshDriveStatusGraphicValues, which sums the ticked entries and picks the bar image through
 * setgraphicPercent.
 */
using JetDrive.Defragmentation;
using JetDrive.Helper;
using JetDrive.HddCheck;
using System.Threading;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Management;
using JetDrive.Model;
using AbLog;
using JetDriveDefrag.DefragCore;
using Microsoft.Win32;
using System.IO;

namespace JetDrive.View.Views
{
    public partial class MainView : UserControl
    {
        #region Locks

        /// <summary>
        /// Static, so every MainView shares it. Each refresh thread holds it from start to finish,
        /// so a refresh started while another runs waits, then rebuilds the list once more.
        /// </summary>
        public static readonly object refreshdrivelock = new object();

        #endregion

        #region Vars

        /// <summary>
        /// Static and shared by every MainView. refreshDrives takes the volume list from its
        /// FetchVolumes, which is keyed by int; only the values are used.
        /// </summary>
        public static DefragFactory df = new DefragFactory();
        /// <summary>
        /// Root of the drive holding the system directory, lowercased; for example, a system
        /// directory of C:\Windows\system32 gives "c:\". refreshDrives compares it with each
        /// lowercased drive name to find the volume that also gets the registry entry.
        /// </summary>
        private string windrive = Directory.GetDirectoryRoot(Environment.SystemDirectory).ToLower();

        #endregion

        #region Properties

        /// <summary>
        /// Started in UserControl_Loaded; each drivesChanged event runs refreshDrives again.
        /// </summary>
        public DriveWatcher driveWatcher = new DriveWatcher();
        #endregion

        #region Initialisation

        public MainView()
        {
            InitializeComponent();
        }

        #endregion

        #region connect to UI Elements

        /// <summary>
        /// Sets a control directly, so it has to run on the UI thread; calls from background
        /// threads go through Dispatcher.Invoke.
        /// </summary>
        public void setStatus(String status)
        {
            lblStatus.Content = status;
        }

        #endregion

        #region EventHandlers
        /// <summary>
        /// The first refresh starts before the watcher is started and subscribed; after that,
        /// refreshes come only from drivesChanged.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateLayout();
            // Blue arc, thickness 2. The loader stays visible until the final UI step of
            // refreshDrives hides it.
            circleLoader.setArcColor(Brushes.Blue);
            circleLoader.setArcThickness(2);
            circleLoader.show();
            setStatus(Localizer.Translate("analyze"));
            refreshDrives();
            driveWatcher.startWatcher();
            driveWatcher.drivesChanged += () => 
            {
                // The event may be raised off the UI thread. Either branch only starts another
                // refresh thread, because refreshDrives returns at once.
                if (needToUseDispatcher())
                {
                    Dispatcher.Invoke(new Action(() => { refreshDrives(); }));
                }
                else
                {
                    refreshDrives();
                }
            };
        }

        /// <summary>
        /// Returns at once, because the work runs on a new thread. That thread disables and clears
        /// the list, then builds it again entry by entry on the UI thread and appends the registry
        /// entry last. A final UI step hides the loader, re-enables the list and the defrag button,
        /// and recomputes the space totals.
        /// </summary>
        public void refreshDrives()
        {
            Thread t = new Thread(new ThreadStart(() =>
            {
                // Held until the finally block, so concurrent calls rebuild the list one after
                // another instead of interleaving Clear and Add.
                Monitor.Enter(refreshdrivelock);
                try
                {
                    if (needToUseDispatcher())
                    {
                        // The list stays disabled while it is rebuilt and is re-enabled in the
                        // final UI step.
                        Dispatcher.Invoke(new Action(() => { lbx1.IsEnabled = false; }));
                    }
                    else
                    {
                        lbx1.IsEnabled = false;
                    }
                    HddCheck.HddType ht = new HddCheck.HddType();


                    List<Hdd> hdds = ht.getDrives(false);

                    Dictionary<int, DriveObject> drives = df.FetchVolumes();

                    // Set on the UI thread inside the per-volume Invoke and read in a later
                    // Invoke. Dispatcher.Invoke waits for the lambda to finish, so the value is in
                    // place before that read. If several volumes matched the system root, the last
                    // one assigned is the one added.
                    JetDrive.View.Controls.Titlebar.CheckListEntry registry = null;

                    if (needToUseDispatcher())
                    {
                        // Old entries are removed before any new one is added, so each refresh
                        // starts from an empty list.
                        Dispatcher.Invoke(new Action(() => { lbx1.Items.Clear(); }));
                    }
                    else
                    {
                        lbx1.Items.Clear();
                    }

                    // For each volume, the first disk whose Drive.Name equals the volume's
                    // driveLetter plus a backslash is taken; for example, driveLetter "D:" matches
                    // "D:\". CD-ROM, network and RAM drives and null names are skipped. The break
                    // below stops at the first match, so each volume gets at most one entry.
                    foreach (var dobj in drives.Values)
                    {
                        for (int i = 0; i < hdds.Count; i++)
                        {
                            try
                            {
                                if (hdds[i].volumeName != null
                                    && hdds[i].Drive != null
                                    && hdds[i].Drive.DriveType != DriveType.CDRom
                                    && hdds[i].Drive.DriveType != DriveType.Network
                                    && hdds[i].Drive.DriveType != DriveType.Ram
                                    && hdds[i].Drive.Name != null
                                    && dobj != null
                                    && dobj.driveLetter != null
                                    && hdds[i].Drive.Name.Equals(dobj.driveLetter + "\\"))
                                {
                                    // Entries are UI elements that need FindResource and lbx1, so
                                    // they are built on the UI thread. Invoke blocks this thread
                                    // until the lambda ends, so the captured i still points at the
                                    // matched disk when the lambda reads it.
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        try
                                        {
                                            // Disk details come from the HddType result, while
                                            // volumeName and driveObject come from the
                                            // DefragFactory volume.
                                            DriveObjectHdd dobjh = new DriveObjectHdd();
                                            dobjh.determinedType = hdds[i].determinedType;
                                            dobjh.Drive = hdds[i].Drive;
                                            dobjh.fileType = hdds[i].fileType;
                                            dobjh.serialNumber = hdds[i].serialNumber;
                                            dobjh.volumeName = dobj.volumeName;
                                            dobjh.driveObject = dobj;
                                            dobjh.parentOf = hdds[i].parentOf;
                                            dobjh.seek = hdds[i].seek;
                                            dobjh.rotation = hdds[i].rotation;

                                            JetDrive.View.Controls.Titlebar.CheckListEntry item = null;

                                            // The system drive gets an extra registry entry,
                                            // ticked by default, besides its normal entry below.
                                            // Clicking it recomputes the space totals.
                                            if (dobjh.Drive.Name.ToLower().Equals(windrive))
                                            {
                                                registry = new View.Controls.Titlebar.CheckListEntry(
                                                dobjh,
                                                true,
                                                true,
                                                (Brush)FindResource("ButtonColor"),
                                                Brushes.White,
                                                true
                                                );

                                                registry.Visibility = Visibility.Visible;
                                                registry.Enabled = true;
                                                // Sized once to the list's current ActualWidth minus
                                                // 20.
                                                registry.Width = lbx1.ActualWidth - 20;
                                                registry.checkedField = true;
                                                registry.lblDescription.SetResourceReference(ContentControl.ContentProperty, "JetDrive.defragRegistry");
                                                registry.clicked += (obj, hddx) => { refreshDriveStatusGraphicValues(); };
                                            }

                                            // If this constructor throws, its error is logged and item
                                            // stays null. The Width assignment below then throws into
                                            // the outer catch, and this volume gets no entry.
                                            try 
                                            { 
                                                item = new View.Controls.Titlebar.CheckListEntry(
                                                                                dobjh,
                                                                                true,
                                                                                true,
                                                                                (Brush)FindResource("ButtonColor"),
                                                                                Brushes.White,
                                                                                false
                                                                                );

                                                if(dobjh.Drive.DriveType == DriveType.Removable)
                                                {
                                                    item.Enabled = true;
                                                    item.lblDescription.SetResourceReference(ContentControl.ContentProperty, "JetDrive.ssdusb");
                                                }


                                                // The detected type chooses the label and the
                                                // default tick. NON_SSD and UNSURE entries start
                                                // ticked, while SSD and any other type start
                                                // unticked; every branch enables the entry and sets
                                                // its label.
                                                if (dobjh.determinedType == Hdd.HddDeterminedType.SSD)
                                                {
                                                    item.Enabled = true;
                                                    item.lblDescription.SetResourceReference(ContentControl.ContentProperty, "JetDrive.ssdnodefrag");
                                                }
                                                else if (dobjh.determinedType == Hdd.HddDeterminedType.NON_SSD) 
                                                {
                                                    item.Enabled = true;
                                                    item.lblDescription.SetResourceReference(ContentControl.ContentProperty, "JetDrive.normalhdd");
                                                    item.checkedField = true;
                                                }
                                                else if (dobjh.determinedType == Hdd.HddDeterminedType.UNSURE) 
                                                {
                                                    item.Enabled = true;
                                                    item.lblDescription.SetResourceReference(ContentControl.ContentProperty, "JetDrive.ssdusb");
                                                    item.checkedField = true;
                                                }
                                                else
                                                {
                                                    item.Enabled = true;
                                                    item.lblDescription.SetResourceReference(ContentControl.ContentProperty, "JetDrive.ssdusb");
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Instance.Error("Error happened when trying to refresh drives:", ex);
                                            }

                                            // Sized like the registry entry, to the list's current
                                            // width minus 20.
                                            item.Width = lbx1.ActualWidth - 20;

                                            // Each click recomputes the totals from the current
                                            // ticks.
                                            item.clicked += (obj, hddx) => { refreshDriveStatusGraphicValues(); };
                                            item.Visibility = Visibility.Visible;

                                            lbx1.Items.Add(item);
                                        }
                                        catch(Exception ex)
                                        {
                                            Log.Instance.Error("Error happened when trying to refresh drives:", ex);
                                        }
                                    }));
                                    // Stops checking other disks once this volume has its entry.
                                    break;
                                }
                            }
                            catch(Exception ex)
                            {
                                // A failure for one disk is logged, and the search goes on with
                                // the next disk.
                                Log.Instance.Error("Error happened when trying to refresh drives:", ex);
                            }
                        }
                    }
                

                    // Appended after every drive entry, so when present the registry entry is
                    // always last in the list.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (registry != null) 
                        {
                            lbx1.Items.Add(registry);
                        }
                    }));

                    #region Animation ...
                    // Final UI step: hides the loader, shows "rdy", starts the fade-in storyboard
                    // when needed, re-enables the controls and fills in the totals.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        this.circleLoader.hide();

                        setStatus(Localizer.Translate("rdy"));

                        // Clears the status after 3000 ms on a separate thread, so this UI
                        // callback does not wait. Any exception from that Invoke is ignored.
                        new Thread(new ThreadStart(() =>
                        {
                            Thread.Sleep(3000);
                            try { Dispatcher.Invoke(new Action(() => { setStatus(""); })); } catch (Exception exx) {}
                        })).Start();

                        // The "sb" storyboard starts only while both HddView and lbx1 have opacity
                        // 0.
                        if (HddView.Opacity == 0 && lbx1.Opacity == 0)
                        {
                            Storyboard sb = (Storyboard)TryFindResource("sb");
                            sb.Begin();
                        }

                        // Enabled here; refreshDriveStatusGraphicValues then sets it again based
                        // on whether any entry is ticked.
                        DefragButton.IsEnabled = true;
                        lbx1.IsEnabled = true;
                        refreshDriveStatusGraphicValues();
                    }));
                    #endregion
                }
                catch (Exception ex)
                {
                    // Errors outside the per-disk catches are logged here. If one occurs before
                    // the final UI step, the list stays disabled and the loader stays visible
                    // until a later refresh.
                    Log.Instance.Error("Error happened when trying to refresh drives:", ex);
                }
                finally
                {
                    Monitor.Exit(refreshdrivelock);
                }
            }));
            t.Start();
        }

        /// <summary>
        /// Reads lbx1 directly, so it runs on the UI thread; each item is cast to CheckListEntry,
        /// the only type refreshDrives adds. The first pass sets hatwas when any entry is ticked,
        /// and sets exAnzeigen when a ticked entry is not the registry entry. The defrag button is
        /// enabled exactly when hatwas is set.
        /// </summary>
        public void refreshDriveStatusGraphicValues()
        {
            double free = 0;
            double full = 0;
            
            bool exAnzeigen = false;
            bool hatwas = false;

            for (int i=0; i < lbx1.Items.Count; i++)
            {
                
                JetDrive.View.Controls.Titlebar.CheckListEntry l = (JetDrive.View.Controls.Titlebar.CheckListEntry)lbx1.Items[i];

                if (l.checkedField)
                {
                    if (!l.isRegistryDefrag) { exAnzeigen = true; }
                    hatwas = true;
                }
                               
            }

            if (hatwas) 
            {
                DefragButton.IsEnabled = true;             
            } 
            else
            {
                DefragButton.IsEnabled = false;
            }

            if (lbx1.Items.Count > 0)
            {
                for (int i = 0; i < lbx1.Items.Count; i++)
                {
                    JetDrive.View.Controls.Titlebar.CheckListEntry l = (JetDrive.View.Controls.Titlebar.CheckListEntry)lbx1.Items[i];

                    // Sums only the ticked drive entries. When no drive entry is ticked
                    // (exAnzeigen false), every drive entry counts instead. The registry entry
                    // never counts.
                    if (l.checkedField || exAnzeigen == false)
                    { 
                        if (!l.isRegistryDefrag)
                        {
                            try
                            {
                                // DriveInfo throws when a drive is not ready; such a drive is left
                                // out of the sums.
                                free += l.hddObject.Drive.TotalFreeSpace;
                                full += l.hddObject.Drive.TotalSize;
                            }
                            catch (Exception ex)
                            {                             
                            }
                        }
                    }
                }

                // full now holds used bytes: total size minus free space.
                full = full - free;

                string sz1 = "GB";
                string sz2 = "GB";

                // Converted to binary gigabytes by dividing by 1024 three times.
                free = free / 1024 / 1024 / 1024;
                full = full / 1024 / 1024 / 1024;
                // Taken while both are still in GB.
                int percent = (int)Math.Round((full / (free + full)) * 100, 0);

                // Example: 100 GB free and 300 GB used give a percent of 300 / 400 * 100 = 75.
                // Each value switches to TB on its own above 1000; for example, 1500 GB becomes
                // 1.46 and shows as 1 TB after the rounding below.
                if (free > 1000)
                {
                    free = free / 1024;
                    sz1 = "TB";
                }

                if (full > 1000)
                {
                    full = full / 1024;
                    sz2 = "TB";
                }

                // Rounded to whole units only after the unit is chosen; the percent above was
                // computed before this rounding.
                full = Math.Round(full, 0);
                free = Math.Round(free, 0);

                // When called from refreshDrives or the click handlers, this already runs on the
                // UI thread, where these Invoke calls run their lambdas directly.
                Dispatcher.Invoke(new Action(() =>
                {
                    hddInfoLeft.Text = full + " " + sz2 + " " + Localizer.Translate("used");
                }));
                Dispatcher.Invoke(new Action(() =>
                {
                    hddInfoRight.Text = free + " " + sz1 + " " + Localizer.Translate("left");
                }));
                Dispatcher.Invoke(new Action(() =>
                {
                    UpdateLayout();
                }));

                // Tests the rounded values. When both round to 0, for example with no space
                // counted, the bar is set for 0 instead of the computed percent.
                if (free == 0 && full == 0)
                {
                    setgraphicPercent(0);
                }
                else
                {
                    setgraphicPercent(percent);
                }
            }
            UpdateLayout();
        }

        /// <summary>
        /// Each threshold that passes overwrites the image, so the last one wins: 75 ends at bar70,
        /// 5 at bar10, and 100 or more at bar100. A percent of 0 or less sets nothing, so the
        /// previous image stays.
        /// </summary>
        private void setgraphicPercent(int percent)
        {
            if (percent > 0)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    balken.Source = new BitmapImage(new Uri("pack://application:,,,/JetDrive;component/Resources/Images/bar10.png", UriKind.Absolute));
                }));
            }
            if (percent >= 20)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    balken.Source = new BitmapImage(new Uri("pack://application:,,,/JetDrive;component/Resources/Images/bar20.png", UriKind.Absolute));
                }));
            }

            if (percent >= 30)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    balken.Source = new BitmapImage(new Uri("pack://application:,,,/JetDrive;component/Resources/Images/bar30.png", UriKind.Absolute));
                }));
            }

            if (percent >= 40)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    balken.Source = new BitmapImage(new Uri("pack://application:,,,/JetDrive;component/Resources/Images/bar40.png", UriKind.Absolute));
                }));
            }

            if (percent >= 50)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    balken.Source = new BitmapImage(new Uri("pack://application:,,,/JetDrive;component/Resources/Images/bar50.png", UriKind.Absolute));
                }));
            }

            if (percent >= 60)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    balken.Source = new BitmapImage(new Uri("pack://application:,,,/JetDrive;component/Resources/Images/bar60.png", UriKind.Absolute));
                }));
            }

            if (percent >= 70)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    balken.Source = new BitmapImage(new Uri("pack://application:,,,/JetDrive;component/Resources/Images/bar70.png", UriKind.Absolute));
                }));
            }

            if (percent >= 80)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    balken.Source = new BitmapImage(new Uri("pack://application:,,,/JetDrive;component/Resources/Images/bar80.png", UriKind.Absolute));
                }));
            }

            if (percent >= 90)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    balken.Source = new BitmapImage(new Uri("pack://application:,,,/JetDrive;component/Resources/Images/bar90.png", UriKind.Absolute));
                }));
            }

            if (percent >= 100)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    balken.Source = new BitmapImage(new Uri("pack://application:,,,/JetDrive;component/Resources/Images/bar100.png", UriKind.Absolute));
                }));
            }
        }

        /// <summary>
        /// True when called from a thread other than this control's dispatcher thread. If the check
        /// throws, it answers false and the caller touches the control directly.
        /// </summary>
        private Boolean needToUseDispatcher()
        {
            try
            {
                if (!this.Dispatcher.CheckAccess()) { return true; }
                else { return false; }
            }
            catch(Exception ex) { return false; }
        }

        #endregion
    }
}

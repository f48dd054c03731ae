/*
 * The main application window, which switches between MainView, SettingsView and DefragView and
 * runs defragmentation of the checked drives and the registry one entry at a time. The Defrag
 * button queues the checked entries in defragList. defragNext starts the next entry and is called
 * again when DefragCoreInterface.defragAction reports DefragStop or
 * DefragView.registryDefragStatus reports stopped, until the queue is empty and defragComplete
 * resets everything. currentStatus is read and written by UI handlers, these callbacks and the
 * close thread, and it decides whether a callback continues the queue or ends a canceled run.
 * Loaded also restores the saved window position, wires the title-bar buttons and sends an API
 * call on the thread pool.
 */
using JetDrive.Defragmentation;
using JetDrive.Model;
using JetDrive.View.Controls.Titlebar;
using JetDrive.View.Views;
using JetDrive.View.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using JetDrive.View.Controls;
using AbLog;
using System.Windows.Media.Animation;
using JetDriveDefrag.DefragCore;
using System.IO;
using AbRegistration;
using JetDrive.Helper;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using System.Collections;
using AbApi.Models;
using AbCommons.Models;
using AbDefault;
using AbApi;
using JetDrive.Api;

namespace JetDrive.View.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Run phase: the Defrag button sets defrag_started, start callbacks set defragging or
        /// defragging_registry, cancelling sets canceling_defrag, and defragComplete returns to
        /// started.
        /// </summary>
        enum Status
        {
            started, defrag_started, defragging, defragging_registry, loading, reading_drives, canceling_defrag
        }

        /// <summary>
        /// Filled by show with the control that was showing before, so the settings OK button can
        /// return to it.
        /// </summary>
        UserControl lastControl;
        UserControl currentControl;

        /// <summary>
        /// Filled in list order with the checked entries from MainView.lbx1 and consumed one entry
        /// per defragNext call; it is cleared when a run is canceled and when it completes.
        /// </summary>
        Queue<CheckListEntry> defragList = new Queue<CheckListEntry>();

        Status currentStatus = Status.started;

        /// <summary>
        /// The system directory's drive root in lower case, e.g. "C:\Windows\system32" gives "c:\".
        /// </summary>
        string windrive = Directory.GetDirectoryRoot(Environment.SystemDirectory).ToLower();

        /// <summary>
        /// After a canceled run reaches DefragStop, a true value closes the window once
        /// defragComplete has run.
        /// </summary>
        bool closeRequested = false;

        /// <summary>
        /// The entry defragNext started last; the cancel button acts only while this is non-null.
        /// </summary>
        DriveObjectHdd currentHddToDefrag;

        /// <summary>
        /// The interface returned by DefragView.startDefrag for the last drive; defragAction is
        /// subscribed to it and unsubscribed in defragComplete.
        /// </summary>
        JetDriveDefrag.DefragCore.DefragCoreInterface dci;

        /// <summary>
        /// Guards against subscribing the registry status handler twice. defragComplete unsubscribes
        /// the handlers and resets this flag, so each run subscribes exactly once.
        /// </summary>
        bool dfActionadded = false;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hides the current control, shows ctrl and shifts the old current into lastControl; e.g.
        /// MainView then SettingsView leaves lastControl = MainView.
        /// </summary>
        private void show(UserControl ctrl)
        {
            if (currentControl != null)
            {
                currentControl.Visibility = Visibility.Hidden;
            }

            ctrl.Visibility = Visibility.Visible;
            
            lastControl = currentControl;
            currentControl = ctrl;
        }

        private void hide(UserControl ctrl)
        {
            if (lastControl != null)
            {
                lastControl.Visibility = Visibility;
            }

            ctrl.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// A saved X or Y of 0 counts as no saved position, e.g. (0, 200) centers the window on
        /// screen.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.lastWindowPos.X == 0 || Settings.Instance.lastWindowPos.Y == 0)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                Left = Settings.Instance.lastWindowPos.X;
                Top = Settings.Instance.lastWindowPos.Y;
            }

            UpdateLayout();
            Show();

            // Closing disables the window, stops any running defrag, shows the buy form, and
            // leaves the real close to a background thread.
            titleBar.Close.Click += new RoutedEventHandler(delegate (object o, RoutedEventArgs args) {
                IsEnabled = false;

                if(currentStatus != Status.started)
                {
                    stopDefragging();
                }

                BuyFormViewer bfv = new BuyFormViewer(true);
                bfv.Visibility = Visibility.Visible;
                bfv.trialovertxt.Text = Localizer.Translate("Buy_InfoText");
                bfv.trialovertxt.Text += " " + Settings.Instance.daysLeft + " " + Localizer.Translate("daysleft");

                // Polling here instead of on the UI thread keeps the dispatcher free to show the
                // buy form and run the callbacks that bring currentStatus back to started.
                Thread t = new Thread(new ThreadStart(() => {

                    if (bfv != null)
                    {
                        while (!bfv.IsVisible)
                        {
                            Thread.Sleep(1);
                        }
                    }

                    // Waits until a running defrag has been wound down by defragComplete.
                    while (currentStatus != Status.started)
                    {
                        Thread.Sleep(10);
                    }

                    if (bfv != null)
                    {
                        while (bfv.IsVisible)
                        {
                            Thread.Sleep(10);
                        }
                    }

                    // The drive watcher is stopped before the main window closes.
                    MainView.driveWatcher.stopWatcher();

                    try
                    {
                        if (App.mainWindow != null)
                        {
                            Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                try
                                {
                                     // Checked again inside the delegate because it runs later, on
                                     // the UI thread.
                                     if (App.mainWindow != null)
                                         App.mainWindow.Close();
                                }
                                catch (Exception ex)
                                {
                                    AbLog.Log.Instance.Error(ex);
                                }
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        AbLog.Log.Instance.Error(ex);
                    }
                }));
                t.Start();
            });

            titleBar.Minimize.Click += new RoutedEventHandler(delegate (object o, RoutedEventArgs args) {
                WindowState = WindowState.Minimized;
            });

            titleBar.Settings.Click += new RoutedEventHandler(delegate (object o, RoutedEventArgs args) {
                // Only switching when the settings view is hidden stops a second click from
                // storing SettingsView itself in lastControl, which would make OK return to
                // settings.
                if (SettingsView.Visibility == Visibility.Hidden)
                {
                    show(SettingsView);
                }
            });

            SettingsView.btnOkCancel.Click += new RoutedEventHandler(delegate (object o, RoutedEventArgs args) {
                // show(lastControl) goes back to the control that was showing before settings
                // opened.
                show(lastControl);
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    if (App.mainWindow != null && App.mainWindow.MainView != null)
                    {
                        App.mainWindow.MainView.refreshDriveStatusGraphicValues();
                    }
                });
                
            });

            MainView.DefragButton.Click += new RoutedEventHandler(delegate (object o, RoutedEventArgs args) {

                try
                {
                    // Ignored unless the window is idle, so a running batch cannot be queued a
                    // second time.
                    if (currentStatus == Status.started)
                    {
                        bool hddcheckbox = false;

                        for (int i = 0; i < MainView.lbx1.Items.Count; i++)
                        {
                            CheckListEntry chk = (CheckListEntry)MainView.lbx1.Items[i];

                            if (chk.checkedField)
                            {
                                defragList.Enqueue(chk);
                                hddcheckbox = true;

                                show(DefragView);
                                // Overwrites the MainView that show has just stored, so
                                // lastControl points at the defrag view.
                                lastControl = DefragView;
                                DefragView.circleLoader.show();
                            }
                        }

                        // With nothing checked, no entry is queued, the status stays started and
                        // nothing runs.
                        if (hddcheckbox)
                        {
                            currentStatus = Status.defrag_started;
                            defragNext();
                        }
                    }
                }
                catch(Exception ex)
                {
                    AbLog.Log.Instance.Error(ex);
                    // Any failure while starting a run shuts the application down.
                    Application.Current.Shutdown();
                }
            });

            DefragView.btnCancel.Click += new RoutedEventHandler(delegate (object o, RoutedEventArgs args) {

                try
                {
                    // The window stays disabled until defragComplete re-enables it.
                    IsEnabled = false;

                    if (currentStatus != Status.canceling_defrag)
                    {
                        DefragView.circleLoader.show();

                        if (currentHddToDefrag != null)
                        {
                            // While a start callback may still come, the stop is sent now;
                            // otherwise only the state is marked, and the next started or
                            // AnalyzeStart callback sees canceling_defrag and calls
                            // stopDefragging.
                            if (currentStatus == Status.defragging || currentStatus == Status.defragging_registry || currentStatus == Status.defrag_started)
                            {
                                stopDefragging();
                            }
                            else
                            {
                                showWaitingScreen();
                                currentStatus = Status.canceling_defrag;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    AbLog.Log.Instance.Error(ex);
                    Application.Current.Shutdown();
                }
            });

            show(MainView);

            var appinformations = App.GetAppInformation();
            // Read here on the UI thread: the thread pool may not touch the control.
            bool mainViewVisible = MainView != null && MainView.Visibility == Visibility.Visible;

            // The API call runs on the thread pool so the window finishes loading without waiting
            // for the network; failures of Call are only logged.
            ThreadPool.QueueUserWorkItem(delegate
            {
                if (mainViewVisible)
                {
                    var apiCall = new AbApiCall(Log.Instance, false);
                    // ToDictionary needs each LanguageName to be unique; a duplicate throws here,
                    // before the try below.
                    apiCall.Settings = new JetDriveRequestSetting(AbApiDefault.DefaultRequestSettings(
                            appinformations, AbLanguage.LanguageHelper.Instance.SelectedLanguage.LanguageName,
                            AbLanguage.LanguageHelper.Instance.Languages.ToDictionary(languageMeta => languageMeta.LanguageName,
                                languageMeta => languageMeta.Version)),
                        AbRegistration.Model.Api.RegistrationApi.GetUser()
                    );

                    apiCall.ResponseExecution = new JetDriveResponseExecution(AbApiDefault.GetDefaultAbApiEventHandlers());

                    try
                    {
                        apiCall.Call();
                    }
                    catch (Exception ex)
                    {
                        AbLog.Log.Instance.Error(ex);
                    }
                }
            });
        }

        /// <summary>
        /// The worker thread only forwards to the dispatcher, so a caller on the UI thread is not
        /// blocked, and the screen appears once the dispatcher is free again.
        /// </summary>
        private void showWaitingScreen()
        {
            Thread t = new Thread(new ThreadStart(() => {
                Dispatcher.Invoke((Action)delegate
                {
                    DefragView.WaitingScreen.Visibility = Visibility.Visible;
                    DefragView.WaitingScreen.cl.show();
                });
            }));
            t.Start();
        }

        private void hideWaitingScreen()
        {
            Thread t = new Thread(new ThreadStart(() => {
                Dispatcher.Invoke((Action)delegate
                {
                    DefragView.WaitingScreen.Visibility = Visibility.Hidden;
                    DefragView.WaitingScreen.cl.hide();
                });
            }));
            t.Start();
        }

        /// <summary>
        /// Clears the status and time labels of the defrag view on the UI thread.
        /// </summary>
        private void resetLabels()
        {
            Dispatcher.Invoke((Action)delegate
            {
                DefragView.lblStatus.Content = "";
            });

            Dispatcher.Invoke((Action)delegate
            {
                DefragView.lblTime.Content = "";
            });
        }

        /// <summary>
        /// The status is set before cancelDefrag so that callbacks raised during the cancel see
        /// canceling_defrag and end the run through defragComplete instead of starting the next
        /// entry.
        /// </summary>
        private void stopDefragging()
        {
            showWaitingScreen();
            currentStatus = Status.canceling_defrag;
            Dispatcher.Invoke((Action)delegate
            {
                DefragView.cancelDefrag(currentHddToDefrag);
            });
        }

        /// <summary>
        /// Starts the next queued entry or, when the queue is empty, ends the run; it is called
        /// again by the stop callbacks, so one call starts at most one entry.
        /// </summary>
        private void defragNext()
        {
            try
            {
                // Blocks the calling thread, polling every millisecond, until DefragView reports
                // that the previous entry has finished.
                while (true)
                {
                    lock (DefragView.defragginlock)
                    {
                        if (!DefragView.defragging)
                        {
                            break;
                        }
                    }

                    Thread.Sleep(1);
                }

                // A cancel empties the queue, so the branch below ends the run instead of starting
                // another entry.
                if (currentStatus == Status.canceling_defrag && defragList != null)
                {
                    defragList.Clear();
                }

                if (defragList != null && defragList.Count > 0)
                {
                    CheckListEntry workOnNext = defragList.Dequeue();
                    DriveObjectHdd hddobj = workOnNext.hddObject;
                    currentHddToDefrag = hddobj;

                    MainView.circleLoader.show();

                    if (workOnNext.isRegistryDefrag)
                    {
                        DefragView.lbldefrag.Content = Localizer.Translate("defragmenting") + " Registry";
                        DefragView.lblStatus.Content = Localizer.Translate("analyze");

                        lock (DefragView.defragginlock)
                        {
                            // Set under the same lock the wait loop reads, so the next defragNext
                            // call waits for this entry.
                            DefragView.defragging = true;
                        }

                        DefragView.defragRegistry();
                    }
                    else
                    {
                        if (hddobj != null)
                        {
                            DefragView.lbldefrag.Content = Localizer.Translate("defragmenting") + " " + hddobj.Drive.RootDirectory;
                            DefragView.lblStatus.Content = Localizer.Translate("analyze");

                            lock (DefragView.defragginlock)
                            {
                                DefragView.defragging = true;
                            }

                            dci = DefragView.startDefrag(hddobj);
                        }
                    }

                    // Subscription happens after the first start. dci is still null when the
                    // registry comes first, so the drive action handler is attached on each
                    // start, removed first so that it is attached once.
                    if (dfActionadded == false)
                    {
                        DefragView.registryDefragStatus += DefragView_registryDefragStatus;
                        dfActionadded = true;
                    }
                    if (dci != null)
                    {
                        dci.defragAction -= new DefragCoreInterface.DefragAction(defragAction);
                        dci.defragAction += new DefragCoreInterface.DefragAction(defragAction);
                    }
                }
                else
                {
                    // The labels and enabled states that defragComplete changes belong to the UI
                    // thread, so calls from worker threads are sent through the dispatcher.
                    if (needToUseDispatcher())
                    {
                        this.Dispatcher.Invoke((Action)delegate
                        {
                            defragComplete();
                        });
                    }
                    else
                    {
                        defragComplete();
                    }

                    //shutdown after finished?
                    if (Settings.Instance.shutdownafterfinished)
                    {
                        // Runs only after a full run when the user chose shutdown in the settings;
                        // both shutdown methods are called in turn.
                        ShutdownTool.shutdownByWmi();
                        ShutdownTool.shutdown();
                    }
                }
            }
            catch(Exception e)
            {
                AbLog.Log.Instance.Error(e);
                // A start that failed ends the run, so the window is idle again.
                lock (DefragView.defragginlock)
                {
                    // Clearing the flag lets a later defragNext get past its wait loop.
                    DefragView.defragging = false;
                }
                defragComplete();
            }
        }

        /// <summary>
        /// Handles registry start and stop the same way defragAction handles a drive: a start
        /// either records registry work or carries out a pending cancel, and a stop continues the
        /// queue or ends a canceled run.
        /// </summary>
        private void DefragView_registryDefragStatus(DefragView.DefragStatus code)
        {
            switch (code)
            {
                case DefragView.DefragStatus.started:
                    if (currentStatus == Status.canceling_defrag)
                    {
                        stopDefragging();
                    }
                    else
                    {
                        currentStatus = Status.defragging_registry;
                    }
                    break;

                case DefragView.DefragStatus.stopped:
                    if (currentStatus != Status.canceling_defrag)
                    {
                        // The callback may arrive on a worker thread, and defragNext changes
                        // DefragView labels, so it runs on the UI thread.
                        if (needToUseDispatcher())
                        {
                            this.Dispatcher.Invoke((Action)delegate
                            {
                                defragNext();
                            });
                        }
                        else
                        {
                            defragNext();
                        }
                    }
                    else
                    {
                        if (needToUseDispatcher())
                        {
                            this.Dispatcher.Invoke((Action)delegate
                            {
                                defragComplete();
                            });
                        }
                        else
                        {
                            defragComplete();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Only AnalyzeStart and DefragStop change anything; DriveAnalyzeEnd and DefragStart are
        /// accepted and ignored.
        /// </summary>
        private void defragAction(DefragCoreInterface.DefragActionCode code)
        {
            switch (code)
            {
                case DefragCoreInterface.DefragActionCode.AnalyzeStart:
                    if (currentStatus == Status.canceling_defrag)
                    {
                        // A cancel that came before the analysis began is carried out now that the
                        // core can act on it.
                        stopDefragging();
                    }
                    else
                    {
                        currentStatus = Status.defragging;
                    }
                    break;

                case DefragCoreInterface.DefragActionCode.DriveAnalyzeEnd:
                    break;

                case DefragCoreInterface.DefragActionCode.DefragStart:
                    break;

                case DefragCoreInterface.DefragActionCode.DefragStop:
                    if (currentStatus != Status.canceling_defrag)
                    {
                        if (needToUseDispatcher())
                        {
                            this.Dispatcher.Invoke((Action)delegate
                            {
                                defragNext();
                            });
                        }
                        else
                        {
                            defragNext();
                        }
                    }
                    else
                    {
                        if(needToUseDispatcher())
                        {
                            this.Dispatcher.Invoke((Action)delegate
                            {
                                defragComplete();

                                if (closeRequested)
                                {
                                    // This runs on the UI thread already, so the inner Invoke runs
                                    // Close directly.
                                    Dispatcher.Invoke((Action)delegate
                                    {
                                        Close();
                                    });
                                }
                            });
                        }
                        else
                        {
                            defragComplete();

                            if (closeRequested)
                            {
                                Close();
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Ends a run, whether finished, canceled or failed: it re-enables the window, returns the
        /// status to started, unsubscribes both callbacks, empties the queue, hides the waiting
        /// screen and clears the labels.
        /// </summary>
        private void defragComplete()
        {
            if (needToUseDispatcher())
            {
                this.Dispatcher.Invoke((Action)delegate
                {
                    IsEnabled = true;
                    // DefragView stays disabled until the finished dialog's OK handler enables it
                    // again.
                    DefragView.IsEnabled = false;
                });
            }
            else
            {
                IsEnabled = true;
                DefragView.IsEnabled = false;
            }

            MainView.circleLoader.hide();

            // Returning to started lets the Defrag button work again and releases the wait loop of
            // the close thread.
            currentStatus = Status.started;

            try
            {

                if (dci != null)
                {
                    // One removal is enough, because defragNext removes before it adds and so
                    // keeps a single subscription.
                    dci.defragAction -= new DefragCoreInterface.DefragAction(defragAction);
                }

            }
            catch (Exception e)
            {
                AbLog.Log.Instance.Error(e);
            }

            try
            {
                DefragView.registryDefragStatus -= DefragView_registryDefragStatus;
            }
            catch (Exception e)
            {
                AbLog.Log.Instance.Error(e);
            }

            // Resetting the flag makes the next run subscribe registryDefragStatus again.
            dfActionadded = false;

            if (defragList != null)
            {
                defragList.Clear();
            }

            hideWaitingScreen();

            resetLabels();

            // When shutdown after finishing is on, no dialog is shown.
            if (!Settings.Instance.shutdownafterfinished)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Setting Visibility to Visible on a Window shows it, so the initializer
                    // displays the dialog without a Show call.
                    MessageDialog md = new MessageDialog(Localizer.Translate("defragFinished"), MessageDialog.ButtonType.ok, true) { Visibility = Visibility.Visible ,
                        Topmost = true};
                    md._okClicked += new RoutedEventHandler(delegate (object sender, RoutedEventArgs e){
                        if (needToUseDispatcher())
                        {
                            this.Dispatcher.Invoke((Action)delegate
                            {
                                // OK returns to the drive list.
                                show(MainView);
                                DefragView.IsEnabled = true;
                            });
                        }
                        else
                        {
                            show(MainView);
                            DefragView.IsEnabled = true;
                        }
                    });
                    // Refreshes the drive graphics so they show the state after the run.
                    MainView.refreshDriveStatusGraphicValues();
                }));
            }
        }

        /// <summary>
        /// The position is saved at closing, and Loaded restores it. A minimized window saves the
        /// position it is restored to.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Settings.Instance.lastWindowPos = WindowState == WindowState.Minimized ? RestoreBounds.TopLeft : new Point(Left, Top);
        }

        /// <summary>
        /// Returns true when the caller is not on this window's UI thread; if CheckAccess throws,
        /// the caller is treated as on the UI thread.
        /// </summary>
        private bool needToUseDispatcher()
        {
            try
            {
                if(!Dispatcher.CheckAccess())
                {
                    return true;
                }

                return false;
            }
            catch (Exception )
            {
                return false;
            }
        }
    }
}

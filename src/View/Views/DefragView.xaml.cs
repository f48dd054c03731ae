/*
 * Shows a drive defragmentation as a grid of small Label cells, each cell standing for an equal
 * slice of the volume and colored by what the clusters there hold, alongside progress, runtime and
 * status labels; it also runs a registry hive pass on its own thread. startDefrag subscribes once
 * to the DefragCoreInterface events, rebuilds the grid and starts the core, whose callbacks arrive
 * on other threads and push every control change through Dispatcher.Invoke. A cluster offset
 * becomes a cell index in GetClusterIndexFromPositionPercent, and paintClusterRange repaints a
 * cell only when the new color ranks at least as high in GetColorRelevance. cancelDefrag sets
 * stopdefragging, which the callbacks and loops check to bail out, and defragFinished clears the
 * shared drive data, the cell list and the labels. The lock objects are static, so every instance
 * shares them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AbCommons;
using AbLog;
using AbRegistryDefrag;
using JetDrive.Defragmentation;
using JetDrive.Helper;
using JetDrive.View.Controls;
using JetDriveDefrag.DefragCore;
using JetDriveDefrag.DefragCore.DllHandling;
using Label = System.Windows.Controls.Label;
using Timer = System.Threading.Timer;
using UserControl = System.Windows.Controls.UserControl;
using Win32_API;

namespace JetDrive.View.Views
{
    /// <summary>
    /// Interaction logic for DefragView.xaml
    /// </summary>
    public partial class DefragView : UserControl
    {
        /// <summary>
        /// Static, so all DefragView instances share these two locks; workingOnFileLock serialises
        /// file-name messages and statisticsLock lets only one statistics callback run at a time.
        /// </summary>
        private static readonly object workingOnFileLock = new object();
        private static readonly object statisticsLock = new object();
        
        /// <summary>
        /// defragRegistry raises started from its worker thread and registryDefragFinished raises
        /// stopped; none is not raised anywhere in this class.
        /// </summary>
        public enum DefragStatus { started = 0, stopped = 1, none }
        public delegate void RegistryDefragStatus(DefragStatus status);
        /// <summary>
        /// Handlers run on the registry worker thread, not the UI thread, so they must marshal any
        /// control access themselves.
        /// </summary>
        public event RegistryDefragStatus registryDefragStatus;

        private DefragFactory df = new DefragFactory();
        private DefragCoreInterface dci = new DefragCoreInterface();
        /// <summary>
        /// Set by startDefrag; GetClusterIndexFromPositionPercent, repaintFreeClusters and
        /// defragWorkingOnFile dereference it without a null check, so they need a prior
        /// startDefrag with a drive.
        /// </summary>
        private DriveObjectHdd currentDrive = null;
        /// <summary>
        /// Becomes true after the first cluster map has also repainted the free clusters; until
        /// then defragStatisticsEventHandler shows no progress. defragFinished resets it.
        /// </summary>
        private bool clustermapWasGenerated = false;
        /// <summary>
        /// Set by cancelDefrag and read by every callback, loop and worker thread, so that all
        /// drawing and status updates stop once a cancel is requested.
        /// </summary>
        private bool stopdefragging = false;
        private float lastPercent = 0;
        /// <summary>
        /// Becomes true with the first statistics that report analysed files, which is also when
        /// the runtime timer starts; startDefrag and defragFinished reset it.
        /// </summary>
        private bool defraginitialized = false;
        private int lastFragmented = 0;
        private System.Timers.Timer timeCounter = null;
        /// <summary>
        /// Within this class only defragRegistry sets it to true and only defragFinished sets it to
        /// false, both under defragginlock.
        /// </summary>
        public bool defragging = false;
        private TimerCallback timeCB = null;
        /// <summary>
        /// Ticks once a second into PrintTime; a new one is created for each run in
        /// defragStatisticsEventHandler.
        /// </summary>
        private Timer runtimer;
        /// <summary>
        /// Seconds counted by PrintTime since the runtime timer started; reset to zero whenever a
        /// new timer is created.
        /// </summary>
        private int timecount = 0;
        /// <summary>
        /// Grid cells in row-major order as built by initGridforDP; index 0 is the top-left painted
        /// cell and the index grows linearly with the volume position.
        /// </summary>
        private List<Label> clusters = new List<Label>();
        private List<Brush> lastClusters = new List<Brush>();
        private List<DriveObjectHdd> hdds = new List<DriveObjectHdd>();

        /// <summary>
        /// -1 before any run, 0 after startDefrag with a drive, 1 after defragRegistry;
        /// cancelDefrag calls StopDefrag on the core only when it is 0.
        /// </summary>
        private int defragType = -1;
        private DateTime dt = DateTime.Now;
        private TimeSpan lastTime = new TimeSpan(0);
        private TimeSpan copiedTime = new TimeSpan(0);
        private TimeSpan ts = new TimeSpan(0, 0, 0);

        public DefragView()
        {
            InitializeComponent();
            circleLoader.setArcColor(Brushes.Blue);
            circleLoader.setArcThickness(2);
        }

        /// <summary>
        /// Runs under actionlock, so core action callbacks are handled one at a time, and the
        /// sleeps below hold that lock and block the calling thread. After a cancel it writes the
        /// canceling text and skips every case except end and stop.
        /// </summary>
        private void defragActionEventHandler(DefragCoreInterface.DefragActionCode code)
        {
            lock (actionlock)
            {
                if (stopdefragging)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        lblStatus.Content = Localizer.Translate("canceling");
                    }));
                    Dispatcher.Invoke(new Action(() =>
                    {
                        lbldefrag.Content = "";
                    }));
                }
                switch (code)
                {
                    case DefragCoreInterface.DefragActionCode.AnalyzeStart:
                        if (!stopdefragging)
                            Dispatcher.Invoke(new Action(() => { lblStatus.Content = Localizer.Translate("analyze"); }));
                        break;
                    case DefragCoreInterface.DefragActionCode.DriveAnalyzeStart:
                        if (!stopdefragging)
                            Dispatcher.Invoke(new Action(() => { lblStatus.Content = Localizer.Translate("anahdd"); }));
                        break;
                    case DefragCoreInterface.DefragActionCode.DriveAnalyzeEnd:
                        if (!stopdefragging)
                        {
                            Dispatcher.Invoke(new Action(() => { lblStatus.Content = Localizer.Translate("anahdddone"); }));
                            // Leaves the analysis-done text visible for two seconds before
                            // switching to the fragment calculation text; this runs on the
                            // callback thread.
                            Thread.Sleep(2000);
                            Dispatcher.Invoke(new Action(() => { lblStatus.Content = Localizer.Translate("fragcalc"); }));
                        }
                        break;
                    case DefragCoreInterface.DefragActionCode.DefragStart:
                        if (!stopdefragging)
                        {
                            // Rebuilds the grid with all cells white before the free clusters and
                            // files are painted over it.
                            initGrid();
                            Dispatcher.Invoke(new Action(() => { lblStatus.Content = Localizer.Translate("def"); }));
                            // Runs on the UI thread, so the Dispatcher.Invoke calls inside
                            // repaintFreeClustersAndFiles execute synchronously there.
                            Dispatcher.Invoke(new Action(() => { repaintFreeClustersAndFiles(); }));
                        }
                        break;
                    case DefragCoreInterface.DefragActionCode.DefragPause:
                        if (!stopdefragging)
                            Dispatcher.Invoke(new Action(() => { lblStatus.Content = Localizer.Translate("defpause"); }));
                        break;
                    case DefragCoreInterface.DefragActionCode.DefragResume:
                        if (!stopdefragging)
                            Dispatcher.Invoke(new Action(() => { lblStatus.Content = Localizer.Translate("defresumed"); }));
                        break;
                    case DefragCoreInterface.DefragActionCode.DefragStep:
                        if (!stopdefragging)
                            Dispatcher.Invoke(new Action(() => { lblStatus.Content = Localizer.Translate("defstarted"); }));
                        break;
                    // End and stop share one path and run even after a cancel; repaintFreeClusters
                    // then returns at once because stopdefragging is set.
                    case DefragCoreInterface.DefragActionCode.DefragEnd:
                    case DefragCoreInterface.DefragActionCode.DefragStop:
                        repaintFreeClusters();
                        Dispatcher.Invoke(new Action(() => { clearfragmented(); }));                        
                        // Leaves the final map on screen for five seconds before defragFinished
                        // clears the cells and labels on the UI thread.
                        System.Threading.Thread.Sleep(5000);
                        Dispatcher.Invoke(new Action(() => { defragFinished(); }));
                        break;
                }
            }
        }

        /// <summary>
        /// At the end of a run every cell that is still red (fragmented) is shown dark green
        /// (defragmented). The check compares brush references, so only cells that were assigned
        /// Brushes.Red itself match.
        /// </summary>
        private void clearfragmented()
        {
            // Takes repaintLock so this pass does not interleave with paintClusterRange on the
            // same cells.
            Monitor.Enter(repaintLock);
            try
            {                
                for (int i = 0; i < clusters.Count; i++)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // just because it can be painted red
                        if (clusters[i].Background == Brushes.Red)
                        {
                            clusters[i].Background = Brushes.DarkGreen;
                        }
                    }));
                }
            }
            catch (Exception e)
            {
                Log.Error("error painting green fields:", e);
            }
            finally
            {
                Monitor.Exit(repaintLock);
            }
        }

        /// <summary>
        /// Paints the inclusive cell range from indexstart to indexsend. A white cell always takes
        /// the new color; any other cell takes it only if its relevance is at least the current
        /// one, e.g. Red (440) covers Blue (400) but not DarkGreen (600), and White (100) only
        /// covers White, Aquamarine (50) or Black (10). Callers invoke it on the UI thread because
        /// it sets Label.Background.
        /// </summary>
        private void paintClusterRange(int indexstart, int indexsend, Brush color)
        {
            Monitor.Enter(repaintLock);
            try
            {
                if (clusters == null || clusters.Count == 0) return;
                // Either index may be -1 from GetClusterIndexFromPositionPercent. In that case, or
                // when the end is past the last cell, the whole range is skipped and not clipped.
                if (indexstart >= 0 && indexsend < clusters.Count)
                {
                    for (var i = indexstart; i <= indexsend; i++)
                    {
                            // Compares the brushes' ToString text rather than references, so any
                            // solid brush with the white color counts as free.
                            if (clusters[i].Background.ToString().Equals(Brushes.White.ToString()))
                            {
                                clusters[i].Background = color;
                            }
                            else
                            {
                                if (GetColorRelevance(color) >= GetColorRelevance(clusters[i].Background)) clusters[i].Background = color;
                            }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("error painting fields:", e);
            }
            finally
            {
                Monitor.Exit(repaintLock);
            }
        }

        /// <summary>
        /// Paints one cluster map from the core. Every entry after the first becomes a cell range
        /// from its Lcn to Lcn + Size; the range is painted black at once and, 300 ms later on a
        /// background thread, in the color from getClusterColor. Because of the relevance rule the
        /// black step only shows on cells that are white, black, or of an unranked color.
        /// </summary>
        private void clusterMapGeneratedEventHandler(DiskmapDrawStruct[] clusterMaps)
        {
            if (stopdefragging)
                return;

            // only callback if the lock can be entered. 
            // the callback is surely called permanently. which causes, that the first callback 
            // tries to get the lock first, and after this the second callback. The data of the second one is allways
            // more current than the first one. thats all.
            if (!Monitor.TryEnter(clusterAndPaintLock, 100))
                return;

            // only after that the lock can be entered, we have to check again
            if (stopdefragging)
            {
                Monitor.Exit(clusterAndPaintLock);
                return;
            }

            try
            {
                if (stopdefragging) return;

                DllWrapper.CalculateClustersCount();

                // Skip the first one because it contains summarized info
                for (int i = 1; i < clusterMaps.Length; i++)
                {
                    if (stopdefragging) return;
                    // An entry whose Size and Lcn are both zero carries no range and is skipped.
                    if (clusterMaps[i].Size == 0 && clusterMaps[i].Lcn == 0)
                        continue;                    

                    int indexstart = GetClusterIndexFromPositionPercent(clusterMaps[i].Lcn);
                    // Both ends go through the same volume scaling, so a range outside the volume
                    // yields -1 and paintClusterRange then skips it whole.
                    int indexsend = GetClusterIndexFromPositionPercent(clusterMaps[i].Lcn + clusterMaps[i].Size);
                    var color = getClusterColor(clusterMaps[i]);

                    // first paint it black which was a blinking effect
                    Dispatcher.Invoke(new Action(() =>
                    {
                        paintClusterRange(indexstart, indexsend, Brushes.Black);
                    }));

                    // One short-lived thread per entry lets the handler return without waiting;
                    // the delayed paint does not recheck stopdefragging and lands on whatever
                    // cells exist when it runs, doing nothing if the list has been cleared.
                    new Thread(() =>
                    {
                        Thread.Sleep(300);
                        Dispatcher.Invoke(new Action(() =>
                       {
                           paintClusterRange(indexstart, indexsend, color);
                       }));
                    })
                    { IsBackground = true }.Start();
                }

                // repaint all free clusters, because drawing a stream can paint some clustranges free
                // this is done only the first time
                if (!clustermapWasGenerated)
                {
                    repaintFreeClusters();
                    clustermapWasGenerated = true;
                }
            }
            catch (Exception e)
            {
                Log.Instance.Error(e);
            }
            finally
            {
                Monitor.Exit(clusterAndPaintLock);
            }
        }

        /// <summary>
        /// Tests flag bits in a fixed order, where Flags == (Flags | n) is true only when every bit
        /// of n is set: bit 1 gives Red, else bit 2 Blue, else bit 8 DarkGreen, else zero flags
        /// Black, else bit 16 Aquamarine, else Black. For example Flags 3 gives Red because bit 1
        /// is tested first, Flags 24 gives DarkGreen, and Flags 4 gives Black.
        /// </summary>
        private Brush getClusterColor(DiskmapDrawStruct ci)
        {
            Brush color = Brushes.White;
            bool moveable = ci.Flags == (ci.Flags | 1);
            bool systemFile = ci.Flags == (ci.Flags | 2);
            bool defragged = ci.Flags == (ci.Flags | 8);
            bool pagefile = ci.Flags == (ci.Flags | 16);

            if (moveable)
            {
                color = Brushes.Red;
            }
            else if (systemFile)
            {
                color = Brushes.Blue;
            }
            else if (defragged)
            {
                color = Brushes.DarkGreen;
            }
            else if (ci.Flags == 0)
            {
                color = Brushes.Black;
            }
            else if (pagefile)
            {
                color = Brushes.Aquamarine;
            }
            else
            {
                color = Brushes.Black;
            }
            return color;
        }

        /// <summary>
        /// Timer callback on a pool thread. timecount grows on every tick even when the display
        /// lock is busy, so a skipped update does not slow the shown time; timecount 3725 shows as
        /// 01:02:05.
        /// </summary>
        private void PrintTime(object state)
        {
            timecount++;            
            // Waits at most 100 ms for the display lock, then drops this tick's label update.
            if (Monitor.TryEnter(runtimerdisplaylock, 100))
            {                
                Dispatcher.Invoke(new Action(() =>
                {
                    lblTime.Content = Localizer.Translate("runtime") + ": " + new TimeSpan(0, 0, timecount).ToString("hh':'mm':'ss");
                }));
                Monitor.Exit(runtimerdisplaylock);
            }
        }

        /// <summary>
        /// Estimates remaining time over files with more than one extent: each adds readWriteTime
        /// seconds times the file size in whole 100 MiB steps, so a 350 MiB file adds three times
        /// readWriteTime and a file under 100 MiB adds nothing. Any exception ends the sum, and a
        /// cancel returns what has been summed so far.
        /// </summary>
        TimeSpan getRemainingTime()
        {
            TimeSpan ts = new TimeSpan();
            try
            {
                // Holds the shared files lock so fileClusters is not changed while it is
                // enumerated.
                lock (DriveObject.fileslock)
                {
                    foreach (FileClusters fc in currentDrive.driveObject.fileClusters)
                    {
                        if (stopdefragging)
                            return ts;
                        if (fc.ExtentsCount <= 1) continue;
                        FileInfo fi = new FileInfo(fc.FileName);
                        int add = (int)(((currentDrive.driveObject.readWriteTime.TotalSeconds) * (fi.Length / 1024 / 1024 / 100)));
                        ts = ts.Add(new TimeSpan(0, 0, add));
                    }
                }
            }
            catch (Exception e) { }
            return ts;
        }

        /// <summary>
        /// Handles core statistics. The first report with analysed files restarts the runtime timer
        /// from zero; later reports only move the progress bar, and only once the first cluster map
        /// has been drawn.
        /// </summary>
        private void defragStatisticsEventHandler(DefragStatistics ds)
        {
            if (stopdefragging)
                return;

            // only callback if the lock can be entered. 
            // the callback is surely called permanently. which causes, that the first callback 
            // tries to get the lock first, and after this the second callback. The data of the second one is allways
            // more current than the first one. thats all.
            if (!Monitor.TryEnter(statisticsLock, 100))
                return;

            if ((ds.FilesAnalyzedTotal > 0) && (!defraginitialized))
            {
                // Disposes any timer left from an earlier run so only one timer drives PrintTime.
                if (runtimer != null)
                {
                    runtimer.Dispose();
                    runtimer = null;
                }
               
                if (timeCB != null)
                {
                    timeCB = null;
                }
                timeCB = PrintTime; // the function which is called
                // The runtime of this run counts from zero.
                timecount = 0;
                runtimer = new Timer(timeCB, "", 0, 1000);     // timer

                // Sets the flag on the UI thread when called from another thread; the code below
                // reads it right after Invoke returns.
                if (needToUseDispatcher())
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        defraginitialized = true;
                    }));
                }
                else
                {
                    defraginitialized = true;
                }
            }

            if (defraginitialized)
            {                
                if (ds.Progress >= 0 && clustermapWasGenerated)
                {
                    // The progress bar is only updated when this callback arrives off the UI
                    // thread; ds.Progress is truncated to an int.
                    if (needToUseDispatcher())
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {                            
                            circleLoaderVisibility(true);
                            progressBar.setPercent((int) ds.Progress);
                        }));
                    }
                }
            }
            Monitor.Exit(statisticsLock);
        }

        /// <summary>
        /// Builds the grid on the UI thread; Invoke waits, so the cells exist when this returns.
        /// </summary>
        public void initGrid()
        {
            if (needToUseDispatcher())
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    this.initGridforDP();
                }));
            }
            else
            {
                this.initGridforDP();
            }
            
        }

        /// <summary>
        /// Grid size taken from the first layout that reports a nonzero size and applied to grid1
        /// on every rebuild; nothing in this class resets them, so later window resizes do not
        /// change the grid size.
        /// </summary>
        double gwidth = 0;
        double gheight = 0;
        private void initGridforDP() 
        {

            try
            {
                // workaround because in registry view the grid vanishes
                if (gwidth == 0)
                {
                    gwidth = grid1.ActualWidth;
                }
                if (gheight == 0)
                {
                    gheight = grid1.ActualHeight;
                }

                grid1.Width = gwidth;
                grid1.Height = gheight;

                // Drops all old cells; the clusters list is cleared together with the grid
                // children so indices match the new grid.
                grid1.RowDefinitions.Clear();
                grid1.ColumnDefinitions.Clear();
                grid1.Children.Clear();
                clusters.Clear();
                // Forces a layout pass so ActualWidth and ActualHeight reflect the fixed size just
                // set before the cell counts are computed.
                grid1.UpdateLayout();
                
                var CellHeight = 3;
                var CellWidth = 3;
                // Cell pitch from the size in whole hundreds of pixels times 3, with the smaller
                // of the two used for both. For 640 × 400, CountOfRows is 6 × 3 = 18 and
                // CountOfColumns 4 × 3 = 12, so both become 12. Under 100 pixels either value is 0
                // and the tracks end up 1 pixel wide.
                var CountOfRows = (int)(grid1.ActualWidth / 100.0) * CellWidth;
                var CountOfColumns = (int)(grid1.ActualHeight / 100.0) * CellHeight;

                if (CountOfRows > CountOfColumns)
                    CountOfRows = CountOfColumns;
                else
                    CountOfColumns = CountOfRows;


                // this is why our clusters are not as big as we expect: we get a border 
                // around every grid element
                int countOfColumns = ((int)grid1.ActualHeight / (CountOfColumns + 1)) - 1;
                // Continuing 640 × 400 with pitch 12: countOfColumns is 400 / 13 - 1 = 29 grid
                // rows and countOfRows is 640 / 13 - 1 = 48 grid columns, each track 13 pixels.
                int countOfRows = ((int)grid1.ActualWidth / (CountOfRows + 1)) - 1;
                
                grid1.Background = Brushes.White;
                grid1.ShowGridLines = false;

                //rows
                for (int i = 0; i < countOfColumns; i++)
                {
                    RowDefinition row = new RowDefinition();
                    row.Height = new GridLength(CountOfColumns + 1);
                    grid1.RowDefinitions.Add(row);

                    // cols
                    for (int j = 0; j < countOfRows; j++)
                    {
                        System.Windows.Controls.ColumnDefinition col = new System.Windows.Controls.ColumnDefinition();
                        col.Width = new GridLength(CountOfRows + 1);
                        grid1.ColumnDefinitions.Add(col);
                    }
                }

                // Next, add a child at each position 
                for (int row = 1; row < countOfColumns; row++)
                {
                    for (int col = 1; col < countOfRows; col++)
                    {
                        Label l = generateLabel(CountOfRows, CountOfColumns);
                        l.Background = Brushes.White;
                        l.Padding = new System.Windows.Thickness(0.5);

                        grid1.Children.Add(l);
                        Grid.SetColumn(l, col);
                        Grid.SetRow(l, row);

                        clusters.Add(l);
                    }
                }

            }
            catch (Exception e)
            {
                Log.Instance.Error(e);
            }
        }

        /// <summary>
        /// Paints every free-cluster run white, from its start LCN to start plus count. Under the
        /// relevance rule, white only covers cells that are white, black or aquamarine, so used
        /// clusters already painted stay. Each range is marshalled separately, and a cancel stops
        /// the loop.
        /// </summary>
        public void repaintFreeClusters()
        {
            var l = currentDrive.driveObject.getVolumeFreeClusters();
            for (int cX = 0; cX < l.Count; cX++)
            {
                if (stopdefragging)
                    return;
                // startLCN is a large-integer struct; the helper turns it into a 64-bit value
                // before the unsigned arithmetic.
                var startnlcn = (ulong)Helpers.Int64FromLargeInteger(l[cX].startLCN);
                var endnlcn = startnlcn + (ulong)l[cX].ClusterCount;

                int indexstart = GetClusterIndexFromPositionPercent(startnlcn);
                int indexend = GetClusterIndexFromPositionPercent(endnlcn);

                Dispatcher.Invoke(new Action(() =>
                {
                    paintClusterRange(indexstart, indexend, Brushes.White);
                }));
            }
        }

        /// <summary>
        /// Paints the free clusters once, then every file extent in its file's color. Returns false
        /// when the lock was busy or the loop stopped on a cancel, and true otherwise, including
        /// when it returns early on a cancel before starting or when there is no drive.
        /// </summary>
        public bool repaintFreeClustersAndFiles()
        {
            if (stopdefragging)
                return true;

            // only callback if the lock can be entered. 
            // the callback is surely called permanently. which causes, that the first callback 
            // tries to get the lock first, and after this the second callback. The data of the second one is allways
            // more current than the first one. thats all.
            if (!Monitor.TryEnter(clusterAndPaintLock, 100))
                return false;

            try
            {
                if (currentDrive == null)
                    return true;

                var psPerBlock = Convert.ToDouble(clusters.Count);
                var clusterSize = currentDrive.driveObject.clusterSize;
                var numberOfClusters = currentDrive.driveObject.numberOfClusters;


                // freeclusterpainted is only ever set here, so this free-cluster pass runs once
                // per instance.
                if (!freeclusterpainted)
                {
                    freeclusterpainted = true;
                    Dispatcher.Invoke(new Action(() =>
                    {
                        repaintFreeClusters();
                    }));
                }

                // Holds the shared files lock for the whole pass, so the file list cannot change
                // under the enumeration; each per-extent Invoke waits for the UI thread while the
                // lock is held.
                lock (DriveObject.fileslock)
                {
                    foreach (var entry in currentDrive.driveObject.fileClusters)
                    {
                        if (stopdefragging)
                            return false;

                        double addedcluster = 0;

                        // More than one extent paints Red, otherwise DarkGreen; systemFile
                        // replaces this with Aquamarine, and otherwise a file that cannot be moved
                        // is Blue.
                        Brush color = entry.ExtentsCount > 1 ? Brushes.Red : Brushes.DarkGreen;
                        if (entry.systemFile)
                        {
                            color = Brushes.Aquamarine;
                        }
                        else if (!entry.Moveable)
                        {
                            color = Brushes.Blue;
                        }

                        // compute cluster start position
                        for (int y = 0; y < entry.ExtentsCount; y++)
                        {
                            var e = entry.Extents[y];                            

                            double startLcn = Helpers.Int64FromLargeInteger(e.LCN);
                            double nextVcn = Helpers.Int64FromLargeInteger(e.NextVcn);

                            double clusterCount = nextVcn - addedcluster;
                            double clusterSizeInVol = startLcn + clusterCount;

                            addedcluster = nextVcn;

                            var startClusterIndex = GetClusterIndexFromPositionPercent(startLcn);
                            var endClusterIndex = GetClusterIndexFromPositionPercent(clusterSizeInVol);

                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                paintClusterRange(startClusterIndex, endClusterIndex, color);
                            }));
                        }
                        
                    }                    
                }                
            }
            catch (Exception e)
            {
                // Errors only reach the console; the finally block still releases the lock.
                Console.Out.WriteLine(e.Message);
            }
            finally
            {
                Monitor.Exit(clusterAndPaintLock);
            }
            return true;
        }

        /// <summary>
        /// returns a number, wich is the relevance of the color
        /// </summary>
        /// <param name="brush"></param>
        /// <returns></returns>
        public static int GetColorRelevance(Brush brush)
        {
            if (brush.ToString().Equals(Brushes.Aquamarine.ToString()))
                return 50; // pagefile
            if (brush.ToString().Equals(Brushes.DarkGreen.ToString()))
                return 600; // defragged
            if (brush.ToString().Equals(Brushes.Blue.ToString()))
                return 400; // system file
            if (brush.ToString().Equals(Brushes.White.ToString()))
                return 100; // free
            if (brush.ToString().Equals(Brushes.Red.ToString()))
                return 440; // fragmented
            if (brush.ToString().Equals(Brushes.Black.ToString()))
                return 10;
            if (brush.ToString().Equals(Brushes.White.ToString()))
                return 40;

            return 0;
        }

        /// <summary>
        /// Scales a cluster position by volumeSize to a fraction, gives -1 outside 0 to 1, and
        /// otherwise rounds fraction × (cell count - 1). With 1316 cells and volumeSize 1,000,000,
        /// position 250,000 gives 0.25 × 1315 = 328.75, so index 329, and position 1,000,000 gives
        /// the last cell, 1315. Math.Round here rounds exact halves to the even neighbour.
        /// </summary>
        private int GetClusterIndexFromPositionPercent(double val)
        {
            val = val / (currentDrive.driveObject.volumeSize);
            if ((val < 0) || (val > 1)) return -1;
            return (int)Math.Round((clusters.Count - 1) * val, 0);
        }

        /// <summary>
        /// Fills cells from index 0 in one color: 0 does nothing, over 98 fills every cell, and
        /// otherwise uses whole cells per percent times percent; with 1316 cells and 50, that is 13
        /// × 50 = 650, and the inclusive loop paints cells 0 to 650, with the index check keeping
        /// it inside the list.
        /// </summary>
        private void setPercent(int percent, Brush color)
        {
            if (percent == 0)
                return;

            int countToSet = 0;

            if (percent > 98)
                countToSet = clusters.Count;
            else
                countToSet = (clusters.Count / 100) * percent;

            for (int i = 0; i <= countToSet; i++)
            {
                if (i < clusters.Count)
                {
                    clusters[i].Background = color;
                }
            }
            progressBar.setPercent(countToSet);
        }

        /// <summary>
        /// A cell label with a thin black border, sized to the pitch and centered in a track one
        /// pixel larger, which leaves the visible gap between cells.
        /// </summary>
        private Label generateLabel(int w, int h)
        {
            var l = new Label()
            {
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Width = w,
                Height = h,
                BorderBrush = Brushes.Black,
                BorderThickness = new System.Windows.Thickness(0.6),
                Background = Brushes.White,
            };
            return l;
        }

        private void write(string line)
        {
            var fs = new FileStream(@"c:\xx.txt", FileMode.Append);
            var sw = new StreamWriter(fs);
            sw.WriteLine(line);
            sw.Close();
            fs.Close();
        }

        /// <summary>
        /// Handler for the core's file-added event. With both counts set, progress is curcount /
        /// maxcount, so 25 of 200 shows 12; with counts of -1 and empty text the bar is reset to 0.
        /// Text over 80 characters shows as "..." plus its last 80 characters plus "...".
        /// </summary>
        public void setLblFileText(string text, int curcount, int maxcount)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (curcount != -1 && maxcount != -1)
                {
                    progressBar.setPercent((int)(((double)curcount / maxcount) * 100));
                }
                else if (text.Equals(""))
                {
                    progressBar.setPercent(0);
                }
                if (lblFile != null)
                {
                    if (text.Length > 80)
                    {
                        lblFile.Content = "..." + text.Substring(text.Length - 80, 80) + "...";
                    }
                    else
                    {
                        lblFile.Content = text;
                    }
                }
            }));
        }

        /// <summary>
        /// Shows a core message as the current file only when it contains the current drive's root
        /// path, so messages naming no path on that drive are ignored; long messages keep their
        /// last 80 characters. The lock and the synchronous Invoke keep messages in arrival order.
        /// </summary>
        private void defragWorkingOnFile(string message)
        {
            lock (workingOnFileLock)
            {
                if (message.Contains(currentDrive.Drive.RootDirectory.FullName))
                {
                    Dispatcher.Invoke(new Action(() =>
                    {                        
                        if (message.Length > 80)
                        {
                            lblFile.Content = message.Substring(message.Length - 80, 80) + "...";
                        }
                        else
                        {
                            lblFile.Content = message;
                        }
                    }));
                }                
            }            
        }

        /// <summary>
        /// Subscriptions happen once per instance, on the first startDefrag, and are never removed
        /// here, so later runs reuse the same handlers.
        /// </summary>
        bool eventsRegistered = false;
        private void registerEvents()
        {
            if (eventsRegistered)
                return;

            lock (addedfileLock)
            {
                dci.fileAddedAction += setLblFileText;
            }
            lock (actionlock)
            {
                dci.defragAction += defragActionEventHandler;
            }
            lock (clusterAndPaintLock)
            {
                dci.clusterMapGenerated += clusterMapGeneratedEventHandler;
            }
            lock (statisticsLock)
            {
                dci.defragStatisticsCreated += defragStatisticsEventHandler;
            }
            lock (workingOnFileLock)
            {
                dci.defragMessageReceived += defragWorkingOnFile;
            }
            eventsRegistered = true;
        }

        /// <summary>
        /// Starts a disk run: subscribes the handlers, shows the loader and grid, resets the cancel
        /// flag and type, sets the drive, swaps in new cell lists and forces a full collection,
        /// rebuilds the grid and starts the core. Returns the core interface, or null when hdd is
        /// null, in which case the loader and grid have still been shown.
        /// </summary>
        public DefragCoreInterface startDefrag(DriveObjectHdd hdd)
        {
            registerEvents();

            circleLoaderVisibility(true);
            showHideGridAndBorder(true);
            defraginitialized = false;
            if (hdd != null)
            {
                defragType = 0;
                stopdefragging = false;                
                // Set before the grid is built and the core is started, because the callbacks map
                // positions through this drive's volume size.
                currentDrive = hdd;

                Dispatcher.Invoke(new Action(() =>
                {
                    if (clusters != null)
                        clusters.Clear();

                    if (lastClusters != null)
                        lastClusters.Clear();

                    clusters = new List<Label>();
                    lastClusters = new List<Brush>();

                    GC.Collect();
                    GC.WaitForFullGCComplete();
                }));
                initGrid();                
                progressBar.setPercent(0);
                lastPercent = 0;

                // Strategy and the value 100 are passed straight to the core; the call is not
                // awaited here, and progress then arrives through the subscribed events.
                dci.StartDefragmentation(hdd.driveObject, DefragStrategies.FREE_SPACE_CONSOLIDATION_MATT, 100);
                
                return dci;
            }
            return null;
        }
    

        /// <summary>
        /// Sets the cancel flag first so in-flight callbacks and loops stop drawing, then cancels
        /// work on the drive object, and stops the core only for a disk run. A registry run stops
        /// only at the flag checks between hives, and its worker's finally block does the cleanup.
        /// </summary>
        public void cancelDefrag(DriveObjectHdd hdd)
        {
            stopdefragging = true;

            if (currentDrive != null)
            {
                currentDrive.driveObject.cancelAll();
            }
            if (hdd != null && defragType == 0)
            {
                dci.StopDefrag();
            }
            circleLoaderVisibility(false);
        }

        /// <summary>
        /// Hidden keeps the elements' layout space, so the grid keeps its place while the registry
        /// pass runs.
        /// </summary>
        public void showHideGridAndBorder(bool show)
        {
            if (show)
            {
                if (needToUseDispatcher())
                {
                    Dispatcher.Invoke(new Action(() =>
                   {
                       gborder1.Visibility = System.Windows.Visibility.Visible;
                       gborder2.Visibility = System.Windows.Visibility.Visible;
                       grid1.Visibility = System.Windows.Visibility.Visible;
                   }));
                }
                else
                {
                    gborder1.Visibility = System.Windows.Visibility.Visible;
                    gborder2.Visibility = System.Windows.Visibility.Visible;
                    grid1.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                if (needToUseDispatcher())
                {
                    Dispatcher.Invoke(new Action(() =>
                   {
                       gborder1.Visibility = System.Windows.Visibility.Hidden;
                       gborder2.Visibility = System.Windows.Visibility.Hidden;
                       grid1.Visibility = System.Windows.Visibility.Hidden;
                   }));
                }
                else
                {
                    gborder1.Visibility = System.Windows.Visibility.Hidden;
                    gborder2.Visibility = System.Windows.Visibility.Hidden;
                    grid1.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// True when the caller is not on the control's dispatcher thread; an exception from
        /// CheckAccess is treated as false, so the caller touches the controls directly.
        /// </summary>
        private bool needToUseDispatcher()
        {
            try
            {
                if (!Dispatcher.CheckAccess())
                    return true;

                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Called from the registry worker's finally block, normally on that thread, so the
        /// dispatcher branch does the UI cleanup; registryDefragStatus then receives stopped on the
        /// worker thread after that cleanup has finished.
        /// </summary>
        private void registryDefragFinished()
        {
            if (needToUseDispatcher())
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    circleLoaderVisibility(false);
                    if (runtimer != null)
                    {
                        runtimer.Dispose();
                    }

                    defragFinished();
                }));
            }
            else
            {
                circleLoaderVisibility(false);
                defragFinished();
            }            

            if (registryDefragStatus != null)
            {
                registryDefragStatus(DefragStatus.stopped);
            }
        }

        /// <summary>
        /// Runs the registry pass on a new foreground thread, which keeps the process alive until
        /// it ends. For each hive it shows percent i / count × 100 (hive 3 of 8 gives 37) and
        /// chooses status text from the hive's analyzed and compacted flags, stopping at the cancel
        /// checks.
        /// </summary>
        public void defragRegistry()
        {
            lock (defragginlock)
            {
                // Written under the public defragginlock, the same lock defragFinished uses to
                // clear the flag.
                defragging = true;
            }
            showHideGridAndBorder(false);
            stopdefragging = false;
            // Marks a registry run so that cancelDefrag does not call StopDefrag on the disk core.
            defragType = 1;

            Thread t = new Thread(new ThreadStart(() =>
            {
                if (registryDefragStatus != null)
                {
                    registryDefragStatus(DefragStatus.started);
                }
                try
                {
                    // A result of 0 ends at once. The finally block below runs
                    // registryDefragFinished.
                    if (AbHiveManager.GetNeedForDefragging() == 0)
                    {
                        return;
                    }

                    List<AbHive> hives = new List<AbHive>();
                    Dispatcher.Invoke(new Action(() =>
                    {
                        lblStatus.Content = Localizer.Translate("anareg");
                    }));
                    hives = AbHiveManager.GetAllAnalyzableHives();

                    // substracts the hives that  allready have groups to defrag and will not be added to hivelist by AbHiveManager                        
                    for (int i = 0; i < hives.Count; i++)
                    {
                        if (stopdefragging)
                        {
                            return;
                        }
                        int percent = 0;
                        try
                        {
                            percent = (int)(((double)i / hives.Count) * 100);
                        }
                        catch (Exception e) { }
                        Dispatcher.Invoke(new Action(() =>
                        {
                            progressBar.setPercent(percent);
                        }));

                        Dispatcher.Invoke(new Action(() =>
                        {
                            lblTime.Content = Localizer.Translate("done") + ": " + percent + "%";
                        }));

                        if (!hives[i].analyzed)
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                lblStatus.Content = Localizer.Translate("anahive");
                            }));
                        }
                        if (stopdefragging)
                        {
                            return;
                        }

                        if (!hives[i].compacted)
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                lblStatus.Content = Localizer.Translate("defhive");
                            }));
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Instance.Error(e);
                }
                finally
                {
                    // Runs on every exit, including a cancel or the early return, so the bar
                    // always ends at 100 before registryDefragFinished resets it to 0.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        progressBar.setPercent(100);
                    }));
                    registryDefragFinished();
                }
            }));
            t.Start();
        }

        /// <summary>
        /// Guards the one-time free-cluster pass in repaintFreeClustersAndFiles.
        /// </summary>
        bool freeclusterpainted = false;

        /// <summary>
        /// Static lock objects shared by all instances: repaintLock for cell painting,
        /// runtimerdisplaylock for the runtime label, clusterAndPaintLock for map and file
        /// painting, actionlock for core actions, addedfileLock for subscribing the file event, and
        /// the public defragginlock for the defragging flag.
        /// </summary>
        private static readonly object repaintLock = new object();
        private static readonly object runtimerdisplaylock = new object();
        private static readonly object clusterAndPaintLock = new object();
        private static readonly object actionlock = new object();
        private static readonly object addedfileLock = new object();
        public static readonly object defragginlock = new object();


        /// <summary>
        /// Does nothing when the loader is already in the requested state; that state check reads
        /// circleLoader.Visibility on the calling thread before the dispatcher check.
        /// </summary>
        private void circleLoaderVisibility(bool visible)
        {
            if (visible && circleLoader.Visibility == System.Windows.Visibility.Visible)
            {
                return;
            }
            if (!visible && circleLoader.Visibility == System.Windows.Visibility.Hidden)
            {
                return;
            }

            if (needToUseDispatcher())
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    if (visible)
                    {
                        circleLoader.show();
                    }
                    else
                    {
                        circleLoader.hide();
                    }
                }));
            }
            else
            {
                if (visible)
                {
                    circleLoader.show();
                }
                else
                {
                    circleLoader.hide();
                }
            }
        }

        /// <summary>
        /// Ends a disk or registry run: disposes the timers, clears the drive's shared file and
        /// free-cluster lists, empties the cell list, resets the labels and flags, and clears
        /// defragging. The labels stay in grid1, so the last map remains visible while later paints
        /// do nothing until initGrid rebuilds the cells.
        /// </summary>
        private void defragFinished()
        {
            if (timeCounter != null)
            {
                timeCounter.Dispose();
                timeCounter = null;
            }
            circleLoaderVisibility(false);
            if (runtimer != null)
            {
                runtimer.Dispose();
            }

            try
            {
                if (currentDrive != null && currentDrive.driveObject != null)
                {
                    if (currentDrive.driveObject.fileClusters != null)
                        currentDrive.driveObject.fileClusters.Clear();
                    if (currentDrive.driveObject.volumeFreeClusters != null)
                        currentDrive.driveObject.volumeFreeClusters.Clear();

                    currentDrive.driveObject.fileClustersCreated = false;
                }
                if(clusters != null)
                {
                    // Takes clusterAndPaintLock so the cells are not cleared in the middle of a
                    // map or file repaint.
                    lock(clusterAndPaintLock)
                    {
                        clusters.Clear();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Instance.Error(e);
            }



            circleLoader.hide();
            
            if (needToUseDispatcher())
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    progressBar.setPercent(0);
                    lblTime.Visibility = System.Windows.Visibility.Hidden;
                    lblFile.Content = "";
                    lbldefrag.Content = "";
                    lblStatus.Content = "";
                }));
            }
            else
            {
                progressBar.setPercent(0);
                lblTime.Visibility = System.Windows.Visibility.Hidden;
                lblFile.Content = "";
                lbldefrag.Content = "";
                lblStatus.Content = "";
            }

            // Resetting these makes the next run restart the runtime timer and wait for a new
            // cluster map before it shows progress.
            defraginitialized = false;
            lastTime = new TimeSpan(0);
            clustermapWasGenerated = false;

            lock (defragginlock)
            {
                defragging = false;
            }


            GC.Collect();
        }

        /// <summary>
        /// Builds the grid once the control is loaded, which also captures the first nonzero grid
        /// size into gwidth and gheight.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            initGrid();
        }
    }
}

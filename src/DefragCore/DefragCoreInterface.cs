using AbLog;
using JetDrive.Defragmentation;
using JetDriveDefrag.DefragCore.DllHandling;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Win32_API;

namespace JetDriveDefrag.DefragCore {
    /// <summary>
    /// Analyzes and defragments one drive at a time on a worker thread of its own. Every event is
    /// raised on that thread, and every run ends with exactly one DefragStop.
    /// </summary>
    public class DefragCoreInterface {
        public enum DefragActionCode {
            AnalyzeStart,
            DriveAnalyzeStart,
            DriveAnalyzeEnd,
            DefragStart,
            DefragPause,
            DefragResume,
            DefragStep,
            DefragEnd,
            DefragStop
        }

        public delegate void DefragAction(DefragActionCode code);
        public delegate void FileAddedAction(string text, int current, int max);
        public delegate void ClusterMapGenerated(DiskmapDrawStruct[] clusterMaps);
        public delegate void DefragStatisticsCreated(DefragStatistics statistics);
        public delegate void DefragMessageReceived(string message);

        public event DefragAction defragAction;
        public event FileAddedAction fileAddedAction;
        public event ClusterMapGenerated clusterMapGenerated;
        public event DefragStatisticsCreated defragStatisticsCreated;
        public event DefragMessageReceived defragMessageReceived;

        /// <summary>
        /// Files are read whatever their attributes; links to other folders are not followed.
        /// </summary>
        private static readonly EnumerationOptions allFiles = new EnumerationOptions {
            RecurseSubdirectories = true,
            IgnoreInaccessible = true,
            AttributesToSkip = FileAttributes.ReparsePoint
        };

        private volatile bool stopRequested;

        /// <summary>
        /// Returns at once. percentToDefragment is the share of the fragmented files that the run
        /// moves, in list order (100: all of them).
        /// </summary>
        public void StartDefragmentation(DriveObject drive, DefragStrategies strategy, int percentToDefragment) {
            stopRequested = false;
            drive.analysisCancelled = false;
            Thread worker = new Thread(() => run(drive, strategy, percentToDefragment));
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// Only asks the run to end; it ends with DefragStop.
        /// </summary>
        public void StopDefrag() {
            stopRequested = true;
        }

        private void run(DriveObject drive, DefragStrategies strategy, int percentToDefragment) {
            try {
                raiseAction(DefragActionCode.AnalyzeStart);
                raiseAction(DefragActionCode.DriveAnalyzeStart);
                string format = new DriveInfo(drive.driveLetter).DriveFormat;
                if (format != "NTFS") {
                    throw new NotSupportedException(drive.driveLetter + " is " + format + ", not NTFS");
                }
                using (SafeFileHandle volume = DllWrapper.OpenVolume(drive.driveLetter)) {
                    DllWrapper.GetClusterGeometry(drive.driveLetter, out drive.clusterSize, out drive.numberOfClusters);
                    drive.getVolumeFreeClusters();
                    if (!drive.fileClustersCreated) {
                        analyze(drive);
                        if (stopped(drive)) {
                            return;
                        }
                        drive.fileClustersCreated = true;
                    }
                    raiseAction(DefragActionCode.DriveAnalyzeEnd);
                    if (stopped(drive)) {
                        return;
                    }
                    raiseAction(DefragActionCode.DefragStart);
                    if (strategy == DefragStrategies.FREE_SPACE_CONSOLIDATION_MATT) {
                        consolidate(drive, volume, percentToDefragment);
                    }
                }
            } catch (Exception e) {
                Log.Error("Defragmenting " + drive.driveLetter + " failed:", e);
            } finally {
                raiseAction(DefragActionCode.DefragStop);
            }
        }

        private bool stopped(DriveObject drive) {
            return stopRequested || drive.analysisCancelled;
        }

        /// <summary>
        /// Reads the extents of every file of the drive into fileClusters.
        /// </summary>
        private void analyze(DriveObject drive) {
            List<FileInfo> files = new List<FileInfo>();
            foreach (FileInfo file in new DirectoryInfo(drive.driveLetter + "\\").EnumerateFiles("*", allFiles)) {
                if (stopped(drive)) {
                    return;
                }
                files.Add(file);
            }
            lock (DriveObject.fileslock) {
                drive.fileClusters.Clear();
            }
            for (int i = 0; i < files.Count; i++) {
                if (stopped(drive)) {
                    return;
                }
                FileClusters fc = FileClusters.read(files[i]);
                if (fc != null) {
                    lock (DriveObject.fileslock) {
                        drive.fileClusters.Add(fc);
                    }
                }
                raise(() => fileAddedAction?.Invoke(files[i].FullName, i + 1, files.Count));
                raiseStatistics(i + 1, 0);
            }
            raise(() => fileAddedAction?.Invoke("", -1, -1));
        }

        /// <summary>
        /// FREE_SPACE_CONSOLIDATION_MATT: moves each chosen file whole into the lowest free run
        /// that holds it.
        /// </summary>
        private void consolidate(DriveObject drive, SafeFileHandle volume, int percentToDefragment) {
            List<FileClusters> files;
            int analyzed;
            lock (DriveObject.fileslock) {
                files = selectFragmented(drive.fileClusters, percentToDefragment);
                analyzed = drive.fileClusters.Count;
            }
            for (int i = 0; i < files.Count && !stopRequested; i++) {
                FileClusters fc = files[i];
                long clusters = fc.clusterCount();
                // The handlers may read the bitmap anew, so the runs are taken from the drive each time.
                FreeClusterRun target = findFreeRun(drive.volumeFreeClusters, clusters);
                if (target == null) {
                    continue;
                }
                long lcn = Helpers.Int64FromLargeInteger(target.startLCN);
                using (SafeFileHandle file = DllWrapper.OpenFile(fc.FileName)) {
                    if (file.IsInvalid || !DllWrapper.MoveFile(volume, file, 0, lcn, (uint)clusters)) {
                        continue;
                    }
                }
                target.startLCN = Helpers.LargeIntegerFromInt64(lcn + clusters);
                target.ClusterCount -= clusters;
                FileClusters moved = FileClusters.read(new FileInfo(fc.FileName));
                if (moved != null) {
                    lock (DriveObject.fileslock) {
                        fc.Extents = moved.Extents;
                        fc.ExtentsCount = moved.ExtentsCount;
                    }
                }

                raise(() => defragMessageReceived?.Invoke(fc.FileName));
                DiskmapDrawStruct summary = new DiskmapDrawStruct { Lcn = 0, Size = drive.volumeSize };
                DiskmapDrawStruct movedRange = new DiskmapDrawStruct { Lcn = lcn, Size = clusters, Flags = 8 };
                raise(() => clusterMapGenerated?.Invoke(new DiskmapDrawStruct[] { summary, movedRange }));
                raiseStatistics(analyzed, (i + 1) * 100.0 / files.Count);
            }
        }

        /// <summary>
        /// The fragmented, movable files that are no system files, the first percentToDefragment
        /// percent of them.
        /// </summary>
        internal static List<FileClusters> selectFragmented(List<FileClusters> files, int percentToDefragment) {
            List<FileClusters> fragmented = files.FindAll(fc => fc.ExtentsCount > 1 && fc.Moveable && !fc.systemFile);
            return fragmented.Take(fragmented.Count * percentToDefragment / 100).ToList();
        }

        /// <summary>
        /// The first run that holds the clusters; the runs are in the bitmap's order, lowest first.
        /// </summary>
        internal static FreeClusterRun findFreeRun(List<FreeClusterRun> runs, long clusters) {
            return runs.Find(run => run.ClusterCount >= clusters);
        }

        private void raiseStatistics(int filesAnalyzed, double progress) {
            DefragStatistics statistics = new DefragStatistics { FilesAnalyzedTotal = filesAnalyzed, Progress = progress };
            raise(() => defragStatisticsCreated?.Invoke(statistics));
        }

        /// <summary>
        /// Calls each handler on its own, so that one that fails doesn't keep the code from the
        /// others (MainWindow goes on with its queue on DefragStop).
        /// </summary>
        private void raiseAction(DefragActionCode code) {
            DefragAction handlers = defragAction;
            if (handlers != null) {
                foreach (DefragAction handler in handlers.GetInvocationList()) {
                    raise(() => handler(code));
                }
            }
        }

        /// <summary>
        /// A handler's failure is logged and not thrown into the worker.
        /// </summary>
        private static void raise(Action handler) {
            try {
                handler();
            } catch (Exception e) {
                Log.Error("A defragmentation handler failed:", e);
            }
        }
    }
}

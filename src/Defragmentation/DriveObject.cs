using AbLog;
using JetDriveDefrag.DefragCore.DllHandling;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using Win32_API;

namespace JetDrive.Defragmentation {
    /// <summary>
    /// A volume and what a run has learnt of it. Positions and sizes are in clusters.
    /// </summary>
    public class DriveObject {
        /// <summary>
        /// Guards fileClusters of every drive.
        /// </summary>
        public static readonly object fileslock = new object();

        private const int BitmapBufferSize = 1024 * 1024;

        /// <summary>
        /// The drive's name without the trailing backslash, as "C:".
        /// </summary>
        public string driveLetter;
        public string volumeName;
        public long clusterSize;
        public long numberOfClusters;
        public long volumeSize;
        public List<FileClusters> fileClusters = new List<FileClusters>();
        public bool fileClustersCreated;
        public List<FreeClusterRun> volumeFreeClusters = new List<FreeClusterRun>();

        /// <summary>
        /// Time to read and write 100 MB for the time estimate. No run measures it, so it stays
        /// zero.
        /// </summary>
        public TimeSpan readWriteTime;

        internal volatile bool analysisCancelled;

        /// <summary>
        /// Ends an analysis of this drive that is under way.
        /// </summary>
        public void cancelAll() {
            analysisCancelled = true;
        }

        /// <summary>
        /// Reads the volume bitmap into volumeFreeClusters, lowest run first, and sets volumeSize.
        /// A failure is logged and leaves no runs.
        /// </summary>
        public List<FreeClusterRun> getVolumeFreeClusters() {
            List<FreeClusterRun> runs = new List<FreeClusterRun>();
            try {
                using (SafeFileHandle volume = DllWrapper.OpenVolume(driveLetter)) {
                    byte[] buffer = new byte[BitmapBufferSize];
                    long startingLcn = 0;
                    bool more = true;
                    while (more) {
                        int bytesReturned;
                        more = DllWrapper.GetVolumeBitmap(volume, startingLcn, buffer, out bytesReturned);
                        // VOLUME_BITMAP_BUFFER: StartingLcn, BitmapSize (the clusters from there to
                        // the end of the volume), then a bit for each cluster, set where it is used.
                        long bitmapStart = BitConverter.ToInt64(buffer, 0);
                        long bitmapSize = BitConverter.ToInt64(buffer, 8);
                        long clusterCount = Math.Min(bitmapSize, (bytesReturned - 16) * 8L);
                        addFreeRuns(runs, buffer, 16, bitmapStart, clusterCount);
                        volumeSize = bitmapStart + bitmapSize;
                        startingLcn = bitmapStart + clusterCount;
                    }
                }
            } catch (Exception e) {
                Log.Error("Could not read the free clusters of " + driveLetter + ":", e);
            }
            volumeFreeClusters = runs;
            return runs;
        }

        /// <summary>
        /// Adds the free clusters of a piece of the bitmap that starts at startingLcn, joining a
        /// run that goes on from the last one.
        /// </summary>
        internal static void addFreeRuns(List<FreeClusterRun> runs, byte[] bitmap, int offset, long startingLcn, long clusterCount) {
            FreeClusterRun last = runs.Count > 0 ? runs[runs.Count - 1] : null;
            long lastEnd = last == null ? -1 : Helpers.Int64FromLargeInteger(last.startLCN) + last.ClusterCount;
            for (long i = 0; i < clusterCount; i++) {
                if ((bitmap[offset + i / 8] & (1 << (int)(i % 8))) != 0) {
                    continue;
                }
                long lcn = startingLcn + i;
                if (lcn == lastEnd) {
                    last.ClusterCount++;
                } else {
                    last = new FreeClusterRun { startLCN = Helpers.LargeIntegerFromInt64(lcn), ClusterCount = 1 };
                    runs.Add(last);
                }
                lastEnd = lcn + 1;
            }
        }
    }
}

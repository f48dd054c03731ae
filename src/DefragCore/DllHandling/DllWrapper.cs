using AbLog;
using Microsoft.Win32.SafeHandles;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Win32_API;

namespace JetDriveDefrag.DefragCore.DllHandling {
    /// <summary>
    /// The calls into kernel32 that defragmenting a volume needs. Opening a volume takes
    /// administrator rights.
    /// </summary>
    public static class DllWrapper {
        private const uint GENERIC_READ = 0x80000000;
        private const uint FILE_READ_ATTRIBUTES = 0x80;
        private const uint SYNCHRONIZE = 0x100000;
        // FILE_SHARE_READ | FILE_SHARE_WRITE | FILE_SHARE_DELETE
        private const uint FILE_SHARE_ALL = 7;
        private const uint OPEN_EXISTING = 3;
        private const uint FSCTL_GET_VOLUME_BITMAP = 0x9006F;
        private const uint FSCTL_GET_RETRIEVAL_POINTERS = 0x90073;
        private const uint FSCTL_MOVE_FILE = 0x90074;
        private const int ERROR_HANDLE_EOF = 38;
        private const int ERROR_MORE_DATA = 234;

        /// <summary>
        /// The volume last opened, as "C:".
        /// </summary>
        private static string workingVolume;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint controlCode, ref STARTING_LCN_INPUT_BUFFER input, int inputSize, byte[] output, int outputSize, out int bytesReturned, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint controlCode, ref STARTING_VCN_INPUT_BUFFER input, int inputSize, byte[] output, int outputSize, out int bytesReturned, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint controlCode, ref MOVE_FILE_DATA input, int inputSize, IntPtr output, int outputSize, out int bytesReturned, IntPtr overlapped);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetDiskFreeSpace(string rootPathName, out uint sectorsPerCluster, out uint bytesPerSector, out uint numberOfFreeClusters, out uint totalNumberOfClusters);

        /// <summary>
        /// Opens the volume ("C:") and makes it the volume being worked on.
        /// </summary>
        public static SafeFileHandle OpenVolume(string driveLetter) {
            SafeFileHandle volume = CreateFile(@"\\.\" + driveLetter, GENERIC_READ, FILE_SHARE_ALL, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            if (volume.IsInvalid) {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Could not open the volume " + driveLetter);
            }
            workingVolume = driveLetter;
            return volume;
        }

        /// <summary>
        /// Opens a file for reading and moving its clusters. The handle is invalid where the file
        /// can't be opened.
        /// </summary>
        public static SafeFileHandle OpenFile(string path) {
            return CreateFile(path, FILE_READ_ATTRIBUTES | SYNCHRONIZE, FILE_SHARE_ALL, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
        }

        public static void GetClusterGeometry(string driveLetter, out long clusterSize, out long numberOfClusters) {
            uint sectorsPerCluster, bytesPerSector, freeClusters, totalClusters;
            if (!GetDiskFreeSpace(driveLetter + "\\", out sectorsPerCluster, out bytesPerSector, out freeClusters, out totalClusters)) {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Could not read the clusters of " + driveLetter);
            }
            clusterSize = (long)sectorsPerCluster * bytesPerSector;
            numberOfClusters = totalClusters;
        }

        /// <summary>
        /// The cluster count of the volume being worked on; 0 where there is none or it can't be
        /// read.
        /// </summary>
        public static long CalculateClustersCount() {
            if (workingVolume == null) {
                return 0;
            }
            try {
                long clusterSize, numberOfClusters;
                GetClusterGeometry(workingVolume, out clusterSize, out numberOfClusters);
                return numberOfClusters;
            } catch (Exception e) {
                Log.Error("Could not count the clusters:", e);
                return 0;
            }
        }

        /// <summary>
        /// FSCTL_GET_VOLUME_BITMAP from startingLcn into buffer. True while more of the bitmap
        /// follows.
        /// </summary>
        public static bool GetVolumeBitmap(SafeFileHandle volume, long startingLcn, byte[] buffer, out int bytesReturned) {
            STARTING_LCN_INPUT_BUFFER input = new STARTING_LCN_INPUT_BUFFER { StartingLcn = startingLcn };
            if (DeviceIoControl(volume, FSCTL_GET_VOLUME_BITMAP, ref input, Marshal.SizeOf(input), buffer, buffer.Length, out bytesReturned, IntPtr.Zero)) {
                return false;
            }
            return moreData(Marshal.GetLastWin32Error());
        }

        /// <summary>
        /// FSCTL_GET_RETRIEVAL_POINTERS from startingVcn into buffer. True while more extents
        /// follow. A file without clusters of its own returns no bytes.
        /// </summary>
        public static bool GetRetrievalPointers(SafeFileHandle file, long startingVcn, byte[] buffer, out int bytesReturned) {
            STARTING_VCN_INPUT_BUFFER input = new STARTING_VCN_INPUT_BUFFER { StartingVcn = startingVcn };
            if (DeviceIoControl(file, FSCTL_GET_RETRIEVAL_POINTERS, ref input, Marshal.SizeOf(input), buffer, buffer.Length, out bytesReturned, IntPtr.Zero)) {
                return false;
            }
            int error = Marshal.GetLastWin32Error();
            if (error == ERROR_HANDLE_EOF) {
                bytesReturned = 0;
                return false;
            }
            return moreData(error);
        }

        /// <summary>
        /// FSCTL_MOVE_FILE: moves clusterCount clusters of the file, from startingVcn on, to
        /// startingLcn. False where Windows refuses.
        /// </summary>
        public static bool MoveFile(SafeFileHandle volume, SafeFileHandle file, long startingVcn, long startingLcn, uint clusterCount) {
            MOVE_FILE_DATA input = new MOVE_FILE_DATA {
                FileHandle = file.DangerousGetHandle(),
                StartingVcn = startingVcn,
                StartingLcn = startingLcn,
                ClusterCount = clusterCount
            };
            int bytesReturned;
            return DeviceIoControl(volume, FSCTL_MOVE_FILE, ref input, Marshal.SizeOf(input), IntPtr.Zero, 0, out bytesReturned, IntPtr.Zero);
        }

        private static bool moreData(int error) {
            if (error == ERROR_MORE_DATA) {
                return true;
            }
            throw new Win32Exception(error);
        }
    }
}

using JetDriveDefrag.DefragCore.DllHandling;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.IO;
using Win32_API;

namespace JetDrive.Defragmentation {
    /// <summary>
    /// Where a file lies on its volume.
    /// </summary>
    public class FileClusters {
        public string FileName;
        public Extent[] Extents;
        public int ExtentsCount;
        public bool systemFile;

        /// <summary>
        /// False where a part of the file has no clusters of its own (sparse or compressed).
        /// </summary>
        public bool Moveable;

        /// <summary>
        /// The clusters that the file takes.
        /// </summary>
        internal long clusterCount() {
            return ExtentsCount == 0 ? 0 : Helpers.Int64FromLargeInteger(Extents[ExtentsCount - 1].NextVcn);
        }

        /// <summary>
        /// Reads the file's extents; null where the file can't be opened or read.
        /// </summary>
        internal static FileClusters read(FileInfo file) {
            try {
                using (SafeFileHandle handle = DllWrapper.OpenFile(file.FullName)) {
                    if (handle.IsInvalid) {
                        return null;
                    }
                    List<Extent> extents = new List<Extent>();
                    byte[] buffer = new byte[16 + 16 * 256];
                    bool more = true;
                    while (more) {
                        long startingVcn = extents.Count == 0 ? 0 : Helpers.Int64FromLargeInteger(extents[extents.Count - 1].NextVcn);
                        int bytesReturned;
                        more = DllWrapper.GetRetrievalPointers(handle, startingVcn, buffer, out bytesReturned);
                        // RETRIEVAL_POINTERS_BUFFER: ExtentCount, StartingVcn at 8, then NextVcn and
                        // Lcn of each extent from 16 on.
                        int count = bytesReturned < 16 ? 0 : BitConverter.ToInt32(buffer, 0);
                        for (int i = 0; i < count; i++) {
                            Extent extent;
                            extent.NextVcn = Helpers.LargeIntegerFromInt64(BitConverter.ToInt64(buffer, 16 + i * 16));
                            extent.LCN = Helpers.LargeIntegerFromInt64(BitConverter.ToInt64(buffer, 24 + i * 16));
                            extents.Add(extent);
                        }
                    }
                    FileClusters fc = new FileClusters();
                    fc.FileName = file.FullName;
                    fc.Extents = extents.ToArray();
                    fc.ExtentsCount = fc.Extents.Length;
                    fc.systemFile = (file.Attributes & FileAttributes.System) != 0;
                    fc.Moveable = !extents.Exists(extent => Helpers.Int64FromLargeInteger(extent.LCN) == -1);
                    return fc;
                }
            } catch (Exception) {
                return null;
            }
        }
    }
}

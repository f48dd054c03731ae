using System;
using System.Runtime.InteropServices;

namespace Win32_API {
    /// <summary>
    /// Input of FSCTL_GET_VOLUME_BITMAP.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct STARTING_LCN_INPUT_BUFFER {
        public long StartingLcn;
    }

    /// <summary>
    /// Input of FSCTL_GET_RETRIEVAL_POINTERS.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct STARTING_VCN_INPUT_BUFFER {
        public long StartingVcn;
    }

    /// <summary>
    /// Input of FSCTL_MOVE_FILE.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MOVE_FILE_DATA {
        public IntPtr FileHandle;
        public long StartingVcn;
        public long StartingLcn;
        public uint ClusterCount;
    }

    /// <summary>
    /// One extent of RETRIEVAL_POINTERS_BUFFER: the clusters from the previous extent's NextVcn
    /// up to this NextVcn lie from LCN on (LCN -1 where nothing is allocated).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Extent {
        public LARGE_INTEGER NextVcn;
        public LARGE_INTEGER LCN;
    }
}

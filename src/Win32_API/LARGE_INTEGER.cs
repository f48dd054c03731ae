using System.Runtime.InteropServices;

namespace Win32_API {
    /// <summary>
    /// A signed 64-bit number in its two halves, as Windows hands it over.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LARGE_INTEGER {
        public uint LowPart;
        public int HighPart;
    }
}

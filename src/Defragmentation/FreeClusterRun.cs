using Win32_API;

namespace JetDrive.Defragmentation {
    /// <summary>
    /// Free clusters that lie one after the other.
    /// </summary>
    public class FreeClusterRun {
        public LARGE_INTEGER startLCN;
        public long ClusterCount;
    }
}

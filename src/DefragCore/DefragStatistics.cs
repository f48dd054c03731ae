/*
 * Carries a run's count of analysed files and its progress to the handlers.
 */
namespace JetDriveDefrag.DefragCore {
    public class DefragStatistics {
        public int FilesAnalyzedTotal;

        /// <summary>
        /// 0 to 100.
        /// </summary>
        public double Progress;
    }
}

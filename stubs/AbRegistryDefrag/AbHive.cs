// Plain stand-in for the maker's registry library (AbRegistryDefrag): one loaded hive.
namespace AbRegistryDefrag {
    /// <summary>
    /// Both stay false: the stand-in neither analyzes nor compacts a hive.
    /// </summary>
    public class AbHive {
        public bool analyzed;
        public bool compacted;
    }
}

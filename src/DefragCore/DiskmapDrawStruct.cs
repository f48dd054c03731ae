namespace JetDriveDefrag.DefragCore {
    /// <summary>
    /// A range of clusters to draw. Flags: 1 movable, 2 system file, 8 defragmented, 16 page file.
    /// </summary>
    public struct DiskmapDrawStruct {
        public long Lcn;
        public long Size;
        public int Flags;
    }
}

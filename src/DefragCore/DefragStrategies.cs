namespace JetDriveDefrag.DefragCore {
    public enum DefragStrategies {
        /// <summary>
        /// Each fragmented file is moved whole into the lowest free run that holds it.
        /// </summary>
        FREE_SPACE_CONSOLIDATION_MATT
    }
}

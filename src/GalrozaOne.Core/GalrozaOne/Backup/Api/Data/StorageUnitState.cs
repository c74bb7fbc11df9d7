namespace GalrozaOne.Backup.Api.Data {
    /// <summary>
    /// Gets storage unit state.
    /// </summary>
    public enum StorageUnitState {
        /// <summary>
        /// Storage unit available.
        /// </summary>
        Available,

        /// <summary>
        /// Storage unit unreachable.
        /// </summary>
        Unreachable,

        /// <summary>
        /// Locked by another program (integration over local volume).
        /// </summary>
        LockedForIntegration,

        /// <summary>
        /// Encrypted volume in locked state.
        /// </summary>
        EncryptionLocked,

        /// <summary>
        /// Indexing
        /// </summary>
        Indexing,
    }
}

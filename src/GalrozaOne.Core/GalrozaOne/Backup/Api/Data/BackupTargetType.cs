namespace GalrozaOne.Backup.Api.Data {
    /// <summary>
    /// Backup target type
    /// </summary>
    public enum BackupTargetType {
        /// <summary>
        /// The online target
        /// </summary>
        Online,

        /// <summary>
        /// The local replication target
        /// </summary>
        OnBox,

        /// <summary>
        /// Backups to a volume
        /// </summary>
        Volume,

        /// <summary>
        /// Backup to a path
        /// </summary>
        Path,

        Container,

        Url,

        VirtualMachine,

        Computer
    }
}

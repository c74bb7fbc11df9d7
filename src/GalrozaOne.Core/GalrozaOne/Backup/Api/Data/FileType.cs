namespace GalrozaOne.Backup.Api.Data {
    /// <summary>
    /// File type for GetFile.
    /// </summary>
    public enum FileType {
        /// <summary>
        /// Unknown file type.
        /// </summary>
        Unknown,

        /// <summary>
        /// Physical server, local only.
        /// </summary>
        LocalServer,

        /// <summary>
        /// Physical server.
        /// </summary>
        Server,

        /// <summary>
        /// Provider.
        /// </summary>
        Provider,

        /// <summary>
        /// Drive.
        /// </summary>
        Drive,

        /// <summary>
        /// Disk.
        /// </summary>
        Disk,

        /// <summary>
        /// Partition.
        /// </summary>
        Partition,

        /// <summary>
        /// Folder.
        /// </summary>
        Folder,

        /// <summary>
        /// File.
        /// </summary>
        File,

        /// <summary>
        /// Component type, old way.
        /// </summary>
        ComponentType,

        /// <summary>
        /// Component (a child of some physical server or local server).
        /// </summary>
        Component,

        /// <summary>
        /// Server groups
        /// </summary>
        ServersGroup,

        /// <summary>
        /// Authentication error (never used, but maintained to mirror declaration from 8.6)
        /// </summary>
        AuthenticationError,

        /// <summary>
        /// Component provider error (never used, but maintained to mirror declaration from 8.6)
        /// </summary>
        ComponentProviderError,

        /// <summary>
        /// Unexpected error (never used, but maintained to mirror declaration from 8.6)
        /// </summary>
        UnexpectedError,
        Deleted,
        Virtual,
        Path,
        ProductionCheckpoint,
    }
}

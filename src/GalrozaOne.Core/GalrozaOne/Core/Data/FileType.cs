namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// Type of backup information node
    /// </summary>
    public enum FileType
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Local server
        /// </summary>
        LocalServer,
        /// <summary>
        /// Server
        /// </summary>
        Server,
        /// <summary>
        /// Provider
        /// </summary>
        Provider,
        /// <summary>
        /// Drive
        /// </summary>
        Drive,
        /// <summary>
        /// Folder
        /// </summary>
        Folder,
        /// <summary>
        /// File
        /// </summary>
        File,
        /// <summary>
        /// Component type
        /// </summary>
        ComponentType = 7,
        /// <summary>
        /// Component
        /// </summary>
        Component = 8,
        /// <summary>
        /// Servers group
        /// </summary>
        ServersGroup = 9,
        /// <summary>
        /// Authentication error
        /// </summary>
        AuthenticationError = 10,
    }
}

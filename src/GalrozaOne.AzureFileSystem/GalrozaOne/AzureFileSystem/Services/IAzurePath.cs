namespace GalrozaOne.AzureFileSystem.Services
{
    /// <summary>
    /// Locates a drive or an item within a drive on a host, with the protocol and name used to
    /// build request paths. Paths are walked upward through GetParentItemOrDrive, which yields the
    /// containing item or, at the top, the drive itself. The optional spec passed to the path
    /// getters is appended to the path they build.
    /// </summary>
    public interface IAzurePath
    {
        /// <summary>
        /// Gets the host.
        /// </summary>
        /// <value>
        /// The host.
        /// </value>
        string Host { get; }

        /// <summary>
        /// Gets the protocol.
        /// </summary>
        /// <value>
        /// The protocol.
        /// </value>
        string Protocol { get; }

        /// <summary>
        /// Gets the name of the drive part.
        /// </summary>
        /// <value>
        /// The name of the drive part.
        /// </value>
        AzurePathDrivePart DrivePart { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; }

        /// <summary>
        /// Gets the resource path.
        /// </summary>
        /// <param name="spec">The spec.</param>
        /// <returns></returns>
        string GetResourcePath(string spec = null);

        /// <summary>
        /// Gets the drive item path.
        /// </summary>
        /// <param name="spec">The spec.</param>
        /// <returns></returns>
        string GetDriveItemPath(string spec = null);

        /// <summary>
        /// Gets the parent item or drive.
        /// </summary>
        /// <returns></returns>
        IAzurePath GetParentItemOrDrive();
    }
}

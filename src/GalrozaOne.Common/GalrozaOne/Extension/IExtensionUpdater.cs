namespace GalrozaOne.Extension;

using IO.FS9;

/// <summary>
/// Updates extensions. This is not Browser related
/// </summary>
public interface IExtensionUpdater
{
    /// <summary>
    /// Gets the update.
    /// </summary>
    /// <param name="extensionName">Name of the extension.</param>
    /// <param name="extensionVersion">The extension version.</param>
    /// <returns></returns>
    Version? GetUpdate(string extensionName, Version extensionVersion);

    /// <summary>
    /// Downloads the update.
    /// </summary>
    /// <param name="extensionName">Name of the extension.</param>
    /// <param name="onlineVersion">The online version.</param>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="downloadDirectory">The download directory.</param>
    /// <returns></returns>
    EntryPath DownloadUpdate(string extensionName, Version onlineVersion, IFileSystem9 fileSystem, EntryPath downloadDirectory);
}

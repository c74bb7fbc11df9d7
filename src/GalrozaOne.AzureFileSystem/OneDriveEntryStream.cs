using GalrozaOne.AzureFileSystem.IO.FS9;
using GalrozaOne.IO.FS9;

/// <summary>
/// An open file or sub-stream for <see cref="OneDriveFileSystem9"/>
/// </summary>
internal sealed class OneDriveEntryStream : EntryStream
{
    /// <summary>
    /// Gets the entry path, as a OneDrive entry.
    /// </summary>
    public OneDriveEntry GetEntry() => (OneDriveEntry)base.EntryPath;
}

using System.Runtime.Serialization;

namespace GalrozaOne.IO.FS9.Cache;

/// <summary>
/// In-stream entry of <see cref="DirectoryContentCacheFileSystem9"/>.
/// </summary>
[DataContract(Name = "DirectoryContentCacheFileSystem9Entry")]
public class DirectoryContentCacheFileSystem9Entry : Wrapper.WrapperEntry
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DirectoryContentCacheFileSystem9Entry"/> class.
    /// </summary>
    /// <param name="innerEntryPath"></param>
    /// <param name="path">Path</param>
    /// <param name="isDirectory">if set to <c>true</c> [is directory].</param>
    public DirectoryContentCacheFileSystem9Entry(EntryPath innerEntryPath, EntryPath path, bool? isDirectory) : base(innerEntryPath, path, null)
        => IsDirectory = isDirectory;

    /// <summary>
    /// Gets a value indicating whether this instance is directory.
    /// </summary>
    public bool? IsDirectory { get; }
}

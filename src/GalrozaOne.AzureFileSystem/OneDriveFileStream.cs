using System.IO;
using GalrozaOne.AzureFileSystem.IO.FS9;
using GalrozaOne.IO;

/// <summary>
/// A <see cref="Stream" /> to read from "cloud file"
/// </summary>
/// <seealso cref="Stream" />
internal sealed class OneDriveFileStream : SparseStream
{
    /// <summary>
    /// The entry
    /// </summary>
    private readonly OneDriveEntry _entry;

    /// <summary>
    /// The file system
    /// </summary>
    private readonly OneDriveFileSystem9 _fileSystem;

    /// <summary>
    /// The buffer length
    /// </summary>
    private readonly int _bufferLength;

    /// <summary>
    /// The URL cache
    /// </summary>
    private UriTimestamp _urlCache;

    /// <summary>
    /// Initializes a new instance of the <see cref="OneDriveFileStream" /> class.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <param name="fileSystem">The FS.</param>
    /// <param name="bufferLength">Length of the buffer.</param>
    public OneDriveFileStream(OneDriveEntry entry, OneDriveFileSystem9 fileSystem, int bufferLength)
    {
        _entry = entry;
        _fileSystem = fileSystem;
        _bufferLength = bufferLength;
    }

    /// <summary>
    /// Obtains the real length of the stream.
    /// </summary>
    /// <returns>
    /// A long value representing the length of the stream in bytes.
    /// </returns>
    protected override long? GetLength()
    {
        return _entry.Size;
    }

    /// <summary>
    /// Gets the inner stream for specified position.
    /// </summary>
    /// <param name="position">The position.</param>
    /// <param name="availableStart"></param>
    /// <param name="availableEnd"></param>
    /// <returns></returns>
    protected override Stream GetStream(long position, out long availableStart, out long availableEnd)
    {
        availableStart = position;
        // Each inner stream covers at most _bufferLength bytes from the position. For example,
        // position 1000 with a buffer of 4096 gives the range 1000 to 5096. The end may pass the
        // file size.
        availableEnd = availableStart + _bufferLength;
        // The URL cache is passed by ref, so the file system can reuse or refresh the download URL
        // across range requests on this stream.
        return _fileSystem.OpenDownloadStream(_entry, availableStart, availableEnd - availableStart, ref _urlCache);
    }
}

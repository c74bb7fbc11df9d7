/*
 * Presents a OneDriveEntry as a SparseStream whose length is the entry's size and whose data is
 * fetched in fixed-size ranges through the file system's ReadRange.
 */
using System.IO;
using GalrozaOne.Azure.IO.FS9;
using GalrozaOne.IO;

sealed class OneDriveEntryStream : SparseStream
{
    private readonly OneDriveEntry _entry;
    private readonly OneDriveFileSystem9 _fileSystem;
    private readonly int _blockSize;
    /// <summary>
    /// Passed by ref to every ReadRange call, so a value set by one block read is handed to the
    /// next.
    /// </summary>
    private TimestampedUri _downloadUri;

    public OneDriveEntryStream(OneDriveEntry entry, OneDriveFileSystem9 fileSystem, int blockSize)
    {
        _entry = entry;
        _fileSystem = fileSystem;
        _blockSize = blockSize;
    }

    protected override long? GetLength() => _entry.GetSize();

    protected override Stream GetStream(long position, out long start, out long end)
    {
        start = position;
        // Position 8192 with block size 4096 requests bytes 8192 to 12288; end is not clamped to
        // the entry length.
        end = start + _blockSize;
        return _fileSystem.ReadRange(_entry, start, end - start, ref _downloadUri);
    }
}

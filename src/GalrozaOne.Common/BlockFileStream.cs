using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using System.IO;

/// <summary>
/// Sparse storage stream
/// </summary>
internal sealed class BlockFileStream : SparseStream
{
    /// <summary>
    /// The file system
    /// </summary>
    private readonly IFileSystem9 _fileSystem;

    /// <summary>
    /// The destination folder
    /// </summary>
    private readonly EntryPath _destinationFolder;

    /// <summary>
    /// The prefix
    /// </summary>
    private readonly string _prefix;

    /// <summary>
    /// The chunk length
    /// </summary>
    private readonly long _chunkLength;

    /// <summary>
    /// The length of data written
    /// </summary>
    private long _written;
    /// <summary>
    /// The chunks this stream has already created
    /// </summary>
    private readonly System.Collections.Generic.HashSet<long> _createdChunks = new();
    /// <summary>
    /// Initializes a new instance of the <see cref="BlockFileStream" /> class.
    /// </summary>
    /// <param name="destinationFolder">The destination path.</param>
    /// <param name="prefix">The prefix.</param>
    /// <param name="chunkLength">Length of the chunk.</param>
    /// <param name="fileSystem">The file system.</param>
    public BlockFileStream(AnyPath destinationFolder, string prefix, long chunkLength, IFileSystem9 fileSystem)
    {
        // A null file system falls back to the local one.
        _fileSystem = fileSystem ?? UnifiedFileSystem9.Local;
        _destinationFolder = _fileSystem.TryParse(destinationFolder);
        _prefix = prefix;
        _chunkLength = chunkLength;
    }

    /// <summary>
    /// Gets a value indicating whether the stream supports reading
    /// </summary>
    /// <value><c>true</c> if this instance can read; otherwise, <c>false</c></value>
    public override bool CanRead => true;
    /// <summary>
    /// Gets a value indicating whether the stream supports seeking
    /// </summary>
    /// <value><c>true</c> if this instance can seek; otherwise, <c>false</c></value>
    public override bool CanSeek => true;

    /// <summary>
    /// Gets the length in bytes of the stream.
    /// </summary>
    /// <returns></returns>
    protected override long? GetLength()
    {
        // Length is the highest position ever written, not the sum of bytes written, so
        // overwriting earlier data or seeking backward does not shrink it.
        return _written;
    }

    /// <summary>
    /// Releases the underlying stream.
    /// </summary>
    /// <param name="stream">The stream.</param>
    protected override void ReleaseStream(Stream stream)
    {
        stream.Dispose();
    }

    /// <summary>
    /// Writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
    /// </summary>
    /// <param name="buffer">An array of bytes. This method copies <paramref name="count" /> bytes from <paramref name="buffer" /> to the current stream.</param>
    /// <param name="offset">The zero-based byte offset in <paramref name="buffer" /> at which to begin copying bytes to the current stream.</param>
    /// <param name="count">The number of bytes to be written to the current stream.</param>
    public override void Write(byte[] buffer, int offset, int count)
    {
        base.Write(buffer, offset, count);
        // Only a write that ends past the previous maximum extends the length.
        if (Position > _written)
            _written = Position;
    }

    /// <summary>
    /// Gets the stream for the specified position.
    /// </summary>
    /// <param name="position">The position.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    /// <returns></returns>
    protected override Stream GetStream(long position, out long start, out long end)
    {
        var b = new System.Text.StringBuilder();
        // Each chunk file covers [chunk * length, (chunk + 1) * length); for example with a length
        // of 100, position 250 is chunk 2, covering 200 to 300.
        var chunk = position / _chunkLength;
        var name = chunk;
        // The chunk number becomes five base-26 letters, most significant first, so names sort in
        // chunk order: chunk 0 is "aaaaa", chunk 27 is "aaabb". Beyond 26^5 chunks the names wrap
        // and repeat.
        for (var i = 0; i < 5; i++)
        {
            var c = (char)('a' + name % 26);
            name /= 26;
            b.Insert(0, c);
        }
        b.Insert(0, _prefix);
        start = chunk * _chunkLength;
        end = start + _chunkLength;
        // A chunk is created (truncated) once; a chunk reached again is reopened with its data.
        if (!_createdChunks.Add(chunk))
            return _fileSystem.Open(_destinationFolder / b.ToString(), null, EntryAccess.ReadWrite, null, null);
        return _fileSystem.Create(_destinationFolder / b.ToString(), null, EntryAccess.Write | EntryAccess.Truncate, EntryVersionType.File, EntryVersionAttributes.None, null, null, null, null);
    }
}

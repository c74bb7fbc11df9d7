using System;
using System.IO;
using GalrozaOne.Backup.Storage.IO.FS9.Fragment;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Utility;

/// <summary>
/// This is the backup side of fragmented streams:
/// it does decode data fragment by fragment.
/// </summary>
/// <seealso cref="Stream" />
[FileSystem9ExceptionWrapper]
internal sealed class FragmentStream3 : Stream, IFragmentReferenceSource
{
    /// <summary>
    /// Length of this stream
    /// </summary>
    private readonly long _length;

    /// <summary>
    /// Actual position
    /// </summary>
    private long _position;

    /// <summary>
    /// Transaction source
    /// </summary>
    private readonly TransactionSource _transactionSource;

    /// <summary>
    /// Security info for new files
    /// </summary>
    private readonly IdentitySource _identitySource;

    /// <summary>
    /// File references, bits & pieces of...
    /// </summary>
    private readonly FragmentReference[] _fragmentReferences;

    /// <summary>
    /// Length of each of those bits & pieces
    /// </summary>
    private readonly int?[] _pieceLenths;

    /// <summary>
    /// File system
    /// </summary>
    private readonly FragmentFileSystem9 _fileSystem9;

    /// <summary>
    /// Entry this stream refers to
    /// </summary>
    private readonly FragmentEntry? _entry;

    /// <summary>
    /// Buffer for current data piece
    /// </summary>
    private readonly byte[] _data;

    /// <summary>
    /// Index of the fragment reference currently in cache
    /// </summary>
    private int _cacheIndex;

    /// <summary>
    /// Start position for current cache
    /// </summary>
    private long _cacheStart;

    /// <summary>
    /// Length of current cache
    /// </summary>
    private int _cacheLength;

    /// <summary>
    /// Gets the fragment reference.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <returns></returns>
    public FragmentReference GetFragmentReference(int index)
        => _fragmentReferences[index];

    /// <summary>
    /// Initializes a new instance of the <see cref="FragmentStream3"/> class.
    /// </summary>
    /// <param name="fileSystem9">The file system9.</param>
    /// <param name="entry">The entry.</param>
    /// <param name="fork">The fork.</param>
    /// <param name="bufferSize">Size of the buffer.</param>
    /// <param name="source">The source.</param>
    /// <param name="identitySource">The identity source.</param>
    public FragmentStream3(FragmentFileSystem9 fileSystem9, FragmentEntry? entry, FragmentEntryFork fork, int bufferSize, TransactionSource source, IdentitySource identitySource)
    {
        _fileSystem9 = fileSystem9;
        _entry = entry;
        // The fork's length, read from its fragments.
        _length = fork.ForkLength;
        _fragmentReferences = fork.FragmentReferences;
        // A null entry means that piece's length is not yet known; lengths are filled in lazily,
        // the first time each fragment is read.
        _pieceLenths = new int?[_fragmentReferences.Length];
        // Each fragment must fit in this buffer, because a fragment read is capped at the buffer
        // size.
        _data = new byte[bufferSize];
        _transactionSource = source;
        _identitySource = identitySource;
    }

    /// <summary>
    /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
    /// </summary>
    public override void Flush()
    {
    }

    /// <summary>
    /// When overridden in a derived class, gets or sets the position within the current stream.
    /// </summary>
    /// <value>The position.</value>
    public override long Position
    {
        get => _position;
        set => Seek(value, SeekOrigin.Begin);
    }

    /// <summary>
    /// When overridden in a derived class, sets the length of the current stream.
    /// </summary>
    /// <param name="value">The desired length of the current stream in bytes.</param>
    /// <exception cref="NotSupportedException">This stream is read-only.</exception>
    public override void SetLength(long value)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
    /// </summary>
    /// <param name="buffer">An array of bytes. This method copies <paramref name="count" /> bytes from <paramref name="buffer" /> to the current stream.</param>
    /// <param name="offset">The zero-based byte offset in <paramref name="buffer" /> at which to begin copying bytes to the current stream.</param>
    /// <param name="count">The number of bytes to be written to the current stream.</param>
    /// <exception cref="NotSupportedException">This stream is read-only.</exception>
    public override void Write(byte[] buffer, int offset, int count)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// When overridden in a derived class, gets a value indicating whether the current stream supports reading.
    /// </summary>
    /// <value><see langword="true" />, to read is always true.</value>
    public override bool CanRead => true;

    /// <summary>
    /// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
    /// </summary>
    /// <value><see langword="true" />, because we can seek.</value>
    public override bool CanSeek => true;

    /// <summary>
    /// When overridden in a derived class, gets a value indicating whether the current stream supports writing.
    /// </summary>
    /// <value><see langword="false" />, this stream is read-only.</value>
    public override bool CanWrite => false;

    /// <summary>
    /// When overridden in a derived class, gets the length in bytes of the stream.
    /// </summary>
    public override long Length => _length;

    /// <summary>
    /// When overridden in a derived class, sets the position within the current stream.
    /// </summary>
    /// <param name="offset">A byte offset relative to the <paramref name="origin" /> parameter.</param>
    /// <param name="origin">A value of type <see cref="T:System.IO.SeekOrigin" /> indicating the reference point used to obtain the new position.</param>
    /// <returns>
    /// The new position within the current stream.
    /// </returns>
    public override long Seek(long offset, SeekOrigin origin)
    {
        // Seeking never loads data; the cache is checked against the new position on the next read
        // only.
        _position = origin.ComputePosition(offset, _position, Length);
        return Position;
    }

    /// <summary>
    /// When overridden in a derived class, reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
    /// </summary>
    /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between <paramref name="offset" /> and (<paramref name="offset" /> + <paramref name="count" /> - 1) replaced by the bytes read from the current source.</param>
    /// <param name="offset">The zero-based byte offset in <paramref name="buffer" /> at which to begin storing the data read from the current stream.</param>
    /// <param name="count">The maximum number of bytes to be read from the current stream.</param>
    /// <returns>
    /// The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.
    /// </returns>
    public override int Read(byte[] buffer, int offset, int count)
    {
        var read = 0;
        while (count > 0)
        {
            var (data, dataStart, dataLength) = GetCacheInformation(Position);
            // A negative length means the position lies beyond every fragment, so the read ends
            // early.
            if (dataLength < 0)
                break;
            // The offset within the buffer fits in an int because it is smaller than the cached
            // length, which itself fits in the buffer.
            var position = (int)(Position - dataStart);
            // The copy is bounded by the rest of the cached piece, the caller's count and the
            // declared length. For example, with 100 cached bytes, position 90 within the piece,
            // count 50 and 5 bytes left before Length, 5 bytes are copied.
            var read1 = (int)Math.Min(Math.Min(dataLength - position, count), Length - Position);
            // A zero means the end of the declared length was reached, or an empty piece was hit;
            // stopping here keeps the loop from spinning.
            if (read1 == 0)
                break;
            data.Copy(position, buffer, offset, read1);
            _position += read1;
            offset += read1;
            count -= read1;
            read += read1;
        }

        return read;
    }

    /// <summary>
    /// Updates the cache by reading from underlying storage.
    /// </summary>
    /// <param name="start">The start.</param>
    /// <param name="fragmentReferenceIndex">Index of the fragment reference.</param>
    private void UpdateCache(long start, int fragmentReferenceIndex)
    {
        var dataLength = _fragmentReferences[fragmentReferenceIndex];
        // The fragment's actual length is whatever ReadFragment returns, which is at most the
        // buffer size.
        _cacheLength = _fileSystem9.ReadFragment(dataLength, _data, 0, _data.Length, _transactionSource, _identitySource);
        _cacheStart = start;
        // The length is recorded so later scans can skip past this fragment without reading it
        // again.
        _pieceLenths[fragmentReferenceIndex] = _cacheLength;
        _cacheIndex = fragmentReferenceIndex;
    }

    /// <summary>
    /// Updates the cache.
    /// </summary>
    /// <param name="position">The position.</param>
    private void UpdateCache(long position)
    {
        var start = 0L;
        for (var i = 0; i < _pieceLenths.Length; i++)
        {
            // A piece's start depends on the lengths of every piece before it, so any unknown
            // length has to be read before the scan can go on.
            if (!_pieceLenths[i].HasValue)
                UpdateCache(start, i);
            // A null length cannot occur here, since it was filled in just above. Using strict
            // less-than for the upper bound puts the end of one piece into the next piece.
            if (position >= start && position < start + _pieceLenths[i]) // ok, don't touch to the 'less' before, this is expected
            {
                // The lazy load above may have left a different fragment in the buffer, so this
                // piece is reloaded unless it is already cached.
                if (_cacheIndex != i)
                    UpdateCache(start, i);
                return;
            }

            start += _pieceLenths[i]!.Value;
        }

        // A position past the last piece sets every cache field to -1; GetCacheInformation reports
        // that as a negative length, and the next call rescans.
        _cacheStart = -1;
        _cacheLength = -1;
        _cacheIndex = -1;
    }

    /// <summary>
    /// Gets the cache information.
    /// </summary>
    /// <param name="position">The position.</param>
    /// <returns></returns>
    private (byte[] data, long start, long length) GetCacheInformation(long position)
    {
        // With the initial zero start and zero length, this test always fails to match, so the
        // first read triggers a scan.
        if (position < _cacheStart || position >= _cacheStart + _cacheLength)
            UpdateCache(position);
        return (_data, _cacheStart, _cacheLength);
    }
}

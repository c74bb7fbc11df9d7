using GalrozaOne;
using GalrozaOne.Backup.Storage.IO.FS9.Fragment;
using GalrozaOne.Events;
using GalrozaOne.Exceptions;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Reflection;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

/// <summary>
/// Specific stream for FS9
/// </summary>
[FileSystem9ExceptionWrapper]
internal sealed class FragmentStream2 : FragmentStream, IFragmentStream
{
    private readonly TransactionSource _transactionSource;
    private readonly IdentitySource _identitySource;
    private readonly IList<FragmentReference> _fragmentReferences;
    private HashSet<byte[]> _fragmentSignatures;
    private byte[] _smallFragmentContents;
    private readonly int _fragmentSize;
    private readonly WriteBuffer _writeBuffer;
    private FragmentFileSystem9 _fileSystem;
    private readonly DateTime _now;
    private bool _flushed;
    private readonly FragmentEntryFork _fragmentEntryFork;
    private long _length;
    private EventHandler _disposed;

    /// <summary>
    /// Gets the list of fragment references.
    /// </summary>
    /// <returns>The fragment references.</returns>
    public override IEnumerable<FragmentReference> GetFragmentReferences() => _fragmentReferences;

    /// <summary>
    /// Gets the small fragment contents, if there is no fragment reference.
    /// </summary>
    public override byte[] GetInlineContent() => _smallFragmentContents;

    /// <summary>
    /// Returns <c>true</c> when small fragment contents are available.
    /// </summary>
    public bool HasInlineContent() => GetInlineContent() != null;

    /// <summary>
    /// Returns <c>true</c> when at least one fragment reference is present.
    /// </summary>
    public override bool HasFragments() => _fragmentReferences.Count > 0;

    /// <summary>
    /// Gets the fragment size.
    /// </summary>
    public int FragmentSize => _fragmentSize;

    /// <summary>
    /// Gets the length in bytes of the stream.
    /// </summary>
    public override long Length => _length;

    /// <summary>
    /// Adds a handler called when the stream is disposed, so fragment references can be ref'd
    /// </summary>
    /// <param name="handler">The handler.</param>
    public override void AddChangedHandler(EventHandler handler)
    {
        // Lock-free add: the handler is combined into the value last read. The loop retries if
        // another thread replaced the delegate in between, so concurrent adds are not lost.
        var current = _disposed;
        EventHandler previous;
        do
        {
            previous = current;
            var combined = (EventHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref _disposed, combined, previous);
        } while (current != previous);
    }

    /// <summary>
    /// Removes a handler called when the stream is disposed.
    /// </summary>
    /// <param name="handler">The handler.</param>
    public override void RemoveChangedHandler(EventHandler handler)
    {
        // Same compare-and-swap loop as AddChangedHandler. Removing an absent handler leaves the
        // delegate unchanged.
        var current = _disposed;
        EventHandler previous;
        do
        {
            previous = current;
            var remaining = (EventHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref _disposed, remaining, previous);
        } while (current != previous);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FragmentStream2"/> class.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="now">The time.</param>
    /// <param name="fragmentEntryFork">The fragment entry fork.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <param name="entryVersionInformation">The entry version information.</param>
    public FragmentStream2(FragmentFileSystem9 fileSystem, DateTime now, FragmentEntryFork fragmentEntryFork, TransactionSource transactionSource, IdentitySource identitySource, EntryVersionInformation entryVersionInformation = null)
    {
        _fileSystem = fileSystem;
        _now = now;
        _fragmentEntryFork = fragmentEntryFork;
        _transactionSource = transactionSource;
        _identitySource = identitySource;
        // The set is seeded with the previous version's signatures, so fragments unchanged since
        // that version are referenced rather than stored again.
        _fragmentSignatures = CollectFragmentSignatures(entryVersionInformation as FragmentEntryVersionInformation);
        _fragmentSize = fileSystem.WriteFragmentSize;
        _fragmentReferences = new List<FragmentReference>();
        // The buffer is given WriteSegment as its sink for each fragment-sized chunk.
        _writeBuffer = new WriteBuffer(_fragmentSize, WriteSegment);
    }

    /// <summary>
    /// Collects the fragment signatures from a given entry version
    /// </summary>
    /// <param name="entryVersionInformation">The entry version information.</param>
    /// <returns></returns>
    private HashSet<byte[]> CollectFragmentSignatures(FragmentEntryVersionInformation entryVersionInformation)
    {
        if (entryVersionInformation != null)
        {
            // The step number only tells the critical log entry which stage failed.
            var step = 1;
            try
            {
                var forks = entryVersionInformation.GetForks();
                step = 2;
                IReadOnlyCollection<FragmentReference> references = forks == null
                    ? null
                    : forks.SelectMany(SelectReferences).WhereNonNull().Read();
                step = 3;
                IReadOnlyCollection<byte[]> signatures = references == null
                    ? null
                    : references.Select(SelectSignature).WhereNonNull().Read();
                step = 4;
                if (signatures != null)
                    return new HashSet<byte[]>(signatures, BytesEqualityComparer.Default);
            }
            catch (NotSupportedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (Exception e)
            {
                // Any other exception is logged and swallowed, so a bad previous version only
                // costs deduplication, not the write.
                Event9.PersistentLog.WriteFormat(Log9Level.Critical, $"Unexpected exception while collecting fragment references at step {step} on {entryVersionInformation.BackingPath}: {e}");
            }
        }
        // With no usable previous version, deduplication starts from an empty set.
        return new HashSet<byte[]>(BytesEqualityComparer.Default);
    }

    /// <summary>
    /// Selects the fragment references of a fork.
    /// </summary>
    /// <param name="fragmentEntryFork">The fragment entry fork.</param>
    /// <returns></returns>
    protected IEnumerable<FragmentReference> SelectReferences(FragmentEntryFork fragmentEntryFork)
        => fragmentEntryFork?.FragmentReferences;

    /// <summary>
    /// Selects the signature of a fragment reference.
    /// </summary>
    /// <param name="fragmentReference">The fragment reference.</param>
    /// <returns></returns>
    protected byte[] SelectSignature(FragmentReference fragmentReference)
        => fragmentReference?.FragmentSignature;

    /// <summary>
    /// Writes a fragment.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="count">The count.</param>
    private void WriteSegment(byte[] value, int count)
    {
        // A zero-length segment records nothing, so an empty file has neither references nor
        // inline content.
        if (count == 0) return;
        // This is checked before any hashing, so a segment arriving after the final one fails
        // without touching state.
        if (_fileSystem == null) throw new ObjectDisposedException("Stream is already disposed");
        var fileSystem = _fileSystem;
        // possible small file optimization
        if (_flushed)
        {
            // Clearing the file system reference closes the stream, so a later Write or
            // WriteSegment throws ObjectDisposedException. It happens before the small-file check,
            // so this holds even when the contents end up inline.
            _fileSystem = null;
            // A file is kept inline only when this final segment is its only data: no reference
            // has been recorded yet and the buffered size fits within the file system's immediate
            // fragment size. If the file system sets no immediate size, content is always
            // fragmented.
            if (_fragmentReferences.Count == 0 && fileSystem.ImmediateFragmentSize.HasValue && _writeBuffer.Size <= fileSystem.ImmediateFragmentSize.Value)
            {
                // The copy is trimmed to count bytes, so the inline array length equals the file
                // length.
                _smallFragmentContents = new byte[count];
                BytesUtility.Copy(value, 0, _smallFragmentContents, 0, count);
                return;
            }
        }
        // An all-zero segment gets a null signature. Its reference is still added below, so
        // fragment indexes keep matching byte offsets.
        var fragmentReference = new FragmentReference(ComputeSignature(value, count, fileSystem), _now);
        // A segment is stored only when its signature is new and it is not all zeros. The set
        // compares signatures by content, so equal hashes from earlier segments or the previous
        // version are never written twice.
        if (!_fragmentSignatures.Contains(fragmentReference.FragmentSignature) && !IsEmptyFragment(value, count))
        {
            fileSystem.WriteFragment(value, 0, count, _now, _transactionSource, _identitySource, fragmentReference);
            // The signature is recorded only after WriteFragment returns. If the write throws, the
            // same content will be tried again on a later segment.
            _fragmentSignatures.Add(fragmentReference.FragmentSignature);
        }
        _fragmentReferences.Add(fragmentReference);
    }

    /// <summary>
    /// Computes the fragment signature.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="count">The count.</param>
    /// <param name="fileSystem">The file system.</param>
    /// <returns>The signature, or <c>null</c> for an empty fragment.</returns>
    private static byte[] ComputeSignature(byte[] value, int count, FragmentFileSystem9 fileSystem)
    {
        // empty fragment: no need to create, it's system
        if (IsEmptyFragment(value, count))
            return null;
        return fileSystem.ComputeHash(value, 0, count);
    }

    /// <summary>
    /// Determines whether the fragment contains only zeros.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="count">The count.</param>
    /// <returns></returns>
    private static bool IsEmptyFragment(byte[] value, int count)
        => value.Take(count).All(b => b == 0);

    /// <summary>
    /// Writes the specified value.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="count">The count.</param>
    public override void Write(byte[] value, int offset, int count)
    {
        if (_fileSystem == null) throw new ObjectDisposedException("Stream is already closed");
        _writeBuffer.Write(value, offset, count);
        // Length counts every accepted byte, including bytes still buffered and not yet turned
        // into fragments.
        _length += count;
    }

    /// <summary>
    /// Gets the fragment reference at a given index.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <returns></returns>
    private FragmentReference GetFragmentReference(int index)
    {
        // if there already is a fragment reference index, returns it
        // this is needed if, for any reason, the fragment has been updated
        // but not actually written
        if (_fragmentEntryFork != null && index < _fragmentEntryFork.FragmentReferences.Length)
        {
            var forkReference = _fragmentEntryFork.FragmentReferences[index];
            if (forkReference != null)
            {
                if (!forkReference.Version.HasValue)
                    forkReference.Version = _now;
            }
            return forkReference;
        }
        // otherwise, create a ref with default content
        return _fileSystem.WriteFragment(null, 0, FragmentSize, _now, _transactionSource, _identitySource, null);
    }

    #region Close / Flush

    /// <summary>
    /// Flushes the pending data.
    /// </summary>
    public override void Finish()
    {
        // Finish runs only once, so Dispose after an explicit Finish does not flush again. Setting
        // the flag before flushing is what marks the flushed segment as the last one in
        // WriteSegment.
        if (_flushed) return;
        _flushed = true;
        _writeBuffer.Flush();
    }

    /// <summary>
    /// Releases the unmanaged resources used by the <see cref="T:System.IO.Stream"/> and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
        // Pending data is turned into references before the handlers run, so handlers see the
        // complete reference list.
        if (disposing) Finish();
        base.Dispose(disposing);
        _disposed.Raise(this);
    }

    #endregion

    #region not-implemented methods

    /// <summary>
    /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
    /// </summary>
    /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
    public override void Flush()
    { }

    /// <summary>
    /// Gets or sets the position within the current stream.
    /// </summary>
    /// <returns>
    /// The current position within the stream.
    /// </returns>
    /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
    /// <exception cref="T:System.NotSupportedException">The stream does not support seeking. </exception>
    /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
    public override long Position
    {
        get => throw new NotSupportedException();
        set => throw new NotSupportedException();
    }

    /// <summary>
    /// Sets the length of the current stream.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
    /// <exception cref="T:System.NotSupportedException">The stream does not support seeking, such as if the stream is constructed from a pipe or console output. </exception>
    /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
    public override void SetLength(long value)
        => throw new NotSupportedException();

    /// <summary>
    /// Reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
    /// </summary>
    /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between offset and (offset + count - 1) replaced by the bytes read from the current source. </param>
    /// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read from the current stream. </param>
    /// <param name="count">The maximum number of bytes to be read from the current stream. </param>
    /// <returns>
    /// The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.
    /// </returns>
    /// <exception cref="T:System.NotSupportedException">The stream does not support reading. </exception>
    public override int Read(byte[] buffer, int offset, int count)
        => throw new NotSupportedException();

    #endregion

    #region AbstractStream interface

    /// <summary>
    /// When overridden in a derived class, gets a value indicating whether the current stream supports reading.
    /// </summary>
    /// <returns>
    /// true if the stream supports reading; otherwise, false.
    /// </returns>
    public override bool CanRead => false;

    /// <summary>
    /// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
    /// </summary>
    /// <returns>
    /// true if the stream supports seeking; otherwise, false.
    /// </returns>
    public override bool CanSeek => false;

    /// <summary>
    /// When overridden in a derived class, gets a value indicating whether the current stream supports writing.
    /// </summary>
    /// <returns>
    /// true if the stream supports writing; otherwise, false.
    /// </returns>
    public override bool CanWrite => true;

    /// <summary>
    /// Sets the position within the current stream.
    /// </summary>
    /// <param name="offset">A byte offset relative to the origin parameter.</param>
    /// <param name="origin">A value of type <see cref="T:System.IO.SeekOrigin"/> indicating the reference point used to obtain the new position.</param>
    /// <returns>
    /// The new position within the current stream.
    /// </returns>
    /// <exception cref="T:System.NotSupportedException">The stream does not support seeking to this position. </exception>
    public override long Seek(long offset, SeekOrigin origin)
    {
        // Seeking is allowed only on a fragment boundary, with nothing buffered. Otherwise the
        // skipped range would not align with whole fragments.
        if (_writeBuffer.Size > 0) throw new NotSupportedException("E0299");
        var value = origin.ComputeRawPosition(offset, _length, _length);
        // Only forward seeks are supported. Seeking to the current length adds nothing.
        if (value < _length) throw new NotSupportedException("E0302");
        var position = value - _length;
        if (position % FragmentSize != 0) throw new NotSupportedException("E0308");
        // Example: fragment size 4096, length 8192, seek to 20480. The gap is 12288, so 3
        // references are added for indexes 2, 3 and 4.
        var count = position / FragmentSize;
        // The index is the first fragment slot after the data already written. It is exact because
        // the buffer is empty and the length lies on a boundary.
        var index = (int)(_length / FragmentSize);
        for (var i = 0; i < count; ++i)
        {
            var fragmentReference = GetFragmentReference(index + i);
            _fragmentReferences.Add(fragmentReference);
        }
        _length = value;
        return value;
    }

    /// <summary>
    /// Pseudo-copies a fragment.
    /// </summary>
    /// <param name="source">The source stream.</param>
    /// <param name="position">The position.</param>
    /// <param name="copyCallback">The copy callback.</param>
    /// <returns></returns>
    public long? CopyFragment(EntryStream source, long position, StreamCopyCallback copyCallback = null)
    {
        // get source reference
        var fragmentReferenceSource = source.AsService<IFragmentReferenceSource>() ?? throw new MisconceptionException((ExceptionCode)"");
        // The source fragment index is source.Position divided by position. For example, 8192 /
        // 4096 gives index 2.
        var fragmentReference = fragmentReferenceSource.GetFragmentReference((int)(source.Position / position));
        // When the callback declines, nothing is added and null is returned, so the length stays
        // unchanged.
        if (copyCallback != null && !copyCallback(position, position))
            return null;
        _fragmentReferences.Add(fragmentReference);
        // The length grows by position bytes, taken as the size of the copied fragment.
        _length += position;
        return position;
    }

    #endregion
}

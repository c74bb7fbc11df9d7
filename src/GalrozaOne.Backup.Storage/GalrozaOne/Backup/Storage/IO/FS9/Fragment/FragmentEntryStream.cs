using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

// A rather tricky implementation to make the thing look like a big stream
// it has a 1-level buffer
// Notes:
//	- stream is seekable (obviously)
//	- read requires a fragment to be mapped
[FileSystem9ExceptionWrapper]
internal sealed class FragmentEntryStream : Stream, IFragmentReferenceSource
{
	/// <summary>The length.</summary>
	private readonly long length;

	/// <summary>The position.</summary>
	private long position;

	/// <summary>The size of fragments.</summary>
	private readonly int fragmentSize;

	/// <summary>The transaction source.</summary>
	private readonly TransactionSource transactionSource;

	/// <summary>The identity source.</summary>
	private readonly IdentitySource identitySource;

	/// <summary>The last write time.</summary>
	private DateTime? lastWriteTime;

	/// <summary>The fragment references.</summary>
	private readonly FragmentReference?[] fragmentReferences;

	/// <summary>The fragment file system.</summary>
	private FragmentFileSystem9? fragmentFileSystem9;

	/// <summary>The entry.</summary>
	private readonly FragmentEntry entry;

	/// <summary>The buffer.</summary>
	private byte[] buffer;

	/// <summary>The last mapped fragment.</summary>
	private long lastMappedFragment;

	/// <summary>
	///     Initializes a new instance of the <see cref="FragmentEntryStream" /> class.
	/// </summary>
	/// <param name="fragmentFileSystem9">The fragment file system9.</param>
	/// <param name="entry">The entry.</param>
	/// <param name="fork">The fork.</param>
	/// <param name="fragmentSize">Size of the fragment.</param>
	/// <param name="transactionSource">The transaction source.</param>
	/// <param name="identitySource">The identity source.</param>
	public FragmentEntryStream(FragmentFileSystem9 fragmentFileSystem9, FragmentEntry entry, FragmentEntryFork fork,
		int fragmentSize, TransactionSource transactionSource, IdentitySource identitySource)
	{
		this.fragmentFileSystem9 = fragmentFileSystem9;
		length = fork.ForkLength;
		this.fragmentSize = fragmentSize;
		fragmentReferences = fork.FragmentReferences;
		// -1 never matches a fragment index, so the first read always loads.
		lastMappedFragment = -1;
		this.entry = entry;
		buffer = new byte[fragmentSize];
		this.transactionSource = transactionSource;
		this.identitySource = identitySource;
	}

	/// <summary>
	///     Gets the last write time.
	/// </summary>
	/// <returns></returns>
	[ExecutionPoint]
	public DateTime? GetLastWriteTime() => lastWriteTime;

	/// <summary>
	///     Sets the last write time.
	/// </summary>
	/// <param name="value">The last write time.</param>
	[ExecutionPoint]
	public void SetLastWriteTime(DateTime? value) => lastWriteTime = value;

	#region Stream abstract methods

	/// <summary>
	///     When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to
	///     the underlying device.
	/// </summary>
	[ExecutionPoint]
	public override void Flush()
	{
	}

	/// <summary>
	///     When overridden in a derived class, gets or sets the position within the current stream.
	/// </summary>
	[ExecutionPoint]
	public override long Position { get => position; set => Seek(value, SeekOrigin.Begin); }

	/// <summary>
	///     When overridden in a derived class, sets the length of the current stream.
	/// </summary>
	/// <exception cref="NotSupportedException"></exception>
	[ExecutionPoint]
	public override void SetLength(long value) => throw new NotSupportedException();

	/// <summary>
	///     When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current
	///     position within this stream by the number of bytes written.
	/// </summary>
	/// <exception cref="NotSupportedException"></exception>
	[ExecutionPoint]
	public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

	/// <summary>
	///     When overridden in a derived class, gets a value indicating whether the current stream supports reading.
	/// </summary>
	[ExecutionPoint]
	public override bool CanRead => true;

	/// <summary>
	///     When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
	/// </summary>
	[ExecutionPoint]
	public override bool CanSeek => true;

	/// <summary>
	///     When overridden in a derived class, gets a value indicating whether the current stream supports writing.
	/// </summary>
	[ExecutionPoint]
	public override bool CanWrite => false;

	/// <summary>
	///     When overridden in a derived class, gets the length in bytes of the stream.
	/// </summary>
	[ExecutionPoint]
	public override long Length => length;

	/// <summary>
	///     When overridden in a derived class, sets the position within the current stream.
	/// </summary>
	[ExecutionPoint]
	public override long Seek(long offset, SeekOrigin origin)
	{
		// Seek only moves the position and does not map a fragment. A fragment is loaded lazily on
		// the next Read.
		position = origin.ComputePosition(offset, Position, Length);
		return Position;
	}

	/// <summary>
	///     When overridden in a derived class, reads a sequence of bytes from the current stream and advances the position
	///     within the stream by the number of bytes read.
	/// </summary>
	[ExecutionPoint]
	public override int Read(byte[] buffer, int offset, int count)
	{
		var total = 0;
		while (count > 0)
		{
			var seek = Position / fragmentSize;
			// Bytes left in the current fragment, capped by the stream end and by count. For
			// example, with fragmentSize 4096, Length 10000 and Position 8190, the cap is
			// min(12288, 10000) - 8190 = 1810. At or past Length the result is zero or negative,
			// so the loop stops and returns what was copied.
			var readCount = Math.Min((int)(Math.Min((seek + 1) * fragmentSize, Length) - Position), count);
			if (readCount <= 0)
				break;
			MapFragment(seek).Copy((int)(Position % fragmentSize), buffer, offset, readCount);
			position += readCount;
			offset += readCount;
			count -= readCount;
			total += readCount;
		}
		return total;
	}

	#endregion

	/// <summary>
	///     Maps the fragment.
	/// </summary>
	/// <param name="fragment">The fragment.</param>
	/// <returns></returns>
	private byte[] MapFragment(long fragment)
	{
		// One buffer is shared by all fragments, so a hit returns it as is. Any other index
		// overwrites it.
		if (fragment == lastMappedFragment)
			// already mapped
			return buffer;
		// Any read inside a non-empty stream needs a reference list. An empty list is reported as
		// corruption rather than reading zeros.
		if (fragmentReferences.Length == 0)
			throw new FileSystem9CorruptionException("Empty fragments list", entry);
		if (fragment >= fragmentReferences.Length)
			throw new FileSystem9CorruptionException("Request fragment out of list", entry);
		int count;
		// Every fragment except the last is expected to be full size; a shorter read from storage
		// counts as corruption.
		if (fragment < (fragmentReferences.Length - 1))
			count = fragmentSize;
		else
		{
			// The last fragment holds only the tail of the stream. For example, length 10000 with
			// fragmentSize 4096 gives 1808 bytes; an exact multiple gives 0, which means a full
			// fragment.
			count = (int)(length % fragmentSize);
			if (count == 0)
				count = fragmentSize;
		}
		var fragmentReference = fragmentReferences[fragment];
		// A missing reference or signature reads as zeros. Only count bytes are cleared, because
		// Read never copies past the stream end within the last fragment.
		if (fragmentReference?.FragmentSignature == null)
			buffer.Clear(0, count);
		else if (fragmentFileSystem9!.ReadFragment(fragmentReference, buffer, 0, count, transactionSource, identitySource) != count)
			// fragment was truncated
			throw new FileSystem9CorruptionException("Fragment too short", entry);
		// The index is recorded only after the buffer is filled. If the read throws, a later call
		// reloads the fragment instead of returning a partly filled buffer.
		lastMappedFragment = fragment;
		return buffer;
	}

	/// <summary>
	///     Releases the unmanaged resources used by the <see cref="T:System.IO.Stream" /> and optionally releases the managed
	///     resources.
	/// </summary>
	/// <param name="disposing">
	///     <see langword="true" /> to release both managed and unmanaged resources; <see langword="false" /> to
	///     release only unmanaged resources.
	/// </param>
	[ExecutionPoint]
	protected override void Dispose(bool disposing)
	{
		// The null check keeps a second Dispose from repeating the cleanup. After that,
		// MapFragment fails on a null file system or buffer unless the fragment is already mapped.
		if (disposing && fragmentFileSystem9 != null)
		{
			// clean references on free so that we can spot access after dispose
			fragmentFileSystem9 = null!;
			buffer = null!;
		}
		base.Dispose(disposing);
	}

	/// <summary>Gets the reference of the specified fragment.</summary>
	/// <param name="fragment">The fragment.</param>
	/// <returns></returns>
	[ExecutionPoint]
	public FragmentReference? GetFragmentReference(int fragment)
		=> fragmentReferences[fragment];
}

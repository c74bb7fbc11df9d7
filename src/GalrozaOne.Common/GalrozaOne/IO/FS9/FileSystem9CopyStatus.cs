namespace GalrozaOne.IO.FS9;

/// <summary>
/// Information about the copy
/// </summary>
public class FileSystem9CopyStatus
{
    /// <summary>
    /// The operation
    /// </summary>
    private readonly FileSystem9CopyOperation operation;
    /// <summary>
    /// The source path
    /// </summary>

    private readonly EntryPath sourcePath;
    /// <summary>
    /// The bytes copied
    /// </summary>

    private readonly long bytesCopied;
    /// <summary>
    /// The total bytes
    /// </summary>
    private readonly long? totalBytes;

    /// <summary>
    /// Initializes a new instance of the <see cref="FileSystem9CopyStatus" /> class.
    /// </summary>
    /// <param name="operation">The operation.</param>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="bytesCopied">The bytes copied.</param>
    /// <param name="totalBytes">The total bytes.</param>
    private FileSystem9CopyStatus(FileSystem9CopyOperation operation, EntryPath sourcePath, long bytesCopied, long? totalBytes)
    {
        // Every field stays fixed after construction.
        this.operation = operation;
        this.sourcePath = sourcePath;
        this.bytesCopied = bytesCopied;
        // TotalBytes is null when the full size is unknown; a progress ratio such as 512 of 2048
        // bytes, that is 25%, can be computed only when it has a value.
        this.totalBytes = totalBytes;
    }

    /// <summary>
    /// Gets the operation.
    /// </summary>
    /// <value>
    /// The operation.
    /// </value>
    /// <summary>
    /// Progress of a copy: the bytes copied from the source so far, out of the total when it is known.
    /// </summary>
    public FileSystem9CopyStatus(EntryPath sourcePath, long bytesCopied, long? totalBytes)
        : this(FileSystem9CopyOperation.Copy, sourcePath, bytesCopied, totalBytes)
    {
    }

    /// <summary>
    /// An operation (such as a failure) on the source, with no byte count.
    /// </summary>
    public FileSystem9CopyStatus(FileSystem9CopyOperation operation, EntryPath sourcePath)
        : this(operation, sourcePath, 0, null)
    {
    }

    public FileSystem9CopyOperation Operation => operation;

    /// <summary>
    /// Gets the source path.
    /// </summary>
    /// <value>
    /// The source path.
    /// </value>
    public EntryPath SourcePath => sourcePath;

    /// <summary>
    /// Gets the bytes copied.
    /// </summary>
    /// <value>
    /// The bytes copied.
    /// </value>
    public long BytesCopied => bytesCopied;

    /// <summary>
    /// Gets the total bytes.
    /// </summary>
    /// <value>
    /// The total bytes.
    /// </value>
    public long? TotalBytes => totalBytes;
}

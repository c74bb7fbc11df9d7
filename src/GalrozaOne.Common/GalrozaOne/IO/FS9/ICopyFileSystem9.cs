namespace GalrozaOne.IO.FS9;

using Security;
using Transactions;

/// <summary>
/// Copy and move operations
/// </summary>
/// <remarks>
/// <para>
/// Those methods exist to provide a way to choose how to perform correctly. In the simplest
/// cases, implementers may decide not to implement, and return false, then the passed FS will
/// perform the operation, usually by Streaming data from one end to another.
/// </para>
/// <para>
/// Please pay attention that those methods are about entire entries, not atomic data. The unit
/// to operate on is Fork, and should be atomic.
/// </para>
/// <para>
/// In case of they are implemented and operation fails, false is preferable to Exception.
/// </para>
/// </remarks>
public interface ICopyFileSystem9
{
    /// <summary>
    /// Try to move the specified entry in the same filesystem
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="options">The options.</param>
    /// <returns></returns>
    bool TryMove(AnyPath sourcePath, AnyPath targetPath,
        EntryMoveOptions options = EntryMoveOptions.None,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);
    /// <summary>
    /// Try to move the specified entry to another filesystem
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="targetFileSystem">The target file system.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="options">The options.</param>
    /// <returns></returns>
    bool TryMoveTo(AnyPath sourcePath, IFileSystem9 targetFileSystem, AnyPath targetPath,
        EntryMoveOptions options = EntryMoveOptions.None,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);
    /// <summary>
    /// Try to move the specified foreign entry to the current filesystem
    /// </summary>
    /// <param name="sourceFileSystem">The source file system.</param>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="options">The options.</param>
    /// <returns></returns>
    bool TryMoveFrom(IFileSystem9 sourceFileSystem, AnyPath sourcePath, AnyPath targetPath,
        EntryMoveOptions options = EntryMoveOptions.None,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

    /// <summary>
    /// Try to copy the specified entry in the same filesystem
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="sourceVersions">The source versions. <c>null</c> means latest</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="options">The options.</param>
    /// <param name="callback">The callback.</param>
    /// <returns></returns>
    bool TryCopy(AnyPath sourcePath, DateTime?[]? sourceVersions, AnyPath targetPath,
        EntryCopyOptions options = EntryCopyOptions.None, FileSystem9CopyCallback? callback = null,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

    /// <summary>
    /// Try to copy the specified entry to another filesystem
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="sourceVersions">The source versions. <c>null</c> means latest</param>
    /// <param name="targetFileSystem">The target file system.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="options">The options.</param>
    /// <param name="callback">The callback.</param>
    bool TryCopyTo(AnyPath sourcePath, DateTime?[]? sourceVersions, IComponentSystem9 targetFileSystem, AnyPath targetPath,
        EntryCopyOptions options = EntryCopyOptions.None, FileSystem9CopyCallback? callback = null,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

    /// <summary>
    /// Try to copy the specified foreign entry to the current filesystem
    /// </summary>
    /// <param name="sourceFileSystem">The source file system.</param>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="sourceVersions">The source versions. <c>null</c> means latest</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="options">The options.</param>
    /// <param name="callback">The callback.</param>
    bool TryCopyFrom(IComponentSystem9 sourceFileSystem, AnyPath sourcePath, DateTime?[]? sourceVersions, AnyPath targetPath,
        EntryCopyOptions options = EntryCopyOptions.None, FileSystem9CopyCallback? callback = null,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);
}

namespace GalrozaOne.IO.FS9;

using Transactions;
using Security;

/// <summary>
/// Filesystem v9!
/// </summary>
/// <seealso cref="System.IO.FileSystem" />
/// <seealso cref="System.IDisposable" />
public interface IFileSystem9 : IComponentSystem9
{
    /// <summary>
    /// Determines whether this instance can create the specified path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>
    ///   <c>true</c> if this instance can create the specified path; otherwise, <c>false</c>.
    /// </returns>
    bool CanCreate(AnyPath path);

    /// <summary>
    /// Creates an entry.
    /// </summary>
    /// <param name="path">The entry path.</param>
    /// <param name="version">The version; <c>null</c> for current date</param>
    /// <param name="access">How the entry is accessed.</param>
    /// <param name="type">Type of the entry.</param>
    /// <param name="attributes">The entry attributes.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <param name="length">Length for the new file version</param>
    /// <param name="previousVersion">Previous version of the file, to determine replaced fork list</param>
    /// <returns></returns>
    /// <exception cref="System.IO.FileNotFoundException"/>
    /// <exception cref="System.IO.IOException">
    /// aPath is a directory.-or-Full mode requires the existence of at least one directory in the specified path.
    /// </exception>
    EntryStream Create(AnyPath path, DateTime? version = null,
        EntryAccess access = EntryAccess.Write, EntryVersionType type = EntryVersionType.File,
        EntryVersionAttributes attributes = EntryVersionAttributes.None,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null,
        ulong? length = null, EntryVersionInformation? previousVersion = null);

    /// <summary>
    /// Opens the specified file.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="version">The data timestamp; <c>null</c> for newest version</param>
    /// <param name="access">The entry access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>A stream to read in and write to.</returns>
    /// <exception cref="System.ArgumentException">If this instance read-only - -or-path is a directory.</exception>
    EntryStream Open(AnyPath path, DateTime? version = null,
        EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

    /// <summary>
    /// Gets all forks, including the present one.
    /// </summary>
    /// <param name="path">The data path.</param>
    /// <param name="version">The version, or <c>null</c> for current version</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    IEnumerable<EntryForkInformation> GetForks(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

    /// <summary>
    /// Creates the fork stream 
    /// </summary>
    /// <param name="entryStream">The entry source.</param>
    /// <param name="entryFork">The entry fork.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <param name="length">Length for the new fork version</param>
    /// <param name="previousVersion">Previous version of the file, to determine replaced fork list</param>
    /// <returns></returns>
    /// <returns></returns>
    /// <exception cref="NotSupportedException">Fork name is invalid</exception>
    EntryStream CreateFork(EntryStream entryStream, EntryForkID entryFork, EntryAccess access = EntryAccess.Write,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null,
        ulong? length = null, EntryVersionInformation? previousVersion = null);
    /// <summary>
    /// Opens the fork.
    /// </summary>
    /// <param name="path">The entry path.</param>
    /// <param name="entryFork">The entry fork.</param>
    /// <param name="version">The version, or <c>null</c> for current version</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    /// <exception cref="ArgumentException">Fork name is invalid</exception>
    /// <exception cref="FileNotFoundException">Cannot find the fork</exception>
    EntryStream OpenFork(AnyPath path, EntryForkID entryFork, DateTime? version = null, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

    /// <summary>
    /// Deletes the specified path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="version">The timestamp; null for current file</param>
    /// <param name="access">The access.</param>
    /// <param name="recurse">Recurse</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <exception cref="System.ArgumentException">If this instance read-only - - or-If directory is not empty.</exception>
    void Delete(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, bool recurse = false,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);
}

using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using System.Collections.Immutable;

namespace GalrozaOne.IO.FS9
{
    /// <summary>
    /// Batch file system, with basic, file-only system
    /// </summary>
    public interface IBatchFileSystem9
    {
        /// <summary>
        /// Maximum number of files allowed per request
        /// A “request” contains all-at-once files: deleting, writing, loading specific paths; loading directory contents is not concerned
        /// </summary>
        /// <value>
        /// The maximum number of.
        /// </value>
        int BatchSize { get; }

        /// <summary>
        /// Batch ID: only for debugging purposes
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        string? GetBatchID(AnyPath path) => null;

        /// <summary>
        /// Tries to preload a batch of files.
        /// Once done, they are to be expected from locale source
        /// </summary>
        /// <param name="paths">The paths.</param>
        /// <param name="transactionSource">Necessary transaction source</param>
        /// <param name="identitySource">Identity source</param>
        /// <returns>
        /// true if the batch could be transfered
        /// </returns>
        ImmutableArray<EntryPath> TryPreload(IEnumerable<AnyPath> paths, TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

        /// <summary>
        /// Tries to write a batch of files.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <param name="transactionSource">Necessary transaction source</param>
        /// <param name="identitySource">Identity source</param>
        /// <returns>
        /// true if the batch could be transfered
        /// </returns>
        bool TryWrite(IEnumerable<(AnyPath path, byte[] content)> files, EntryAccess access = EntryAccess.Write, TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

        /// <summary>
        /// Tries to delete a batch of files
        /// </summary>
        /// <param name="paths">The paths.</param>
        /// <param name="transactionSource">Necessary transaction source</param>
        /// <param name="identitySource">Identity source</param>
        /// <returns></returns>
        bool TryDelete(IEnumerable<AnyPath> paths, EntryAccess access = EntryAccess.Write, TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

        /// <summary>
        /// Tries to load directories children
        /// </summary>
        /// <param name="directories">The directories.</param>
        /// <param name="recursionDepth">The recursion depth.</param>
        /// <param name="transactionSource">Necessary transaction source</param>
        /// <param name="identitySource">Identity source</param>
        /// <returns>
        /// Children indexed by longest common path
        /// </returns>
        IEnumerable<IGrouping<EntryPath, EntryPath>> TryLoadDirectoriesChildren(IEnumerable<EntryPath> directories, int recursionDepth, TransactionSource? transactionSource = null, IdentitySource? identitySource = null);
    }
}

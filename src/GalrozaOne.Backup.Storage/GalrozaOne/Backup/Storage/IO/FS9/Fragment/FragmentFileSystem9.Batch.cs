using System.Collections.Immutable;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

public partial class FragmentFileSystem9
{
    /// <summary>
    /// Reads ahead, by batches, the entries of the inner file system.
    /// </summary>
    private sealed class BatchContext
    {
        public IBatchFileSystem9 BatchFileSystem { get; init; } = null!;

        public TransactionSource? TransactionSource { get; init; }

        public IdentitySource? IdentitySource { get; init; }

        /// <summary>
        /// Preloads one batch of paths, giving the entries found.
        /// </summary>
        public IEnumerable<EntryPath> TryPreloadEntries(AnyPath[] paths)
            => BatchFileSystem.TryPreload(paths, TransactionSource, IdentitySource);
    }
}

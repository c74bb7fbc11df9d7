using System.Collections.Generic;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Transactions;

namespace GalrozaOne.Server.IO.FS9;

/// <summary>
/// Prilanix file system 9
/// </summary>
/// <seealso cref="FileSystem9{PrilanixEntry}"/>
/// <seealso cref="INetworkingFileSystem9" />
/// <seealso cref="ICredentialFileSystem9" />
public partial class PrilanixFileSystem9 : FileSystem9<PrilanixEntry>, INetworkingFileSystem9, IProxyFileSystem9, ICredentialFileSystem9, IAuditFileSystem9, ITransactionFileSystem9, ICopyFileSystem9, IBatchFileSystem9
{
    /// <summary>
    /// Enumerates the request pools attached to the source and its ancestors, starting from the source.
    /// </summary>
    /// <param name="source"></param>
    /// <param name="includeSelf">if set to <c>true</c>, a request pool is attached to the source when it has none.</param>
    /// <returns></returns>
    private IEnumerable<RequestPool> ReadTransactions(TransactionSource source, bool includeSelf = false)
    {
        // A missing source has no transaction chain, so nothing is enumerated and no pool is
        // created.
        if (source.IsNone())
            yield break;

        // Only the first element, the source itself, may receive a new pool; ancestors are only
        // read.
        var inRegistration = true;
        foreach (var current in source.GetSelfAndAncestors())
        {
            // The lock stays held while the caller handles each yielded pool, until the iterator
            // moves on.
            lock (current)
            {
                // Pools are stored per transaction under this key; a transaction without one reads
                // as null.
                var pool = (RequestPool)current["PrilanixFS9.Transaction"];
                if (pool == null & includeSelf & inRegistration)
                {
                    source["PrilanixFS9.Transaction"] = pool = new RequestPool(GetSchemeName() + source.ID);
                    // Hooks are registered only when the pool is created, so later calls find the
                    // stored pool and register nothing again: the source's commit and rollback
                    // commit and roll back this pool.
                    var registeredSource = source;
                    source.Register(new AggregateAction(() => CommitTransaction(registeredSource)), new AggregateAction(() => RollbackTransaction(registeredSource)));
                }

                inRegistration = false;
                if (pool != null)
                    yield return pool;
            }
        }
    }
}

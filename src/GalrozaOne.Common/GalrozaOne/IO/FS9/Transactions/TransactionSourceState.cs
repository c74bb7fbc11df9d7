using System.Collections.Concurrent;
using GalrozaOne.Collections;
using GalrozaOne.IO.FS9.Cache;
using GalrozaOne.IO.FS9.Catalog;
using GalrozaOne.IO.FS9.Component;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9.Transactions;

/// <summary>
///     Transaction status
/// </summary>
public enum TransactionSourceState
{
    /// <summary>
    ///     State is unknown.
    /// </summary>
    Unknown,

    /// <summary>
    ///     Transaction is pending.
    /// </summary>
    Pending,

    /// <summary>
    ///     Transaction has been committed.
    /// </summary>
    Committed,

    /// <summary>
    ///     Transaction has been explicitly aborted.
    /// </summary>
    Aborted,

    /// <summary>
    ///     Transaction will be committed with next actions
    /// </summary>
    CommitAtOnce,

    /// <summary>
    ///     Transaction is being committed.
    /// </summary>
    Commiting
}

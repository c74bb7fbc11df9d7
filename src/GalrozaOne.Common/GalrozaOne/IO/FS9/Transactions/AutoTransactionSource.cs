using GalrozaOne.Transactions;
using GalrozaOne.Utility;
using System.Collections;

namespace GalrozaOne.IO.FS9.Transactions;

/// <summary>
/// A transaction source that accept settings,
/// and comes with commit/rollback capabilities.
/// </summary>
/// <seealso cref="TransactionSource" />
/// <remarks>
/// Initializes a new instance of the <see cref="AutoTransactionSource"/> class.
/// </remarks>
/// <param name="ids">The id sequence.</param>
/// <param name="commitAtOnce">if set to <c>true</c> all changes will be committed before transaction disposal (won't be rolled back).</param>
public class AutoTransactionSource(IReadOnlyCollection<string> ids, bool commitAtOnce = false) : TransactionSource(ids.FirstOrDefault(), ParentTransactionSource(ids))
{
    /// <summary>
    /// Each id after the first becomes the parent chain: ids ["a","b","c"] give a source "a" whose
    /// parent is "b", whose parent is "c". An empty or single-id list yields no parent.
    /// </summary>
    static AutoTransactionSource? ParentTransactionSource(IEnumerable<string> ids)
    {
        var parentIds = ids.Skip(1).ToArray();
        return parentIds.Any() ? new AutoTransactionSource(parentIds) : null;
    }

    /// <summary>
    /// Fixed at construction; without commitAtOnce the state is the enum default.
    /// </summary>
    readonly TransactionSourceState state = commitAtOnce ? TransactionSourceState.CommitAtOnce : default;
    /// <summary>
    /// Hashtable returns null for a missing key rather than throwing, so the indexer getter yields
    /// null for unknown settings.
    /// </summary>
    readonly Hashtable values = [];
    readonly IList<AggregateAction> commitActions = [];
    readonly IList<AggregateAction> rollbackActions = [];

    /// <summary>
    /// Gets the state of the transaction source.
    /// </summary>
    /// <value>The state.</value>
    public override TransactionSourceState State { get => state; }

    /// <summary>
    /// Gets the current <see cref="AutoTransactionSource"/> associated with current thread.
    /// </summary>
    /// <value>The current.</value>
    public static AutoTransactionSource? ThreadCurrent { get => (AutoTransactionSource?)Threading.FiberContext.Current["TransactionSource"]; set => Threading.FiberContext.Current["TransactionSource"] = value; }

    /// <summary>Gets or sets the value of parameter with specified key.</summary>
    /// <param name="key">The key.</param>
    /// <returns>Setting with key.</returns>
    public override object this[string key] { get => values[key]; set => values[key] = value; }

    /// <summary>Registers an action to be taken during the commit phase.</summary>
    /// <param name="commit">The commit action.</param>
    /// <param name="rollback">The rollback action.</param>
    public override void Register(AggregateAction commit, AggregateAction? rollback = null)
    {
        // Null actions are skipped, which lets RegisterRollback pass a null commit.
        if (commit is not null)
            lock (commitActions)
                commitActions.Add(commit);
        if (rollback is not null)
            lock (rollbackActions)
                rollbackActions.Add(rollback);
    }

    /// <summary>Commits the transaction.</summary>
    public void Commit()
    {
        // Commit actions run under the lock in registration order; if one throws, the rest are
        // skipped and the list is not cleared.
        lock (commitActions)
        {
            commitActions.ForEach(a => a());
            commitActions.Clear();
        }

        // Once committed, rollback actions are discarded so a later Rollback does nothing.
        lock (rollbackActions)
            rollbackActions.Clear();
    }

    /// <summary>Rolls back the transaction.</summary>
    public void Rollback()
    {
        // do not process commit actions
        lock (commitActions)
            commitActions.Clear();

        // Undo steps run last-registered first, so each one sees the state left by the steps
        // registered before it.
        lock (rollbackActions)
        {
            // reverse order
            rollbackActions.Reverse().ForEach(a => a());
            rollbackActions.Clear();
        }
    }
}

using GalrozaOne.Transactions;

namespace GalrozaOne.IO.FS9.Transactions;

/// <summary>
/// Extensions for transaction handling.
/// </summary>
public static class TransactionSourceExtensions
{
    /// <summary>
    /// Makes sure transaction source is defined, taking default source from current aggregate if needed.
    /// </summary>
    /// <param name="transactionSource">The transaction source to normalize.</param>
    /// <returns>Normalized transaction.</returns>
    public static TransactionSource NonNull(this TransactionSource? transactionSource)
    {
        // Resolution order: the explicit source, then the thread source, then the current
        // aggregate, ending at None, so the result is never null.
        return transactionSource
            ?? AutoTransactionSource.ThreadCurrent
            ?? TransactionSource.FromAggregate(Aggregate.Current);
    }

    /// <summary>
    /// Determines whether this transaction is <see cref="TransactionSource.None"/>
    /// </summary>
    /// <param name="transactionSource">The transaction source.</param>
    /// <returns><c>true</c> if the normalized transaction source has no ID.</returns>
    public static bool IsNone(this TransactionSource transactionSource)
    {
        // Normalizes first so a null receiver is judged by the ambient source rather than failing.
        return transactionSource.NonNull().ID is null;
    }

    /// <summary>
    /// This transaction source, and all its ancestors.
    /// </summary>
    /// <param name="transactionSource">The transaction source.</param>
    /// <returns>The transaction source followed by its parents.</returns>
    public static IEnumerable<TransactionSource> GetSelfAndAncestors(this TransactionSource transactionSource)
    {
        // Normalized so the walk starts from the ambient source when none is given.
        TransactionSource? current = transactionSource.NonNull();
        // A None source yields an empty sequence rather than itself.
        if (current.IsNone())
            yield break;
        for (TransactionSource? transaction = current; transaction is not null; transaction = transaction.Parent)
            yield return transaction;
    }

    /// <summary>
    /// Registers a commit action.
    /// When the transaction source is <see cref="TransactionSource.None"/>,
    /// the commit action gets executed immediately.
    /// </summary>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="commit">The commit.</param>
    public static void RegisterCommit(this TransactionSource transactionSource, AggregateAction commit)
    {
        // Uses the same fallback as NonNull so registration goes to the ambient transaction.
        var transaction = transactionSource.NonNull();
        // With no transaction there is nothing to defer to, so the commit action runs now.
        if(transaction.IsNone())
        {
            commit();
            return;
        }
        // Registered with no rollback; the null rollback is skipped by Register.
        transaction.Register(commit);
    }

    /// <summary>Registers a rollback action, unless the transaction source is <see cref="TransactionSource.None"/>.</summary>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="commit">The rollback action.</param>
    public static void RegisterRollback(this TransactionSource transactionSource, AggregateAction commit)
    {
        // Without a transaction there is no rollback phase, so the action is dropped and never
        // runs.
        var transaction = transactionSource.NonNull();
        if(!transaction.IsNone())
            transaction.Register(null, commit);
    }
}

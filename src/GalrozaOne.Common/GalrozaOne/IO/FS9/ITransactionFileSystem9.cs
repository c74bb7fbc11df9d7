namespace GalrozaOne.IO.FS9;

using System.Collections.Immutable;
using Transactions;
using Security;

/// <summary>
/// Transactional file system API
/// </summary>
/// <remarks>
/// Any call that is made to such file system has either to indicate a transaction
/// source (ie. user) or let null, and replace filesystem with a transaction instance.
/// </remarks>
public interface ITransactionFileSystem9
{
    /// <summary>
    /// Gets a value indicating whether there were some changes
    /// </summary>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    bool Pending(TransactionSource? transactionSource = null, IdentitySource? identitySource = null);
    /// <summary>
    /// Commits transaction, which means write down all changes.
    /// </summary>
    /// <param name="commitOptions">The commit options.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    void Commit(TransactionCommitOptions commitOptions = TransactionCommitOptions.None,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

    /// <summary>
    /// Rolls the back any change that has been made, as if transaction has never been created.
    /// </summary>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    void Rollback(TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

    /// <summary>
    /// Gets the list of committed transactions.
    /// </summary>
    ImmutableArray<(TransactionSource TransactionSource, IdentitySource IdentitySource)> GetCommittedTransactions();
}

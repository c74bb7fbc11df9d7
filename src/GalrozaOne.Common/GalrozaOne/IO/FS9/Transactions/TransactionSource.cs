using GalrozaOne.Transactions;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9.Transactions;

/// <summary>
/// General representation of a transaction source.
/// A transaction source stores settings and allows registering commit and rollback action.
/// </summary>
public abstract class TransactionSource
{
    readonly string id;
    readonly TransactionSource? parent;

    /// <summary>
    /// Initializes a new instance of the <see cref="TransactionSource"/> class.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="parent">The parent.</param>
    protected TransactionSource(string id, TransactionSource? parent)
    {
        this.id = id;
        this.parent = parent;
    }

    /// <summary>
    /// Shared sentinel returned when no aggregate is usable; its behavior comes from
    /// NoTransactionSource.
    /// </summary>
    static readonly TransactionSource none = new NoTransactionSource();
    /// <summary>
    /// Never assigned, so Current always returns null; the thread-bound source is
    /// AutoTransactionSource.ThreadCurrent.
    /// </summary>
    static readonly TransactionSource? threadCurrent = null;

    /// <summary>
    /// Gets the ID of this transaction source.
    /// </summary>
    /// <value>The identifier.</value>
    public string ID => id;

    /// <summary>
    /// Gets the parent of this transaction source.
    /// </summary>
    public virtual TransactionSource? Parent => parent;

    /// <summary>
    /// No transaction gets saved.
    /// </summary>
    /// <value>The none.</value>
    public static TransactionSource None => none;

    /// <summary>
    /// Gets the current transaction source.
    /// </summary>
    /// <value>The current.</value>
    public static TransactionSource? Current => threadCurrent;

    /// <summary>Gets or sets the value of parameter with specified key.</summary>
    /// <param name="key">The key.</param>
    /// <returns>Setting with key.</returns>
    public abstract object this[string key] { get; set; }

    /// <summary>
    /// Gets the state of the transaction source.
    /// </summary>
    /// <value>The state.</value>
    public virtual TransactionSourceState State { get => TransactionSourceState.Unknown; }

    /// <summary>Registers an action to be taken during the commit phase.</summary>
    /// <param name="commit">The commit action.</param>
    /// <param name="rollback">The rollback action.</param>
    public abstract void Register(AggregateAction commit, AggregateAction? rollback = null);

    /// <summary>
    /// Gets a <see cref="TransactionSource"/> from the specified aggregate.
    /// </summary>
    /// <param name="aggregate">The aggregate.</param>
    /// <returns>Transaction source; either a wrapper or <see cref="None"/>.</returns>
    public static TransactionSource FromAggregate(Aggregate? aggregate)
    {
        // A committed aggregate can no longer take actions, so it maps to None, which makes
        // registered commits run immediately.
        if (aggregate is null || aggregate.State == AggregateState.Committed) return None;
        return FromExistingAggregate(aggregate);
    }

    /// <summary>Gets the transaction source from existing aggregate.</summary>
    /// <param name="aggregate">The aggregate.</param>
    /// <returns>A wrapper transaction source.</returns>
    protected static TransactionSource FromExistingAggregate(Aggregate aggregate)
    {
        // Locking the aggregate keeps two threads from each creating and storing a different
        // wrapper for the same aggregate.
        lock (aggregate)
        {
            // get a source, frm aggregate
            if (aggregate["TransactionSource"] is TransactionSource transactionSource)
                return transactionSource;
            // Cached in the aggregate so later calls return the same wrapper instance.
            TransactionSource fromAggregate = new AggregateTransactionSource(aggregate);
            aggregate["TransactionSource"] = fromAggregate;
            return fromAggregate;
        }
    }

    /// <summary>
    /// Creates a transaction from identifiers.
    /// There can be 0, 1 or many id's.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <returns>Transaction source from IDs.</returns>
    public static AutoTransactionSource FromID(params string[] id)
    {
        // An empty array gives a source with a null ID, which IsNone treats as no transaction.
        return new AutoTransactionSource(id);
    }

    /// <summary>
    /// Creates a transaction from identifiers.
    /// There can be 0, 1 or many id's.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <returns>Transaction source from IDs.</returns>
    public static AutoTransactionSource FromIDCommitAtOnce(params string[] id)
    {
        return new AutoTransactionSource(id, true);
    }

    /// <summary>
    /// Determines whether the specified object is equal to this instance.
    /// </summary>
    /// <returns>
    /// <c>true</c> if both have the same ID and equal parents.
    /// </returns>
    public override bool Equals(object? obj)
    {
        // Sources are compared by ID and parent chain rather than by reference, so a rebuilt chain
        // equals the cached one.
        if (obj is not TransactionSource transactionSource)
            return false;
        // since this is cached & reconnected, reference equals will fail
        if (ID == transactionSource.ID)
            return Parent.SafeEquals(transactionSource.Parent);
        return false;
    }

    /// <summary>
    /// Serves as a hash function for a particular type.
    /// </summary>
    /// <returns>
    /// A hash code for the current <see cref="T:System.Object" />.
    /// </returns>
    public override int GetHashCode()
    {
        // Hashes only the ID, consistent with Equals since equal sources share an ID; a null ID is
        // handled by GetSafeHashCode.
        return id.GetSafeHashCode();
    }
}

/*
 * Presents an Aggregate as a TransactionSource. The aggregate's ID, rendered with ToNeutralString,
 * becomes the source's name, and its parent aggregate, when there is one, is wrapped as the parent
 * source. State, keyed values and commit or abort actions are all read from or forwarded to the
 * wrapped aggregate, which holds the state this class reads and writes.
 */
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Transactions;
using GalrozaOne.Utility;

internal sealed class AggregateTransactionSource : TransactionSource
{
    private readonly Aggregate Aggregate;

    public AggregateTransactionSource(Aggregate Aggregate)
        : base(Aggregate.ID.ToNeutralString(), FromExistingAggregate(Aggregate.Parent))
    {
        this.Aggregate = Aggregate;
    }

    public override TransactionSourceState State
    {
        get
        {
            // Any aggregate state other than pending, aborted or committed falls through to
            // Unknown.
            switch (Aggregate.State)
            {
                case AggregateState.Pending:
                    return TransactionSourceState.Pending;

                case AggregateState.Aborted:
                    return TransactionSourceState.Aborted;

                case AggregateState.Committed:
                    return TransactionSourceState.Committed;
            }
            return TransactionSourceState.Unknown;
        }
    }

    public override object this[string Path]
    {
        // Reads and writes both add the same "TS--" prefix, so values set through this indexer
        // live under prefixed keys in the aggregate.
        get { return Aggregate["TS--" + Path]; }
        set { Aggregate["TS--" + Path] = value; }
    }

    private static TransactionSource FromExistingAggregate(Aggregate? Aggregate)
    {
        if (Aggregate == null)
            return null;

        return TransactionSource.FromExistingAggregate(Aggregate);
    }

    public override void Register(AggregateAction OnCommit, AggregateAction? OnAbort = null)
    {
        Aggregate.RegisterActions(OnCommit, OnAbort);
    }
}

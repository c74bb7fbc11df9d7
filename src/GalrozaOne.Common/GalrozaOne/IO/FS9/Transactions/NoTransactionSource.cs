using GalrozaOne.Transactions;

namespace GalrozaOne.IO.FS9.Transactions;

/// <summary>
/// The source of <see cref="TransactionSource.None"/>: no transaction (its ID is null), so operations
/// apply at once; it keeps no values and takes no commit or rollback actions.
/// </summary>
internal sealed class NoTransactionSource : TransactionSource
{
    public NoTransactionSource()
        : base(null!, null)
    {
    }

    public override object this[string key]
    {
        get => null!;
        set { }
    }

    public override void Register(AggregateAction commit, AggregateAction? rollback = null)
    {
    }
}

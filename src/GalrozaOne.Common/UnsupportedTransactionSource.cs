/// <summary>
/// Transaction source that rejects all use: the indexer getter and setter and Register each throw
/// InvalidOperationException, and the base is built with two null arguments.
/// </summary>
internal sealed class UnsupportedTransactionSource : GalrozaOne.IO.FS9.Transactions.TransactionSource
{
    public UnsupportedTransactionSource()
        : base(null, null)
    {
    }

    #region Properties

    #region Item

    public override object this[string key]
    {
        get
        {
            throw new System.InvalidOperationException();
        }
        set
        {
            throw new System.InvalidOperationException();
        }
    }

    #endregion

    #endregion

    /// <summary>
    /// Throws even when rollback is left at its null default.
    /// </summary>
    public override void Register(GalrozaOne.Transactions.AggregateAction commit, GalrozaOne.Transactions.AggregateAction? rollback = null)
    {
        throw new System.InvalidOperationException();
    }
}

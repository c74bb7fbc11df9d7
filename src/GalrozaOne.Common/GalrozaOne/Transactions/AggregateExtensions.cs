/*
 * Null-tolerant helpers around Aggregate, so code can register on Aggregate.Current whether or not
 * one exists. With no aggregate, the commit runs immediately and the rollback is dropped, as if
 * the work had committed at once.
 */
namespace GalrozaOne.Transactions;

public static class AggregateExtensions
{
    public static void RegisterCommit(this Aggregate aggregate, AggregateAction commit)
    {
        aggregate.Register(commit, null);
    }

    public static void RegisterRollback(this Aggregate aggregate, AggregateAction rollback)
    {
        aggregate.Register(null, rollback);
    }

    public static void Register(this Aggregate aggregate, AggregateAction commit, AggregateAction rollback)
    {
        if (aggregate == null)
        {
            commit?.Invoke();
            return;
        }

        aggregate.RegisterActions(commit, rollback);
    }

    /// <summary>
    /// Returns null for a null aggregate instead of throwing.
    /// </summary>
    public static Aggregate GetSafeParent(this Aggregate aggregate)
    {
        if (aggregate == null)
            return null;
        return aggregate.Parent;
    }
}

using System.Collections.Concurrent;

namespace GalrozaOne.Transactions;

/// <summary>
///     An aggregate action
/// </summary>
public delegate void AggregateAction();

/// <summary>
/// Aggregate state
/// </summary>
public enum AggregateState
{
    /// <summary>
    /// Pending
    /// </summary>
    Pending,

    /// <summary>
    /// Aborted
    /// </summary>
    Aborted,

    /// <summary>
    /// Committed
    /// </summary>
    Committed
}

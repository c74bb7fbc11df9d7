#region
using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Core.Objects.Security;
#endregion
namespace GalrozaOne.Core.Objects.Strategy;

/// <summary>
/// Extension methods: order strategy assignments
/// </summary>
public static class StrategyAssignmentExtensions
{
    /// <summary>
    /// Orders by:
    /// * default first
    /// * assignee hierarchy depth
    /// * assigner hierarchy depth
    /// * parameters last
    /// </summary>
    /// <param name="strategyAssignments">The strategy assignments.</param>
    /// <returns></returns>
    public static IEnumerable<StrategyAssignment> OrderByPriority(this IEnumerable<StrategyAssignment> strategyAssignments)
        => strategyAssignments.OrderBy(a => !a.StrategyID.IsDefault)
            .ThenBy(a => a.Assignee.GetHierarchyDepth())
            .ThenBy(a => a.Assigner.GetHierarchyDepth())
            .ThenBy(a => a.StrategyID.IsParameters);

    /// <summary>
    /// Ensures that strategy assignments strategies are loaded, using provided loader.
    /// </summary>
    /// <param name="strategyAssignments">The strategy assignments.</param>
    /// <param name="loader">The strategy loading function.</param>
    /// <returns></returns>
    public static IEnumerable<StrategyAssignment> EnsureLoaded(this IEnumerable<StrategyAssignment> strategyAssignments, Func<StrategyID, StrategyData?> loader)
        => strategyAssignments.Select(a => a.EnsureLoaded(loader));

    /// <summary>
    /// A StrategyData already carries its content, so it is kept as is; any other ID is replaced by
    /// the loader's result. When the loader returns null, the assignment is kept as is.
    /// </summary>
    private static StrategyAssignment EnsureLoaded(this StrategyAssignment a, Func<StrategyID, StrategyData?> b)
        => a.StrategyID is StrategyData ? a : b(a.StrategyID) is { } d ? new StrategyAssignment(a.Assignee, a.Assigner, d) : a;
}

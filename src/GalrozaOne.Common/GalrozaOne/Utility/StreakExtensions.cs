using System;
using System.Collections.Generic;

namespace GalrozaOne.Utility;

/// <summary>
/// Runs of neighbouring elements
/// </summary>
public static class StreakExtensions
{
    /// <summary>
    /// Splits the sequence into streaks: each element joins the streak of the one before it while
    /// <paramref name="sameStreak"/>(previous, element) holds, else it starts a new streak. Every streak has one element or more.
    /// </summary>
    public static IEnumerable<IReadOnlyList<T>> GetStreaks<T>(this IEnumerable<T> source, Func<T, T, bool> sameStreak)
    {
        List<T>? streak = null;
        foreach (var element in source)
        {
            if (streak != null && sameStreak(streak[^1], element))
            {
                streak.Add(element);
                continue;
            }
            if (streak != null)
                yield return streak;
            streak = [element];
        }
        if (streak != null)
            yield return streak;
    }
}

using System;

namespace GalrozaOne.Utility;

/// <summary>
/// The unit of time spans counted in whole units (<c>10.Unit&lt;TimeSpanUnit&gt;()</c>): one second,
/// as in <see cref="UnitsUtility.Seconds(int)"/>.
/// </summary>
public class TimeSpanUnit
{
    /// <summary>
    /// Length of one unit.
    /// </summary>
    public static readonly TimeSpan Length = TimeSpan.FromSeconds(1);
}

/// <summary>
/// Counts of time units.
/// </summary>
public static class TimeSpanUnitExtensions
{
    /// <summary>
    /// Returns <paramref name="count"/> units of <typeparamref name="TUnit"/>.
    /// </summary>
    public static TimeSpan Unit<TUnit>(this int count) where TUnit : TimeSpanUnit => TimeSpanUnit.Length * count;
}

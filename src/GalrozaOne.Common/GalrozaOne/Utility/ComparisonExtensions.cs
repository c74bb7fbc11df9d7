namespace GalrozaOne.Utility;

/// <summary>
/// Helpers to chain comparisons.
/// </summary>
public static class ComparisonExtensions
{
    /// <summary>
    /// Gives null for a comparison result of 0 (equal), so that the next criterion can be chained with <c>??</c>.
    /// </summary>
    public static int? NullIfZero(this int comparison) => comparison == 0 ? null : comparison;
}

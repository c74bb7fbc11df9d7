namespace GalrozaOne.Utility;

/// <summary>
/// Rounding of counts to whole units
/// </summary>
public static class RoundingExtensions
{
    /// <summary>
    /// Rounds the value up to a whole number of units (100 in units of 4096 gives 4096); a unit under 2 leaves it as is.
    /// </summary>
    public static long RoundTo(this long value, long unit)
        => unit < 2 ? value : (value + unit - 1) / unit * unit;
}

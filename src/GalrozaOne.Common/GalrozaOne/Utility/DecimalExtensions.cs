namespace GalrozaOne.Utility;

/// <summary>
/// Decimal helpers.
/// </summary>
public static class DecimalExtensions
{
    /// <summary>
    /// Raises the value to an integer power (exactly, in decimal).
    /// </summary>
    public static decimal Pow(this decimal value, int exponent)
    {
        var result = 1m;
        for (var i = 0; i < System.Math.Abs(exponent); i++)
            result *= value;
        return exponent < 0 ? 1m / result : result;
    }
}

using GalrozaOne.Convert;

namespace GalrozaOne.Utility;

/// <summary>
/// Converts literals to values.
/// </summary>
public static class StringConversionExtensions
{
    /// <summary>
    /// Converts a literal to a value of the given type, through the default converter.
    /// </summary>
    public static TValue FromString<TValue>(this string? literal)
        => MultiConverter.Default.Convert<string?, TValue>(literal);
}

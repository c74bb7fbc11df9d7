namespace GalrozaOne.Utility;

/// <summary>
/// String helpers for optional values.
/// </summary>
public static class NullableStringExtensions
{
    /// <summary>
    /// Gives null for a null or empty string, the string otherwise.
    /// </summary>
    public static string? ToNullIfEmpty(this string? s) => string.IsNullOrEmpty(s) ? null : s;
}

namespace GalrozaOne.Http;

/// <summary>
/// One header line: tag and value.
/// </summary>
public record HeaderEntry(string Key, string Value)
{
    /// <summary>
    /// Tells whether this entry carries the given header tag (tags are case-insensitive).
    /// </summary>
    public bool StartsWith(string header) => string.Equals(Key, header, StringComparison.OrdinalIgnoreCase);
}

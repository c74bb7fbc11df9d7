namespace GalrozaOne.Net.Http;

/// <summary>
/// Known mime types.
/// </summary>
public static class KnownMimeTypes
{
    /// <summary>
    /// Determines whether the mime type is XML ("text/xml", "application/xml", "…+xml").
    /// </summary>
    /// <param name="mimeType">The mime type (parameters after ';' are ignored).</param>
    public static bool IsXml(string? mimeType)
    {
        if (string.IsNullOrEmpty(mimeType))
            return false;
        var type = mimeType.Split(';')[0].Trim();
        return type.Equals("text/xml", StringComparison.OrdinalIgnoreCase)
               || type.Equals("application/xml", StringComparison.OrdinalIgnoreCase)
               || type.EndsWith("+xml", StringComparison.OrdinalIgnoreCase);
    }
}

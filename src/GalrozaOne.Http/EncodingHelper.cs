using System;
using System.Text;

static class EncodingHelper
{
    /// <summary>
    /// Gets the encoding for the specified name.
    /// </summary>
    /// <param name="encodingName">Name of the encoding.</param>
    /// <returns>Encoding, <c>null</c> if not found or not supported</returns>
    public static Encoding GetEncodingOrNull(string encodingName)
    {
        try
        {
            // Unknown or unsupported names throw ArgumentException and become null. A null name
            // throws ArgumentNullException, which derives from it, so it also returns null.
            return Encoding.GetEncoding(encodingName);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }
}

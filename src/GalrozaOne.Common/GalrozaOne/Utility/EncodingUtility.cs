using System.Text;

namespace GalrozaOne.Utility;

/// <summary>
/// Text encoding helpers.
/// </summary>
public static class EncodingUtility
{
    static EncodingUtility()
    {
        // code pages such as ISO-8859-15 or 850 are not built into .NET without this provider
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    /// <summary>
    /// Gets the encoding by name (or code page number as text), code pages included.
    /// </summary>
    /// <param name="name">The name ("utf-8", "ISO-8859-15", "850"…).</param>
    /// <returns>The encoding, or null if it is unknown</returns>
    public static Encoding? GetSafeEncoding(string name)
    {
        try
        {
            return int.TryParse(name, out var codePage) ? Encoding.GetEncoding(codePage) : Encoding.GetEncoding(name);
        }
        catch (ArgumentException)
        {
            return null;
        }
        catch (NotSupportedException)
        {
            return null;
        }
    }
}

using System.Text;

namespace GalrozaOne.Text;

/// <summary>
/// Predefined text encodings
/// </summary>
public static class Encodings
{
    /// <summary>
    /// No byte order mark is emitted, and invalid input is replaced rather than throwing.
    /// </summary>
    public static readonly Encoding UTF8NoBom = new UTF8Encoding(false, false);
}

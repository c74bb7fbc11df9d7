using System.Text;

namespace GalrozaOne.Http.Security;

/// <summary>
/// Encodings used to build an AWS signature (version 4): for the signed strings, the path and the query.
/// </summary>
public record AWS4Parameters(Encoding SigningEncoding, Encoding UriEncoding, Encoding QueryEncoding)
{
    public static readonly AWS4Parameters Default = new(Encoding.UTF8, Encoding.UTF8, Encoding.UTF8);
}

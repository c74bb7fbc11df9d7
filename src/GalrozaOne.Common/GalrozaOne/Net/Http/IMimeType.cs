using GalrozaOne.Information;
using GalrozaOne.Information.Platform;

namespace GalrozaOne.Net.Http;

/// <summary>
///     Information about a mime type
/// </summary>
public interface IMimeType
{
    /// <summary>
    ///     Gets the mime type.
    /// </summary>
    /// <value>The mime type.</value>
    string MimeType { get; }
}

using System.IO;

namespace GalrozaOne.Http.Processors;

/// <summary>
/// Encodes content when it is written (sets Content-Encoding).
/// </summary>
public interface IContentEncoder : IHttpModule
{
    /// <summary>
    /// Value of the Content-Encoding header.
    /// </summary>
    string Encoding { get; }

    /// <summary>
    /// Returns the encoding stream writing to <paramref name="targetStream"/>, or null when this encoder does not apply.
    /// </summary>
    Stream? TryCreateEncoder(Stream targetStream, HttpProtocolOptions options, long? sourceLength, bool fromRequest);
}

namespace GalrozaOne.Http.IO.ContentStream;

/// <summary>
/// Decodes stream depending on source content-encoding
/// </summary>
public interface IContentDecoder : IHttpModule
{
    /// <summary>
    /// Gets the encoding. It is used to match the property Content-Encoding of the HTTP header.
    /// </summary>
    /// <value>
    /// The encoding.
    /// </value>
    string Encoding { get; }

    /// <summary>
    /// Creates the content decoder.
    /// </summary>
    /// <param name="sourceStream">The source stream.</param>
    System.IO.Stream CreateContentDecoder(System.IO.Stream sourceStream, HttpHeader httpHeader);

}

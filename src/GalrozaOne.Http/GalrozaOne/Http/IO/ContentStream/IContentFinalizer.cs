namespace GalrozaOne.Http.IO.ContentStream;

/// <summary>
/// Finalizes ContentStream: this applies too Keep-Alive and SHA
/// </summary>
public interface IContentFinalizer : IHttpModule
{
    /// <summary>
    /// Gets the header tag.
    /// </summary>
    /// <value>
    /// The header tag.
    /// </value>
    string HeaderTag { get; }

    /// <summary>
    /// Tries to create a finalizer stream.
    /// </summary>
    /// <param name="targetStream">The source stream.</param>
    /// <param name="httpContent">Content of the HTTP.</param>
    /// <param name="options">The protocol options.</param>
    /// <param name="sourceLength">Length of the original content</param>
    /// <returns>
    ///   if the stream can be finalized; otherwise null.
    /// </returns>
    System.IO.Stream? TryCreateFinalizer(System.IO.Stream targetStream, HttpContent httpContent, HttpProtocolOptions options, long? sourceLength);
}

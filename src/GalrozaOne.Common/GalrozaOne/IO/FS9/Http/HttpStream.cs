using System.IO;

using GalrozaOne.Http;

namespace GalrozaOne.IO.FS9.Http;

/// <summary>
/// HTTP stream
/// </summary>
/// <seealso cref="System.IO.Stream" />
public class HttpStream : WrapperStream
{
    private readonly HttpRequest _httpRequest;
    private readonly HttpResponse _httpResponse;

    /// <summary>
    /// Initializes a new instance of the <see cref="HttpStream"/> class.
    /// </summary>
    /// <param name="innerStream">The inner stream.</param>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="httpResponse">The HTTP response.</param>
    public HttpStream(Stream innerStream, HttpRequest httpRequest, HttpResponse httpResponse)
        : base(innerStream)
    {
        _httpRequest = httpRequest;
        _httpResponse = httpResponse;
    }

    /// <summary>
    /// Releases the unmanaged resources used by the <see cref="WrapperStream" />
    /// and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">
    /// true to release both managed and unmanaged resources;
    /// false to release only unmanaged resources.
    /// </param>
    protected override void Dispose(bool disposing)
    {
        // Finalization is suppressed on every call, including one coming from a finalizer.
        GC.SuppressFinalize(this);
        base.Dispose(disposing);
        // The wrapped stream is closed before the response and request. Repeated Dispose calls
        // dispose them again, so those types must tolerate being disposed twice.
        DisposeHttp();
    }

    /// <summary>
    /// Disposes the HTTP instances.
    /// </summary>
    private void DisposeHttp()
    {
        _httpResponse.Dispose();
        _httpRequest.Dispose();
    }
}

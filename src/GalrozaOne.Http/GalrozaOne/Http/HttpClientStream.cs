using System.Net.Sockets;
using GalrozaOne.Http.IO;

namespace GalrozaOne.Http;

/// <summary>
/// One client connection to a server, with what modules keep for it.
/// </summary>
public class HttpClientStream : IDisposable
{
    public HttpClientStream(UriKey uriKey, HttpStream httpStream)
    {
        UriKey = uriKey;
        HttpStream = httpStream;
    }

    public UriKey UriKey { get; }

    public HttpStream HttpStream { get; }

    /// <summary>
    /// Data kept for this connection.
    /// </summary>
    public HttpEnvironmentBag Environment { get; } = new();

    /// <summary>
    /// The client that opened this connection.
    /// </summary>
    public object? Owner { get; init; }

    public DateTime LastUse { get; set; } = DateTime.UtcNow;

    public bool IsConnected => HttpStream.IsConnected;

    public Uri GetUri() => UriKey.ToUri();

    public void Dispose() => HttpStream.Dispose();
}

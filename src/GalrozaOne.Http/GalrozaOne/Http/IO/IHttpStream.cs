namespace GalrozaOne.Http.IO;

/// <summary>
/// A connection stream that knows whether it goes through a proxy.
/// </summary>
public interface IHttpStream
{
    HttpProxyType ProxyType { get; }
}

namespace GalrozaOne.Http.IO;

/// <summary>
/// How a stream reaches its target: directly, or through an HTTP proxy (request line then carries the absolute URI).
/// </summary>
public enum HttpProxyType
{
    None,
    Http,
    Connect,
}

namespace GalrozaOne.Http;

/// <summary>
/// Value of the Connection header.
/// </summary>
public enum HttpConnectionType
{
    Close,
    KeepAlive,
}

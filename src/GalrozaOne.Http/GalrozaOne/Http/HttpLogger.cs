namespace GalrozaOne.Http;

/// <summary>
/// Level of a message sent to a <see cref="HttpLogger"/>.
/// </summary>
public enum HttpLogLevel
{
    Debug,
    Info,
    Warning,
    Error,
    Failure,
}

/// <summary>
/// Receives the messages of the HTTP client and server.
/// </summary>
public delegate void HttpLogger(HttpLogLevel level, FormattableString message);

namespace GalrozaOne.Http.Exceptions;

/// <summary>
/// Error while reading or writing an HTTP message.
/// </summary>
public class HttpException : Exception
{
    public HttpException(string message) : base(message) { }
    public HttpException(string message, Exception innerException) : base(message, innerException) { }
}

/// <summary>
/// The connection failed (I/O, socket, TLS).
/// </summary>
public class HttpTransportException : HttpException
{
    /// <summary>
    /// True when the request did not reach the peer and may be sent again.
    /// </summary>
    public bool CanRetry { get; }

    public HttpTransportException(string message) : base(message) { }
    public HttpTransportException(string message, Exception innerException, bool canRetry = false) : base(message, innerException) => CanRetry = canRetry;
}

/// <summary>
/// The peer broke the protocol.
/// </summary>
public class HttpProtocolException : HttpException
{
    public HttpProtocolException(string message) : base(message) { }
    public HttpProtocolException(string message, Exception innerException) : base(message, innerException) { }
}

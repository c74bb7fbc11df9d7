namespace GalrozaOne.Http;

/// <summary>
/// Data a client module keeps between requests: for the connection, the request (and its resendings),
/// the module's parameters on this host, and on all hosts.
/// </summary>
public class HttpEnvironment
{
    public HttpEnvironment(HttpEnvironmentBag connection, HttpEnvironmentBag request, HttpEnvironmentBag parameter, HttpEnvironmentBag global)
    {
        Connection = connection;
        Request = request;
        Parameter = parameter;
        Global = global;
    }

    public HttpEnvironmentBag Connection { get; }
    public HttpEnvironmentBag Request { get; }
    public HttpEnvironmentBag Parameter { get; }
    public HttpEnvironmentBag Global { get; }
}

/// <summary>
/// Key of a server: scheme, host and port of a URI.
/// </summary>
public record UriKey(string Scheme, string Host, int Port)
{
    public static UriKey FromUri(Uri uri) => new(uri.Scheme.ToLowerInvariant(), uri.Host.ToLowerInvariant(), uri.Port);

    /// <summary>
    /// The key standing for all servers.
    /// </summary>
    public static readonly UriKey Any = new("", "", 0);

    public Uri ToUri() => new($"{Scheme}://{Host}:{Port}/");
}

/// <summary>
/// Checks the certificate of a TLS server; returns true to accept it.
/// </summary>
public delegate bool HttpClientCertificateValidation(Uri uri, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Net.Security.SslStream sslStream);

/// <summary>
/// TLS settings of the client.
/// </summary>
public class HttpClientOpenSsl
{
    /// <summary>
    /// Protocols allowed; None lets the system choose.
    /// </summary>
    public System.Security.Authentication.SslProtocols Protocols { get; set; } = System.Security.Authentication.SslProtocols.None;
}

/// <summary>
/// Something that happened in a client (connection, TLS, retry…).
/// </summary>
public class HttpClientEventArgs : EventArgs
{
    public HttpClientEventArgs(string code, string message)
    {
        Code = code;
        Message = message;
    }

    public string Code { get; }
    public string Message { get; }
}

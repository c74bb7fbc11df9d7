using System.IO;
using System.Net.Security;
using System.Security.Authentication;

namespace GalrozaOne.Http.IO;

/// <summary>
/// TLS stream of the HTTP server and client.
/// </summary>
public class TlsStream : SslStream
{
    public TlsStream(Stream innerStream, bool leaveInnerStreamOpen, RemoteCertificateValidationCallback? userCertificateValidationCallback,
        LocalCertificateSelectionCallback? userCertificateSelectionCallback)
        : base(innerStream, leaveInnerStreamOpen, userCertificateValidationCallback, userCertificateSelectionCallback)
    {
    }

    /// <summary>
    /// Refuses a server name indication that is no host name (control characters, spaces, slashes…).
    /// </summary>
    public void ThrowIfNameIsInvalid(string? host)
    {
        if (string.IsNullOrEmpty(host))
            return;
        if (host.Length > 253 || host.Any(c => !(char.IsLetterOrDigit(c) || c == '.' || c == '-' || c == '_' || c == ':' || c == '[' || c == ']')))
            throw new AuthenticationException($"Invalid server name \"{host}\"");
    }
}

using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using GalrozaOne.Utility;

namespace GalrozaOne.Security.Certificates;

/// <summary>
/// Small wrapper around X509 serializer
/// </summary>
public static class CertificateUtility
{
    /// <summary>
    /// Converts a certificate to PFX file as single base64 line
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <param name="password">The password.</param>
    public static string FromPfxToBase64Line(this X509Certificate2 certificate, SecureString? password = null)
    {
        using var stream = new MemoryStream();
        certificate.WritePfx(password, stream);
        // ToArray copies the whole buffer whatever the stream position, so no rewind is needed
        // after WritePfx.
        return stream.ToArray().ToBase64String();
    }

    /// <summary>
    /// Converts base64-encoded PFX to certificate.
    /// </summary>
    /// <param name="base64Pfx">The base64 PFX.</param>
    /// <param name="password">The password.</param>
    public static X509Certificate2 FromBase64LineToPfx(string base64Pfx, SecureString? password = null)
    {
        // A new stream over the decoded bytes starts at position zero, so ReadPfx reads the PFX
        // from its first byte.
        using var stream = new MemoryStream(base64Pfx.Base64ToBytes());
        return X509CertificateSerializer.ReadPfx(password, stream);
    }
}

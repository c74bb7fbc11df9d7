using System.IO;
using System.Security.Cryptography.X509Certificates;
using GalrozaOne.Serialization.Pem;

namespace GalrozaOne.Security.Pem;

/// <summary>
/// PEM writing of security objects.
/// </summary>
public static class PemSerializerExtensions
{
    /// <summary>
    /// Writes the certificate (public part) as a PEM "CERTIFICATE" block.
    /// </summary>
    public static void Write(this PemSerializer pemSerializer, TextWriter writer, X509Certificate certificate)
        => pemSerializer.Write(writer, "CERTIFICATE", certificate.Export(X509ContentType.Cert));
}

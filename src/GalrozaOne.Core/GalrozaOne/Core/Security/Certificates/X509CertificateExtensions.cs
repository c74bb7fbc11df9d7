/*
 * Derives a server's account name and standalone flag from extensions of an X.509 certificate. The
 * account name joins a domain and a literal account, each read as a string extension with a fixed
 * fallback when the extension is absent. The standalone flag comes from a raw one-byte extension.
 */
using System.Security.Cryptography.X509Certificates;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Security.Certificates;
using GalrozaOne.Security.Cryptography.Certificate;

namespace GalrozaOne.Core.Security.Certificates;

public static class X509CertificateExtensions
{
    public static AccountName GetServerAccountName(this X509Certificate2 certificate)
       => AccountName.FromFullName(certificate.GetServerDomain(), certificate.GetServerLiteralAccount());

    public static string GetServerLiteralAccount(this X509Certificate2 certificate)
    {
        const string extensionOid = "1.3.6.1.4.1.46534.2";
        var suffix = certificate.AsPublicKeyCertificate().TryGetStringExtension(extensionOid);
        // A suffix "a" yields "server-a"; a missing extension yields plain "server".
        return suffix != null ? "server-" + suffix : "server";
    }

    public static string GetServerDomain(this X509Certificate2 certificate)
    {
        const string extensionOid = "1.3.6.1.4.1.46534.3";
        return certificate.AsPublicKeyCertificate().TryGetStringExtension(extensionOid) ?? "vendor.example";
    }

    public static bool IsStandalone(this X509Certificate2 certificate)
    {
        const string extensionOid = "1.3.6.1.4.1.46534.1";
        var extension = certificate.GetExtensionBytes(extensionOid, new byte[1]);
        // Any length other than one byte counts as not standalone; otherwise any nonzero byte
        // means standalone.
        if (extension.Length != 1)
            return false;

        return extension[0] != 0;
    }
}

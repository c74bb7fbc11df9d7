using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Security.Cryptography.Certificate;
using GalrozaOne.Utility;
using CPI.DirectoryServices;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace GalrozaOne.Core.Security.Certificates;

public static class PublicKeyCertificateExtensions
{
    /// <summary>
    /// Gets the name of the server account, including domain
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <returns></returns>
    public static AccountName GetServerAccountName(this PublicKeyCertificate certificate)
    {
        var fullName = GetServerDomain(certificate);
        return AccountName.FromFullName(fullName, GetServerLiteralAccount(certificate));
    }

    public static string GetServerLiteralAccount(this PublicKeyCertificate certificate)
    {
        var server = certificate.TryGetStringExtension("1.3.6.1.4.1.46534.2");
        // Without the server extension every certificate maps to the plain "server" account.
        if (server.IsNullOrEmpty())
            return "server";
        var accountName = AccountName.FromQualified(server);
        // With the extension, the qualified name is reduced to its full name and prefixed with
        // "server-".
        return $"server-{accountName.FullName}";
    }

    public static string GetServerDomain(this PublicKeyCertificate certificate)
        => certificate.TryGetStringExtension("1.3.6.1.4.1.46534.3") ?? "vendor.example";

    /// <summary>
    /// Determines whether instance is standalone
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <returns></returns>
    public static bool IsStandalone(this PublicKeyCertificate certificate)
    {
        // A missing extension defaults to one zero byte, which reads as not standalone.
        var bytes = certificate.TryGetExtension("1.3.6.1.4.1.46534.1") ?? new byte[1];
        // Only a single non-zero byte counts as standalone; any other length is false.
        return bytes.Length == 1 && bytes[0] != 0;
    }

    public static ImmutableArray<string> GetDnsNames(this PublicKeyCertificate certificate)
    {
        var subjectAlterNativeNameOid = certificate.TryGetExtension("2.5.29.17");
        // Without a subject alternative name extension the result is an empty array, never null.
        if (subjectAlterNativeNameOid == null)
            return [];
        var altNames = new X509SubjectAlternativeNameExtension(subjectAlterNativeNameOid, false);
        // The array is wrapped without a copy, which holds because it is freshly built and not
        // kept anywhere else.
        return ImmutableCollectionsMarshal.AsImmutableArray(altNames.EnumerateDnsNames().ToArray());
    }

    /// <summary>
    /// Gets the subject common name of the certificate.
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <returns></returns>
    public static string? GetSubjectCN(this PublicKeyCertificate certificate)
    {
        return certificate is not null ? new DN(certificate.Subject).GetCN() : null;
    }

    /// <summary>
    /// Gets the issuer common name of the certificate.
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <returns></returns>
    public static string? GetIssuerSubjectCN(this PublicKeyCertificate certificate)
    {
        return certificate is not null ? new DN(certificate.Issuer).GetCN() : null;
    }

    public static string? GetCN(this DN name)
    {
        // The first CN found across all RDNs is returned, or null when none is present.
        return name.RDNs.SelectMany(x => x.Components).Where(c => c.ComponentType == "CN").Select(c => c.ComponentValue).FirstOrDefault();
    }

    /// <summary>
    /// Converts this certificate to PEM, optionally with its private key.
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <param name="includePrivateKey">if set to <c>true</c> private key will be included.</param>
    /// <param name="password">The private key password.</param>
    /// <returns></returns>
    public static string ToPem(this PublicKeyCertificate certificate, bool includePrivateKey = false, SecureString? password = null)
    {
        using var writer = new StringWriter();
        certificate.WritePem(writer, includePrivateKey, password);
        return writer.ToString();
    }
}

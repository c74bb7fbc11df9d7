/*
 * Implements the certificate provider by handing each call to the X509 helper and serializer
 * extensions, converting between FullX509Certificate (a certificate paired with an
 * RSACryptoServiceProvider key) and X509Certificate2 objects that carry their own key.
 * WithPrivateKey attaches the paired key before a certificate is written or used as issuer.
 * ToCryptoServiceProvider turns whatever RSA key is read back into an RSACryptoServiceProvider, so
 * returned pairs hold that key type.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace GalrozaOne.Security.Certificates;

/// <summary>
/// Default <see cref="ICertificateProvider"/>, over <see cref="X509CertificateUtility"/> and <see cref="X509CertificateSerializer"/>.
/// </summary>
public class FactoryCertificateProvider : ICertificateProvider
{
    /// <inheritdoc />
    public FullX509Certificate CreateCertificate(string subject, CertificatePurpose purpose, CertificateUsage usage, FullX509Certificate issuer, RSACryptoServiceProvider subjectKey,
        string[] emails = null, string[] dns = null, string[] urls = null, IEnumerable<CertificateExtension> extensions = null, int keySize = 4096)
    {
        // With no key given, a new key of keySize bits (4096 by default) is generated, and that
        // same key becomes the private key of the result.
        subjectKey ??= new RSACryptoServiceProvider(keySize);
        // A null issuer is passed on as null; otherwise the issuer certificate passed on carries
        // its paired private key.
        var issuerCertificate = issuer is null ? null : WithPrivateKey(issuer);
        var certificate = X509CertificateUtility.CreateCertificate(subject, purpose, usage, issuerCertificate, subjectKey, emails, dns, urls, extensions);
        return new FullX509Certificate(certificate, subjectKey);
    }

    /// <inheritdoc />
    public void WritePfx(FullX509Certificate certificate, SecureString password, Stream output) => WithPrivateKey(certificate).WritePfx(password, output);

    /// <inheritdoc />
    public void WriteCert(X509Certificate certificate, Stream output, bool asBase64 = false) => certificate.WriteCert(output, asBase64);

    /// <inheritdoc />
    public void WritePvk(FullX509Certificate certificate, SecureString password, Stream output) => WithPrivateKey(certificate).WritePvk(password, output);

    /// <inheritdoc />
    public FullX509Certificate ReadPfx(SecureString password, Stream input)
    {
        var certificate = X509CertificateSerializer.ReadPfx(password, input);
        // GetRSAPrivateKey gives null when the PFX holds no RSA private key, and the result then
        // has a null key.
        var privateKey = certificate.GetRSAPrivateKey();
        return new FullX509Certificate(certificate, privateKey is null ? null : ToCryptoServiceProvider(privateKey));
    }

    /// <inheritdoc />
    public X509Certificate2 ReadCert(Stream input) => X509CertificateSerializer.ReadCert(input);

    /// <inheritdoc />
    public RSACryptoServiceProvider ReadPvk(SecureString password, Stream input) => ToCryptoServiceProvider(X509CertificateSerializer.ReadPvk(password, input));

    /// <inheritdoc />
    public bool IsIssuedFrom(X509Certificate certificateToCheck, X509Certificate rootCertificate, params X509Certificate[] intermediateCertificates)
        => certificateToCheck.IsIssuedFrom(rootCertificate, intermediateCertificates);

    /// <inheritdoc />
    public void FillStore(CertificateStore certificateStore, Assembly assembly) => certificateStore.Load(assembly);

    /// <inheritdoc />
    /// <remarks>The key is the resource "&lt;subject CN&gt;.pvk" of the assembly.</remarks>
    public FullX509Certificate LoadPvk(X509Certificate2 certificate, SecureString password, Assembly assembly)
    {
        // The key resource is looked up by the certificate's subject CN; a null result means no
        // key was loaded, and null is returned.
        var withKey = certificate.LoadPvk(certificate.GetSubjectCN(), password, assembly);
        if (withKey is null)
            return null;
        return new FullX509Certificate(withKey, ToCryptoServiceProvider(withKey.GetRSAPrivateKey()));
    }

    /// <summary>
    /// A certificate without a paired key is returned as it is.
    /// </summary>
    private static X509Certificate2 WithPrivateKey(FullX509Certificate certificate)
        => certificate.PrivateKey is null ? certificate.Certificate : certificate.Certificate.EnsurePrivateKey(certificate.PrivateKey);

    private static RSACryptoServiceProvider ToCryptoServiceProvider(RSA rsa)
    {
        // A key that already is a crypto service provider is returned itself, not copied.
        if (rsa is RSACryptoServiceProvider cryptoServiceProvider)
            return cryptoServiceProvider;
        var key = new RSACryptoServiceProvider();
        // ExportParameters(true) includes the private parameters and throws if the key does not
        // allow their export.
        key.ImportParameters(rsa.ExportParameters(true));
        return key;
    }
}

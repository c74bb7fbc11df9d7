using System;
using System.Formats.Asn1;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using GalrozaOne.Security.Certificates;
using GalrozaOne.Security.Cryptography.Asymmetric;
using GalrozaOne.Security.Cryptography.Signature;
using GalrozaOne.Serialization.Pem;

namespace GalrozaOne.Security.Cryptography.Certificate;

/// <summary>
/// A public key certificate (X.509), with its private key when it has one.
/// </summary>
public sealed class PublicKeyCertificate : IEquatable<PublicKeyCertificate>
{
    /// <summary>
    /// Gets the X.509 certificate.
    /// </summary>
    public X509Certificate2 Certificate { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PublicKeyCertificate"/> class.
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    public PublicKeyCertificate(X509Certificate2 certificate)
    {
        Certificate = certificate ?? throw new ArgumentNullException(nameof(certificate));
    }

    /// <summary>
    /// Gets the subject distinguished name.
    /// </summary>
    public string Subject => Certificate.Subject;

    /// <summary>
    /// Gets the issuer distinguished name.
    /// </summary>
    public string Issuer => Certificate.Issuer;

    /// <summary>
    /// Gets a value indicating whether the certificate holds its private key.
    /// </summary>
    public bool HasPrivateKey => Certificate.HasPrivateKey;

    /// <summary>
    /// Gets the raw value of the extension with the given OID, or null when the certificate has none.
    /// </summary>
    /// <param name="oid">The OID.</param>
    public byte[]? TryGetExtension(string oid)
        => Certificate.Extensions.Cast<X509Extension>().FirstOrDefault(e => e.Oid?.Value == oid)?.RawData;

    /// <summary>
    /// Gets the extension with the given OID as a string (a DER string, or plain UTF-8 bytes), or null when the certificate has none.
    /// </summary>
    /// <param name="oid">The OID.</param>
    public string? TryGetStringExtension(string oid)
    {
        var bytes = TryGetExtension(oid);
        if (bytes == null)
            return null;
        try
        {
            var reader = new AsnReader(bytes, AsnEncodingRules.DER);
            var tag = reader.PeekTag();
            if (tag.TagClass == TagClass.Universal)
            {
                var value = reader.ReadCharacterString((UniversalTagNumber)tag.TagValue);
                if (!reader.HasData)
                    return value;
            }
        }
        catch (Exception e) when (e is AsnContentException or ArgumentException or CryptographicException)
        {
        }
        return Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// Tells whether the subject holds the given component (for example "OU", "Servers").
    /// </summary>
    public bool SubjectContains(string type, string value) => Certificate.SubjectContains(type, value);

    /// <summary>
    /// Determines whether this certificate is issued from the specified root (directly or through the intermediate certificates).
    /// </summary>
    public bool IsIssuedFrom(PublicKeyCertificate rootCertificate, params PublicKeyCertificate[] intermediateCertificates)
        => Certificate.IsIssuedFrom(rootCertificate.Certificate, intermediateCertificates.Select(c => (X509Certificate)c.Certificate).ToArray());

    /// <summary>
    /// Gets the signature algorithm of the certificate's key (signs when the certificate holds its private key).
    /// </summary>
    public SignatureAlgorithm Signature => SignatureAlgorithm.Create(Certificate);

    /// <summary>
    /// Gets the certificate (public part) in DER form.
    /// </summary>
    public byte[] GetCert() => Certificate.RawData;

    /// <summary>
    /// Gets the public key algorithm of the certificate (with its private key when it has one).
    /// </summary>
    public PublicKeyAlgorithm GetPublicKeyAlgorithm() => PublicKeyAlgorithm.Create(Certificate);

    /// <summary>
    /// Converts the certificate (public part) to a base64 line.
    /// </summary>
    public string? ToBase64Line() => Certificate.ToBase64Line();

    /// <summary>
    /// Reads a certificate from a base64 line.
    /// </summary>
    public static PublicKeyCertificate? FromBase64Line(string? base64Line)
        => X509CertificateUtility.FromBase64Line(base64Line) is { } certificate ? new PublicKeyCertificate(certificate) : null;

    /// <summary>
    /// Writes the certificate as PEM, followed by its private key (encrypted when a password is given) if asked.
    /// </summary>
    /// <param name="writer">The writer.</param>
    /// <param name="includePrivateKey">if set to <c>true</c> the private key is written too.</param>
    /// <param name="password">The password for the private key.</param>
    public void WritePem(TextWriter writer, bool includePrivateKey = false, SecureString? password = null)
    {
        PemSerializer.Default.Write(writer, "CERTIFICATE", Certificate.RawData);
        if (!includePrivateKey)
            return;
        var privateKey = Certificate.GetRSAPrivateKey()
            ?? throw new CryptographicException("The certificate has no private key");
        if (password == null)
            PemSerializer.Default.Write(writer, "PRIVATE KEY", privateKey.ExportPkcs8PrivateKey());
        else
            PemSerializer.Default.Write(writer, "ENCRYPTED PRIVATE KEY", privateKey.ExportEncryptedPkcs8PrivateKey(password.ToInsecureString().AsSpan(),
                new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 100000)));
    }

    public bool Equals(PublicKeyCertificate? other) => other is not null && Certificate.RawData.AsSpan().SequenceEqual(other.Certificate.RawData);

    public override bool Equals(object? obj) => Equals(obj as PublicKeyCertificate);

    public override int GetHashCode() => Certificate.GetHashCode();

    public override string ToString() => Certificate.Subject;

    public static implicit operator PublicKeyCertificate?(X509Certificate2? certificate) => certificate == null ? null : new PublicKeyCertificate(certificate);

    public static implicit operator X509Certificate2?(PublicKeyCertificate? certificate) => certificate?.Certificate;
}

/// <summary>
/// Conversions to <see cref="PublicKeyCertificate"/>
/// </summary>
public static class PublicKeyCertificateConversions
{
    /// <summary>
    /// Wraps the X.509 certificate as a public key certificate.
    /// </summary>
    public static PublicKeyCertificate AsPublicKeyCertificate(this X509Certificate2 certificate) => new(certificate);
}

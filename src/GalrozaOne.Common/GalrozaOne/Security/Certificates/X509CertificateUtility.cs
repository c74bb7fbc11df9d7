using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using GalrozaOne.Security.Cryptography;
using GalrozaOne.Utility;
using CPI.DirectoryServices;

namespace GalrozaOne.Security.Certificates;

/// <summary>
/// Certificate utility (extensions)
/// </summary>
public static class X509CertificateUtility
{   /// <summary>
    /// Converts the specified <see cref="X509Certificate" /> to <see cref="X509Certificate2" /> in case it's not already that type.
    /// </summary>
    /// <param name="certificate">The certificate (in whatever type).</param>
    /// <returns>Result certificate as <see cref="X509Certificate2"/></returns>
    public static X509Certificate2 ToX509Certificate2(this X509Certificate certificate)
        => certificate as X509Certificate2 ?? certificate.Clone();

    /// <summary>
    /// Clones a certificate
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <returns>Cloned certificate</returns>
    public static X509Certificate2 Clone(this X509Certificate certificate)
        => new X509Certificate2(certificate.Export(X509ContentType.Cert));

    /// <summary>
    /// Determines whether the specified certificate certificate contains a certain value for a component in subject
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <param name="type">The type.</param>
    /// <param name="value">The value.</param>
    public static bool SubjectContains(this X509Certificate2 certificate, string type, string value)
        => new DN(certificate.Subject).RDNs
            .Any(a => a.Components[0].ComponentType.NoCaseEquals(type) &&
                      a.Components[0].ComponentValue.NoCaseEquals(value));

    /// <summary>
    /// Converts a certificate to base64 'single' line
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <returns>base64 line</returns>
    public static string? ToBase64Line(this X509Certificate certificate)
        => certificate is null ? null
            : System.Convert.ToBase64String(certificate.Export(X509ContentType.Cert));

    /// <summary>
    /// Creates a certificate from a base64 encoded line
    /// </summary>
    /// <param name="base64Line">The base64 line.</param>
    /// <returns>Certificate</returns>
    public static X509Certificate2? FromBase64Line(string? base64Line) 
    {
        if (base64Line.IsNullOrEmpty())
            return null;
        try
        {
            // Base64 that is malformed raises FormatException and bytes that are not a certificate
            // raise CryptographicException; both are caught below and lead to null.
            var certificate = new X509Certificate2(System.Convert.FromBase64String(base64Line));
            // Rejects a certificate whose version is negative as if it were unreadable, so callers
            // only ever see null, never an exception, for bad input.
            return certificate.Version < 0 ? null : certificate;
        }
        catch (FormatException)
        {
        }
        catch (CryptographicException)
        {
        }
        return null;
    }

    /// <summary>
    /// Gets the certificate binary fingerprint (SHA1)
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <returns>fingerprint</returns>
    public static byte[] GetFingerprint(this X509Certificate2 certificate)
        => BytesUtility.FromHexString(certificate.Thumbprint);

    /// <summary>
    /// Gets the certificate public key
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <returns>RSA public key</returns>
    public static RSA PublicKey(this X509Certificate2 certificate)
        => certificate.GetRSAPublicKey();

    /// <summary>
    /// Gets the certificate private key
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <returns>RSA private key</returns>
    public static RSA PrivateKey(this X509Certificate2 certificate)
        => certificate.GetRSAPrivateKey();

    /// <summary>
    /// Encrypts with a certificate.
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <param name="clearData">The clear data.</param>
    /// <param name="padding">The encrypt padding.</param>
    /// <returns>Encrypted data</returns>
    public static byte[] Encrypt(this X509Certificate2 certificate, byte[] clearData, RSAPadding padding = RSAPadding.OAEP)
        => certificate.PublicKey().Encrypt(clearData, padding);

    /// <summary>
    /// Determines whether the <paramref name="certificateToCheck"/> is issued from the given root certificate and intermediate certificates
    /// </summary>
    /// <param name="certificateToCheck">The certificate to check.</param>
    /// <param name="rootCertificate">The root certificate.</param>
    /// <param name="intermediateCertificates">The intermediate certificates.</param>
    public static bool IsIssuedFrom(this X509Certificate certificateToCheck, X509Certificate rootCertificate, params X509Certificate[] intermediateCertificates)
    {
        var checkedCertificate = certificateToCheck.ToX509Certificate2();
        var rootX509Certificate = rootCertificate.ToX509Certificate2();

        return HasDirectParent(checkedCertificate, rootX509Certificate, intermediateCertificates);
    }

    /// <summary>
    /// Determines whether intermediate certificates a direct parent of certificate to be validated
    /// </summary>
    /// <param name="certificateToBeValidated">The certificate to be validated.</param>
    /// <param name="rootCertificate">The root certificate.</param>
    /// <param name="intermediateCertificates">The intermediate certificates.</param>
    private static bool HasDirectParent(X509Certificate2 certificateToBeValidated, X509Certificate2 rootCertificate, X509Certificate[] intermediateCertificates)
    {
        // Revocation is not checked and the retrieval timeout is zero, so building the chain never
        // goes to the network; only the certificates placed in ExtraStore and the system stores
        // can complete the chain.
        var chain = new X509Chain
        {
            ChainPolicy =
            {
                RevocationMode = X509RevocationMode.NoCheck,
                RevocationFlag = X509RevocationFlag.ExcludeRoot,
                VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority,
                VerificationTime = Time.Now.DateTimeUtc,
                UrlRetrievalTimeout = new TimeSpan(0, 0, 0),
            },
        };
        // The root and intermediates are supplied through ExtraStore, so they don't have to be
        // installed in any machine or user store for Build to find them.
        chain.ChainPolicy.ExtraStore.Add(rootCertificate);
        chain.ChainPolicy.ExtraStore.AddRange(intermediateCertificates);

        // A successful Build alone is not enough, because AllowUnknownCertificateAuthority lets a
        // chain end at any untrusted root, so the given root must also appear among the chain
        // elements, matched by thumbprint.
        return chain.Build(certificateToBeValidated) && chain.ChainElements.Any(a => a.Certificate.Thumbprint == rootCertificate.Thumbprint);
    }

    /// <summary>
    /// Creates a certificate
    /// </summary>
    /// <param name="subject">The subject</param>
    /// <param name="purpose">The purpose.</param>
    /// <param name="usage">The usage.</param>
    /// <param name="issuer">The issuer certificate (<c>null</c> for self-signed)</param>
    /// <param name="subjectKey">The subject key.</param>
    /// <param name="emails">The emails.</param>
    /// <param name="dns">The DNS names.</param>
    /// <param name="urls">The urls.</param>
    /// <param name="extensions">The extensions.</param>
    /// <returns>Generated certificate</returns>
    public static X509Certificate2 CreateCertificate(
        string subject, CertificatePurpose purpose, CertificateUsage usage,
        X509Certificate2? issuer, RSA subjectKey,
        string[]? emails = null, string[]? dns = null, string[]? urls = null, IEnumerable<CertificateExtension>? extensions = null)
    {
        // Fails early with InvalidOperationException when the issuer lacks KeyCertSign, before any
        // request is built or signed.
        if (issuer is not null)
            MustBeAbleToCreateCertificate(issuer);

        var certificateRequest = CreateCertificateRequest(subject, purpose, usage, subjectKey, emails, dns, urls);

        // Caller extensions are added after the built-in ones without checking OIDs, so one that
        // repeats a built-in OID produces two extensions of the same type.
        if (extensions is not null)
            extensions.ForEach(a => certificateRequest.CertificateExtensions.Add(new X509Extension(a.Oid, a.Value, false)));

        var notBefore = Time.Now.DateTimeUtc;
        // Every created certificate gets this fixed expiry, whatever its purpose; notBefore is the
        // current UTC time.
        var notAfter = new DateTime(2070, 7, 4, 17, 45, 0);
        // When an issuer is given, the certificate is signed with the issuer's RSA private key, so
        // the issuer must carry one; its subject becomes the issuer name.
        var certificate = issuer != null
            ? certificateRequest.Create(new X500DistinguishedName(issuer.Subject),
                X509SignatureGenerator.CreateForRSA(issuer.PrivateKey(), RSASignaturePadding.Pkcs1),
                notBefore, notAfter, GetRandomSerialNumber())
            : certificateRequest.CreateSelfSigned(notBefore, notAfter);

        // CreateSelfSigned already returns a certificate holding subjectKey, so that path passes
        // the equality check, while the issuer-signed path gets the subject key attached here.
        return certificate.EnsurePrivateKey(subjectKey);
    }

    /// <summary>
    /// Creates the certificate request
    /// </summary>
    /// <param name="subject">The subject.</param>
    /// <param name="purpose">The purpose.</param>
    /// <param name="usage">The usage.</param>
    /// <param name="subjectKey">The subject key.</param>
    /// <param name="emails">The emails.</param>
    /// <param name="dns">The DNS.</param>
    /// <param name="urls">The urls.</param>
    private static CertificateRequest CreateCertificateRequest(string subject, CertificatePurpose purpose, CertificateUsage usage, RSA subjectKey, string[]? emails, string[]? dns, string[]? urls)
    {
        var request = new CertificateRequest(subject, subjectKey, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1);

        // controls how the key can be used
        var keyUsage = X509KeyUsageFlags.DataEncipherment |
                    X509KeyUsageFlags.KeyEncipherment |
                    X509KeyUsageFlags.NonRepudiation |
                    X509KeyUsageFlags.DigitalSignature;

        // KeyCertSign is added when the usage has any of the CreateCertificate flags, while the CA
        // basic constraint below needs all of them, so a partial flag set gives signing usage
        // without the CA marker.
        if (usage.HasAny(CertificateUsage.CreateCertificate))
            keyUsage |= X509KeyUsageFlags.KeyCertSign;

        request.CertificateExtensions.Add(new X509KeyUsageExtension(keyUsage, false));

        // enhanced key usage is a list of applications that can use the
        // certificate.
        Oid clientSideAuthenticationOid = new Oid("1.3.6.1.5.5.7.3.2");
        Oid serverSideAuthenticationOid = new Oid("1.3.6.1.5.5.7.3.1");

        OidCollection enhancedKeyUsage = new OidCollection();
        // The extended key usage extension is written only when at least one purpose is chosen;
        // with none, the certificate carries no application restriction.
        if (purpose.HasAny(CertificatePurpose.ServerSideAuthentication))
            enhancedKeyUsage.Add(serverSideAuthenticationOid);
        if (purpose.HasAny(CertificatePurpose.ClientSideAuthentication))
            enhancedKeyUsage.Add(clientSideAuthenticationOid);

        if (enhancedKeyUsage.Count > 0)
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(enhancedKeyUsage, false));

        // Null arrays are passed through on purpose; AddSubjectAlternativeNames checks each one
        // with IsNullOrEmpty before enumerating it.
        AddSubjectAlternativeNames(request, emails!, dns!, urls!);
        // Marks the certificate as a CA with a path length of zero, so certificates it signs
        // cannot themselves act as CAs in a chain.
        if (usage.HasAll(CertificateUsage.CreateCertificate))
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, true, 0, false));

        return request;
    }

    /// <summary>
    /// Adds the subject alternative names.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="emails">The emails.</param>
    /// <param name="dns">The DNS names.</param>
    /// <param name="uris">The URIs.</param>
    private static void AddSubjectAlternativeNames(CertificateRequest request, string[] emails, string[] dns, string[] uris)
    {
        var altNameBuilder = new SubjectAlternativeNameBuilder();

        // No alternative-name extension is added when all three lists are null or empty, since an
        // empty one would add an extension with nothing in it.
        if (emails.IsNullOrEmpty())
            if (dns.IsNullOrEmpty() && uris.IsNullOrEmpty())
                // no alt name, specified, do not complete
                return;

        if (!emails.IsNullOrEmpty())
            foreach (var email in emails)
                altNameBuilder.AddEmailAddress(email);
        if (!dns.IsNullOrEmpty())
            foreach (var dnsName in dns)
                altNameBuilder.AddDnsName(dnsName);
        if (!uris.IsNullOrEmpty())
            foreach (var uriName in uris)
                altNameBuilder.AddUri(new Uri(uriName));

        request.CertificateExtensions.Add(altNameBuilder.Build(false));
    }

    /// <summary>
    /// Checks that a certificate can create certificate, and fail if it doesn't
    /// </summary>
    /// <param name="issuer">The issuer.</param>
    private static void MustBeAbleToCreateCertificate(X509Certificate2 issuer)
    {
        var ext = issuer.Extensions.OfType<X509KeyUsageExtension>().FirstOrDefault();
        if (ext == null || !ext.KeyUsages.HasAny(X509KeyUsageFlags.KeyCertSign))
            throw new InvalidOperationException("This certificate is not allowed to create child certificates");
    }

    /// <summary>
    /// Gets a random serial number.
    /// </summary>
    private static byte[] GetRandomSerialNumber()
    {
        var serialNumber = Guid.NewGuid().ToByteArray();
        // resulting number cannot be <0 so save part of the GUID (http://tools.ietf.org/html/rfc5280#section-4.1.2.2)
        serialNumber[0] &= 0x7f;
        return serialNumber;
    }

    /// <summary>
    /// Gets the subject 'CN' (Common Name), of a certificate
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <returns>Common name</returns>
    public static string? GetSubjectCN(this X509Certificate2? certificate)
        => certificate is null ? null
            : new DN(certificate.Subject).GetCN();

    /// <summary>
    /// Gets the issuer certificate 'CN' (Common Name), of a certificate
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <returns>Common Name</returns>
    public static string? GetIssuerSubjectCN(this X509Certificate2? certificate)
        => certificate is null ? null
            : new DN(certificate.Issuer).GetCN();

    /// <summary>
    /// Gets the object CN (Common Name)
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>Common Name</returns>
    public static string? GetCN(this DN name)
        => name.RDNs.SelectMany(a => a.Components)
            .Where(a => "CN" == a.ComponentType)
            .Select(a => a.ComponentValue)
            .FirstOrDefault();

    /// <summary>
    /// Gets an X509 certificate display string
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <returns>Display information</returns>
    public static string ToDisplayString(this X509Certificate certificate)
    {
        // Non-X509Certificate2 inputs are cloned through their DER export, so the display reflects
        // the public certificate only.
        var cert = certificate.ToX509Certificate2();

        return
            $"Serial:   {cert.GetSerialNumberString()}\r\n" +
            $"Issuer:   {cert.Issuer}\r\n" +
            $"Validity: {cert.NotBefore} - {cert.NotAfter}\r\n" +
            $"Object:   {cert.Subject}\r\n" +
            $"DNS:      {string.Join(" ", cert.GetDnsNames())}";
    }

    /// <summary>
    /// Extracts the Subject Alternative Names
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <returns>DNS names</returns>
    public static IEnumerable<string> GetDnsNames(this X509Certificate2 certificate)
    {
        var ext = certificate.Extensions.OfType<X509SubjectAlternativeNameExtension>().FirstOrDefault();
        // Reads only the first alternative-name extension and only its DNS entries; emails and
        // URIs are ignored, and no extension gives an empty list.
        return ext == null ? Array.Empty<string>() : ext.EnumerateDnsNames();
    }

    /// <summary>
    /// Gets the extensions
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <param name="oid">The oid.</param>
    private static AsnEncodedData? GetExtension(this X509Certificate2 certificate, string oid)
    {
        // Only the first extension with the OID is used; the result holds raw DER bytes, not
        // decoded values.
        var extension = certificate.Extensions.FirstOrDefault(a => a.Oid?.Value == oid);
        if (extension == null)
            return null;
        return new AsnEncodedData(extension.RawData);
    }

    /// <summary>
    /// Gets the extensions' bytes
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <param name="oid">The oid.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <returns>Data (or default)</returns>
    public static byte[]? GetExtensionBytes(this X509Certificate2 certificate, string oid, byte[]? defaultValue = null)
    {
        var ext = certificate.GetExtension(oid);
        var data = ext?.RawData;
        // The default value is returned only when the extension is absent; an extension that is
        // present always returns its own bytes.
        data ??= defaultValue;
        return data;
    }

    /// <summary>
    /// Checks the certificate has a private key that corresponds to the given private key.
    /// If the certificate has no private key, copies it.
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <param name="privateKey">The new private key</param>
    /// <returns>The certificate with the private key</returns>
    public static X509Certificate2 EnsurePrivateKey(this X509Certificate2 certificate, RSA privateKey)
    {
        // Only an issuer-signed or self-signed certificate freshly built from a request arrives
        // here without a key, so the subject key is attached; the copy is a new instance and the
        // input certificate is left without a key.
        if (!certificate.HasPrivateKey)
            // if private key is not there, putting the new one there
            return certificate.CopyWithPrivateKey(privateKey);

        // Compares the first RSA prime factor of both keys as the test that they are the same key
        // pair; this needs both keys to be exportable with private parameters, otherwise
        // ExportParameters throws.
        var privateExponent = certificate.PrivateKey().ExportParameters(true).P!;
        var newPrivateExponent = privateKey.ExportParameters(true).P!;
        if (privateExponent.SafeSequenceEqual(newPrivateExponent))
            return certificate;

        throw new InvalidOperationException("That certificate already has a private key, different from the one trying to be injected");
    }
}

/*
 * Builds a signed bundle that ties a server's transport certificate to an authentication
 * certificate and a request ID, and checks such a bundle later. Both factory methods go through
 * the private constructor, which picks one signing routine: CreateV9 stores the authentication
 * certificate as raw bytes, while Create stores it as PEM text. Only one of those two fields is
 * filled, and the empty one is left out when serialized. The signature is made over the transport
 * certificate bytes, the authentication certificate bytes and the UTF-8 request ID, hashed with
 * SHA512. CheckSignature compares the request ID and the transport certificate first, then
 * rebuilds the same byte sequence from whichever stored form is present and verifies it.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using GalrozaOne.Core.Security.Certificates;
using GalrozaOne.Security.Cryptography.Certificate;
using GalrozaOne.Security.Cryptography.Signature;

namespace GalrozaOne.Server.Data;

[DataContract]
public class ServerCertificates
{
    [DataMember(Name = "TransportCertificate")]
    public readonly byte[] TransportCertificateData;

    [DataMember(Name = "AuthenticationCertificate", EmitDefaultValue = false)]
    public readonly byte[]? AuthenticationCertificateData;

    [DataMember(Name = "AuthenticationCertificatePem", EmitDefaultValue = false)]
    public readonly string? AuthenticationCertificateDataPem;

    [DataMember(Name = "RequestID")]
    public readonly string RequestID;

    [DataMember(Name = "HashAlgorithm")]
    public readonly string HashAlgorithm;

    [DataMember(Name = "Signature")]
    [Description("(TransportCertificate||AuthenticationCertificate||RequestID)×AuthenticationCertificate")]
    public readonly byte[] Signature;

    private ServerCertificates(X509Certificate2 transportCertificate, PublicKeyCertificate authenticationCertificate, string requestID, bool v9)
    {
        // The flag selects the stored form of the authentication certificate, and each routine
        // fills exactly one of AuthenticationCertificateData or AuthenticationCertificateDataPem.
        if (v9)
        {
            (TransportCertificateData,
                AuthenticationCertificateData,
                RequestID,
                HashAlgorithm,
                Signature) = SignV9(transportCertificate, authenticationCertificate, requestID);
        }
        else
        {
            (TransportCertificateData,
                AuthenticationCertificateDataPem,
                RequestID,
                HashAlgorithm,
                Signature) =
                Sign(transportCertificate, authenticationCertificate, requestID);
        }
    }

    /// <summary>
    /// Each access parses a new certificate instance from the stored bytes, so callers get a
    /// separate object every time.
    /// </summary>
    public X509Certificate2 TransportCertificate => new X509Certificate2(TransportCertificateData);

    /// <summary>
    /// Raw bytes win when present; otherwise the PEM text written by Create is parsed, and the
    /// null-forgiving operator assumes one of the two forms was set.
    /// </summary>
    public X509Certificate2 AuthenticationCertificate => AuthenticationCertificateData != null
        ? new X509Certificate2(AuthenticationCertificateData)
        : X509Certificate2.CreateFromPem(AuthenticationCertificateDataPem!);

    public static ServerCertificates CreateV9(X509Certificate2 transportCertificate, PublicKeyCertificate authenticationCertificate, string requestID)
    {
        return new ServerCertificates(transportCertificate, authenticationCertificate, requestID, true);
    }

    public static ServerCertificates Create(X509Certificate2 transportCertificate, PublicKeyCertificate authenticationCertificate, string requestID)
    {
        return new ServerCertificates(transportCertificate, authenticationCertificate, requestID, false);
    }

    /// <summary>
    /// A plain concatenation with no separators or length prefixes, in a fixed order: 3 transport
    /// bytes, 2 certificate bytes and "ab" give a 7-byte sequence.
    /// </summary>
    private static byte[] Combine(byte[] transportCertificate, byte[] authenticationCertificate, string requestID) => transportCertificate
        .Concat(authenticationCertificate)
        .Concat(System.Text.Encoding.UTF8.GetBytes(requestID))
        .ToArray();

    /// <summary>
    /// The tuple order must match the constructor's deconstruction, because each element is
    /// assigned to the field in the same position.
    /// </summary>
    private static (byte[] TransportCertificate, byte[] AuthenticationCertificateData, string RequestID, string HashAlgorithm, byte[] Signature) SignV9(X509Certificate2 transportCertificate,
        PublicKeyCertificate authenticationCertificate, string requestID)
    {
        var hashAlgorithm = "SHA512";
        var signatureAlgorithm = authenticationCertificate.Signature;
        // The hash object is created by name and disposed once the signature has been produced.
        using (var hasher = System.Security.Cryptography.HashAlgorithm.Create(hashAlgorithm)!)
        {
            var certificateData = authenticationCertificate.GetCert();
            var signature = signatureAlgorithm.SignData(Combine(transportCertificate.RawData, certificateData, requestID), hasher, hashAlgorithm);
            return (transportCertificate.RawData, certificateData, requestID, hashAlgorithm, signature);
        }
    }

    private static (byte[] TransportCertificate, string? AuthenticationCertificateDataPem, string RequestID, string HashAlgorithm, byte[] Signature) Sign(X509Certificate2 transportCertificate,
        PublicKeyCertificate authenticationCertificate, string requestID)
    {
        var hashAlgorithm = "SHA512";
        var signatureAlgorithm = authenticationCertificate.Signature;
        using (var hasher = System.Security.Cryptography.HashAlgorithm.Create(hashAlgorithm)!)
        {
            // The PEM text is stored in the bundle, and its UTF-8 bytes are what gets signed.
            var certificateData = authenticationCertificate.ToPem(false, null);
            var signature = signatureAlgorithm.SignData(Combine(transportCertificate.RawData, System.Text.Encoding.UTF8.GetBytes(certificateData), requestID), hasher, hashAlgorithm);
            return (transportCertificate.RawData, certificateData, requestID, hashAlgorithm, signature);
        }
    }

    public bool CheckSignature(string requestID, X509Certificate2 transportCertificate)
    {
        // An exact ordinal match is needed, so a bundle answers only the request it was made for.
        if (requestID != RequestID)
            return false; // bad request

        // X509Certificate.Equals compares issuer name and serial number, and a null certificate is
        // rejected before that comparison.
        if (transportCertificate == null || !transportCertificate.Equals(TransportCertificate))
            return false; // we've been challenged by an imposter; not dangerous, but suspect

        // The verifier is built from the authentication certificate carried in this bundle, so the
        // check uses that certificate's public key.
        var signatureAlgorithm = SignatureAlgorithm.Create(AuthenticationCertificate);
        // The hash algorithm is named by the serialized HashAlgorithm field, which the signing
        // routines set to "SHA512".
        using (var hashAlgorithm = System.Security.Cryptography.HashAlgorithm.Create(HashAlgorithm)!)
        {
            // The branch mirrors the two signing routines: raw certificate bytes for the V9 form,
            // and the PEM text turned into bytes for the other form.
            if (AuthenticationCertificateData != null)
                return signatureAlgorithm.VerifyData(Signature, Combine(TransportCertificateData, AuthenticationCertificateData, RequestID), hashAlgorithm, HashAlgorithm);
            else
                return signatureAlgorithm.VerifyData(Signature, Combine(TransportCertificateData,
                    System.Text.Encoding.ASCII.GetBytes(AuthenticationCertificateDataPem!), RequestID), hashAlgorithm, HashAlgorithm);
        }
    }
}

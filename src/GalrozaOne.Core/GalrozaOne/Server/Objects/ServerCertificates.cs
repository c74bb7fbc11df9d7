/*
 * Packages a transport certificate, an authentication certificate and a request ID into a
 * serializable record signed with the authentication certificate's key, and later checks that
 * signature. Both factory methods run the private constructor, which differs only in how the
 * authentication certificate is stored: Create keeps it as PEM text and CreateV9 as binary bytes.
 * Either way the signed payload is the transport certificate's raw bytes, then the stored
 * authentication form, then the UTF-8 request ID, hashed with SHA512. CheckSignature rebuilds that
 * payload from the stored fields, picking the binary or PEM form by whether the binary field is
 * set.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using GalrozaOne.Core.Security.Certificates;
using GalrozaOne.IO.Factory;
using GalrozaOne.Security.Cryptography.Certificate;
using GalrozaOne.Security.Cryptography.Signature;
using System.Linq;
using System.Text;

namespace GalrozaOne.Server.Objects
{
    [DataContract(Name = "ServerCertificates")]
    public record ServerCertificates
    {
        [DataMember(Name = "TransportCertificate")]
        public ReadOnlyMemory<byte> TransportCertificateData { get; init; }
        /// <summary>
        /// Builds a new X509Certificate2 from the stored bytes on every access, so each caller gets
        /// a distinct instance.
        /// </summary>
        public X509Certificate2 TransportCertificate => new X509Certificate2(TransportCertificateData.Span);

        /// <summary>
        /// Gets the authentication certificate.
        /// </summary>
        [DataMember(Name = "AuthenticationCertificate", EmitDefaultValue = false)]
        public ReadOnlyMemory<byte>? AuthenticationCertificateData { get; init; }
        /// <summary>
        /// Gets the authentication certificate.
        /// </summary>
        /// <remarks>
        /// PEM data
        /// </remarks>
        [DataMember(Name = "AuthenticationCertificatePem", EmitDefaultValue = false)]
        public string? AuthenticationCertificateDataPem { get; init; }
        /// <summary>
        /// Prefers the binary form; only when AuthenticationCertificateData is null is the PEM text
        /// parsed instead.
        /// </summary>
        public X509Certificate2 AuthenticationCertificate => AuthenticationCertificateData != null ? new X509Certificate2(AuthenticationCertificateData.Value.Span) : X509Certificate2.CreateFromPem(AuthenticationCertificateDataPem!);

        [DataMember(Name = "RequestID")]
        public string RequestID { get; init; }
        [DataMember(Name = "HashAlgorithm")]
        public string HashAlgorithm { get; init; }
        /// <summary>
        /// Covers the bytes that Concat assembles, so verification must rebuild them in the same
        /// order and use the hash named in HashAlgorithm.
        /// </summary>
        [DataMember(Name = "Signature")]
        [Description("(TransportCertificate||AuthenticationCertificate||RequestID)×AuthenticationCertificate")]
        public byte[] Signature { get; init; }

        /// <summary>
        /// Stores the authentication certificate as binary, so CheckSignature later takes its
        /// binary branch.
        /// </summary>
        public static ServerCertificates CreateV9(X509Certificate2 transportCertificate, PublicKeyCertificate
                authenticationCertificate, string requestID) =>
            new ServerCertificates(transportCertificate, authenticationCertificate, requestID, true);

        /// <summary>
        /// Stores the authentication certificate as PEM text and leaves
        /// AuthenticationCertificateData null, which is how CheckSignature tells the two forms
        /// apart.
        /// </summary>
        public static ServerCertificates Create(X509Certificate2 transportCertificate, PublicKeyCertificate
                authenticationCertificate, string requestID) =>
            new ServerCertificates(transportCertificate, authenticationCertificate, requestID, false);

        /// <summary>
        /// Joins the parts with no separators or length prefixes: a 3-byte transport certificate, 2
        /// authentication bytes and request ID "ab" give a 7-byte payload.
        /// </summary>
        private static ReadOnlyMemory<byte> Concat(ReadOnlySpan<byte> first, ReadOnlySpan<byte> second, string requestID) => first.ToArray().Concat(second.ToArray()).Concat(Encoding.UTF8.GetBytes(requestID)).ToArray();

        private ServerCertificates(X509Certificate2 transportCertificate, PublicKeyCertificate authenticationCertificate, string requestID, bool v9)
        {
            if (v9)
            {
                var (transportBinary, authenticationBinary, _, hashAlgorithmV9, signatureV9) = GetBytesV9();
                TransportCertificateData = transportBinary;
                AuthenticationCertificateData = authenticationBinary;
                RequestID = requestID;
                HashAlgorithm = hashAlgorithmV9;
                Signature = signatureV9;
            }
            else
            {
                var (transportBinary, authenticationPem, _, hashAlgorithm, signature) = GetBytes();
                TransportCertificateData = transportBinary;
                AuthenticationCertificateDataPem = authenticationPem;
                RequestID = requestID;
                HashAlgorithm = hashAlgorithm;
                Signature = signature;
            }


            (byte[] transportBinary, byte[] authenticationBinary, string requestID, string hashAlgorithm, byte[] signature) GetBytesV9()
            {
                const string hashAlgorithm = "SHA512";
                // The hash object is disposed when the local function returns, after SignData has
                // used it.
                using var hash = HashFactory.Create(hashAlgorithm);
                var authenticationBinary = authenticationCertificate.GetCert();
                var signatureAlgorithm = authenticationCertificate.Signature;
                var dataToSign = Concat(transportCertificate.RawData, authenticationBinary, requestID);
                var signature = signatureAlgorithm.SignData(dataToSign.ToArray(), hash, hashAlgorithm);
                return (transportCertificate.RawData, authenticationBinary, requestID, hashAlgorithm, signature);
            }

            (byte[] transportBinary, string authenticationPem, string requestID, string hashAlgorithm, byte[] signature) GetBytes()
            {
                const string hashAlgorithm = "SHA512";
                using var hash = HashFactory.Create(hashAlgorithm);
                var authenticationPem = authenticationCertificate.ToPem();
                var signatureAlgorithm = authenticationCertificate.Signature;
                // The PEM text is signed as its encoded bytes, so the stored PEM string must
                // reproduce exactly those bytes for verification to succeed.
                var dataToSign = Concat(transportCertificate.RawData, Encoding.UTF8.GetBytes(authenticationPem), requestID);
                var signature = signatureAlgorithm.SignData(dataToSign.ToArray(), hash, hashAlgorithm);
                return (transportCertificate.RawData, authenticationPem, requestID, hashAlgorithm, signature);
            }
        }

        /// <summary>
        /// Check signature consistency
        /// </summary>
        /// <param name="requestID"></param>
        /// <param name="transportCertificate"></param>
        /// <returns></returns>
        public bool CheckSignature(string requestID, X509Certificate2? transportCertificate)
        {
            // Rejects a mismatched request ID, or a missing or different transport certificate,
            // before any cryptographic work; X509Certificate2 equality compares issuer and serial
            // number.
            if (requestID != RequestID)
                return false;
            if (transportCertificate == null || !transportCertificate.Equals(TransportCertificate))
                return false;
            // The verifying key comes from the authentication certificate carried in this record,
            // in whichever form it was stored.
            var signatureAlgorithm = SignatureAlgorithm.Create(AuthenticationCertificate);
            // Uses the stored algorithm name rather than a fixed one, so verification hashes the
            // same way the creator recorded.
            using var hash = HashFactory.Create(HashAlgorithm);
            // A non-null binary field marks a record built by CreateV9; otherwise the PEM string
            // is expected to be present.
            if (AuthenticationCertificateData != null)
            {
                var dataToSign = Concat(
                    TransportCertificateData.Span, 
                    AuthenticationCertificateData.Value.Span,
                    RequestID);
                return signatureAlgorithm.VerifyData(Signature, dataToSign.ToArray(), hash, HashAlgorithm);
            } 
            else
            {
                var dataToSign = Concat(
                    TransportCertificateData.Span,
                    Encoding.ASCII.GetBytes(AuthenticationCertificateDataPem!),
                    RequestID);
                return signatureAlgorithm.VerifyData(Signature, dataToSign.ToArray(), hash, HashAlgorithm);
            }
        }
    }
}

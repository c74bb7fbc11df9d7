/*
 * Declares the certificate services callers depend on: issuing a certificate from an issuer around
 * a supplied RSA key, writing and reading certificates and keys as PFX, plain certificate or PVK
 * streams, checking whether a certificate chains to a root, and loading certificates and keys from
 * an assembly.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace GalrozaOne.Security.Certificates
{
    public interface ICertificateProvider
    {
        /// <summary>
        /// Email, DNS, URL and extension arguments are optional and default to null, and keySize
        /// defaults to 4096.
        /// </summary>
        FullX509Certificate CreateCertificate(string subject, CertificatePurpose purpose, CertificateUsage usage, FullX509Certificate issuer, RSACryptoServiceProvider subjectKey, string[] emails = null, string[] dns = null, string[] urls = null, IEnumerable<CertificateExtension> extensions = null, int keySize = 4096);
        void WritePfx(FullX509Certificate certificate, System.Security.SecureString password, System.IO.Stream output);
        void WriteCert(X509Certificate certificate, System.IO.Stream output, bool asBase64 = false);
        void WritePvk(FullX509Certificate certificate, System.Security.SecureString password, System.IO.Stream output);
        FullX509Certificate ReadPfx(System.Security.SecureString password, System.IO.Stream input);
        X509Certificate2 ReadCert(System.IO.Stream input);
        RSACryptoServiceProvider ReadPvk(System.Security.SecureString password, System.IO.Stream input);
        /// <summary>
        /// The intermediates are a params array, so zero or more may follow the root.
        /// </summary>
        bool IsIssuedFrom(X509Certificate certificateToCheck, X509Certificate rootCertificate, params X509Certificate[] intermediateCertificates);
        void FillStore(CertificateStore certificateStore, Assembly assembly);
        FullX509Certificate LoadPvk(X509Certificate2 certificate, System.Security.SecureString password, Assembly assembly);
    }
}

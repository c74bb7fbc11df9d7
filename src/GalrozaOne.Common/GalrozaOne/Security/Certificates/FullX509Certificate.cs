/*
 * Pairs an X.509 certificate with an RSA private key and holds both read-only. The constructor
 * rejects the pair with a CryptographicException unless the key matches the certificate's public
 * key, so every instance holds a matching pair.
 */
using System.Security.Cryptography.X509Certificates;
using GalrozaOne.Security.Cryptography;

namespace GalrozaOne.Security.Certificates;

public class FullX509Certificate
{
    private readonly X509Certificate2 _certificate;
    private readonly System.Security.Cryptography.RSACryptoServiceProvider _privateKey;

    public FullX509Certificate(X509Certificate2 certificate, System.Security.Cryptography.RSACryptoServiceProvider privateKey)
    {
        if (!X509CertificateUtility.PublicKey(certificate).PublicKeyMatches(privateKey))
            throw new System.Security.Cryptography.CryptographicException("Private key must match certificate");

        _certificate = certificate;
        _privateKey = privateKey;
    }

    public X509Certificate2 Certificate => _certificate;

    public System.Security.Cryptography.RSACryptoServiceProvider PrivateKey => _privateKey;

    /// <summary>
    /// Supports tuple syntax such as var (cert, key) = full, handing out the same objects the two
    /// properties return.
    /// </summary>
    public void Deconstruct(out X509Certificate2 certificate, out System.Security.Cryptography.RSACryptoServiceProvider privateKey)
    {
        certificate = Certificate;
        privateKey = PrivateKey;
    }
}

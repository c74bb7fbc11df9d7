using System.Security.Cryptography;

namespace GalrozaOne.Core.Security.Keyrings;

/// <summary>
/// Reads and writes the RSA keys of the legacy keyrings (PKCS#1 DER bytes).
/// </summary>
public static class RSASerializer
{
    public static byte[] SerializePublicKey(RSA publicKey) => publicKey.ExportRSAPublicKey();

    public static RSA DeserializePublicKey(byte[] publicKey)
    {
        var rsa = RSA.Create();
        rsa.ImportRSAPublicKey(publicKey, out _);
        return rsa;
    }

    public static byte[] SerializePrivateKey(RSA privateKey) => privateKey.ExportRSAPrivateKey();

    public static RSA DeserializePrivateKey(byte[] privateKey)
    {
        var rsa = RSA.Create();
        rsa.ImportRSAPrivateKey(privateKey, out _);
        return rsa;
    }
}

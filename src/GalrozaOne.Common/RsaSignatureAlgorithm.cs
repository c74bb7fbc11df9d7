using System.Security.Cryptography;
using GalrozaOne.Security.Cryptography;
using GalrozaOne.Security.Cryptography.Signature;

/// <summary>
/// RSA signature algorithm.
/// </summary>
internal sealed class RsaSignatureAlgorithm : SignatureAlgorithm
{
    private readonly RSA _rsa;

    /// <summary>
    /// The RSA instance is held, not copied; signing needs its private key, which CanSign reports.
    /// </summary>
    public RsaSignatureAlgorithm(RSA rsa)
    {
        _rsa = rsa;
    }

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>The name.</value>
    public override string Name => "RSA";

    /// <summary>
    /// Gets the size of the key.
    /// </summary>
    /// <value>The size of the key.</value>
    public override int KeySize => _rsa.KeySize;

    /// <summary>
    /// Gets a value indicating whether this instance can sign.
    /// </summary>
    /// <value><c>true</c> if this instance can sign; otherwise, <c>false</c>.</value>
    public override bool CanSign => RSAUtility.HasPrivateKey(_rsa);

    /// <summary>
    /// Converts to hash algorithm name.
    /// </summary>
    /// <param name="hashAlgorithmName">Name of the hash algorithm.</param>
    /// <returns>Hash algorithm name.</returns>
    private static HashAlgorithmName ToHashAlgorithmName(string hashAlgorithmName)
    {
        // Known names map to the framework constants; any other name is passed through unchanged
        // and left for RSA to accept or reject.
        return hashAlgorithmName switch
        {
            "MD5" => HashAlgorithmName.MD5,
            "SHA1" => HashAlgorithmName.SHA1,
            "SHA256" => HashAlgorithmName.SHA256,
            "SHA512" => HashAlgorithmName.SHA512,
            _ => new HashAlgorithmName(hashAlgorithmName),
        };
    }

    /// <summary>
    /// Signs the hash.
    /// </summary>
    /// <param name="hash">The hash.</param>
    /// <param name="hashAlgorithmName">Name of the hash algorithm.</param>
    /// <returns>Hash signature.</returns>
    public override byte[] SignHash(byte[] hash, string hashAlgorithmName)
    {
        // PKCS#1 v1.5 padding is fixed here and in VerifyHash, so signatures made with another
        // padding never verify.
        return _rsa.SignHash(hash, ToHashAlgorithmName(hashAlgorithmName), RSASignaturePadding.Pkcs1);
    }

    /// <summary>
    /// Verifies the hash.
    /// </summary>
    /// <param name="hash">The hash.</param>
    /// <param name="signature">The signature.</param>
    /// <param name="hashAlgorithmName">Name of the hash algorithm.</param>
    /// <returns>
    ///   <c>true</c> if signature matches the hash.
    /// </returns>
    public override bool VerifyHash(byte[] hash, byte[] signature, string hashAlgorithmName)
    {
        // The framework takes the signature argument after the hash argument, the reverse of this
        // method's parameter order.
        return _rsa.VerifyHash(signature, hash, ToHashAlgorithmName(hashAlgorithmName), RSASignaturePadding.Pkcs1);
    }
}

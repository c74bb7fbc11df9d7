using System;
using System.Security.Cryptography;
using GalrozaOne.Security.Cryptography;
using GalrozaOne.Security.Cryptography.Asymmetric;
using GalrozaOne.Utility;

/// <summary>
/// RSA public key algorithm.
/// </summary>
internal sealed class RsaPublicKeyAlgorithm : PublicKeyAlgorithm
{
    private readonly RSA _rsa;

    /// <summary>
    /// The RSA instance is shared with callers through GetRsa, so changes to it or disposing it
    /// affect this object.
    /// </summary>
    public RsaPublicKeyAlgorithm(RSA rsa)
    {
        _rsa = rsa;
    }

    /// <summary>
    /// Gets the underlying RSA instance.
    /// </summary>
    /// <returns>The RSA instance.</returns>
    public RSA GetRsa()
    {
        return _rsa;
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
    public override int KeySize => GetRsa().KeySize;

    /// <summary>
    /// Gets a value indicating whether this instance has private key.
    /// </summary>
    /// <value><c>true</c> if this instance has private key; otherwise, <c>false</c>.</value>
    public override bool HasPrivateKey => RSAUtility.HasPrivateKey(GetRsa());

    /// <summary>
    /// Encrypts the specified data.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <returns>Encrypted data.</returns>
    public override byte[] Encrypt(ReadOnlySpan<byte> data)
    {
        // OAEP padding must match in Encrypt and Decrypt, or decryption of stored data fails.
        return RSAUtility.Encrypt(GetRsa(), data.ToArray(), RSAPadding.OAEP);
    }

    /// <summary>
    /// Decrypts the specified data.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <returns>Decrypted data.</returns>
    public override byte[] Decrypt(ReadOnlySpan<byte> data)
    {
        return RSAUtility.Decrypt(GetRsa(), data.ToArray(), RSAPadding.OAEP);
    }

    /// <summary>
    /// Converts to literal parameter.
    /// </summary>
    /// <returns>Literal parameter.</returns>
    public override string ToLiteralParameter()
    {
        return RSAUtility.ToPKCS1(GetRsa(), default(bool?));
    }

    /// <summary>
    /// Equality compares only public key material, so a key pair and its public-only copy are
    /// equal.
    /// </summary>
    private bool Equals(RsaPublicKeyAlgorithm? other)
    {
        if (other is null)
            return false;
        return RSAExtensions.PublicKeyMatches(GetRsa(), other.GetRsa());
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
    public override bool Equals(object? obj)
    {
        return Equals(obj as RsaPublicKeyAlgorithm);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>A hash code for this instance.</returns>
    public override int GetHashCode()
    {
        // Hashing leaves out HasPrivateKey as Equals does, so a key pair and its public-only copy
        // give the same hash code.
        return ObjectExtensions.GetSafeHashCode(GetRsa().KeyExchangeAlgorithm)
            ^ GetRsa().KeySize
            ;
    }
}

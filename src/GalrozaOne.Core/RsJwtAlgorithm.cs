/*
 * Adapts a SignatureAlgorithm to the JWT library's algorithm interface. It signs and verifies
 * token bytes through that algorithm, using SHA-512 for both, and builds the header name from the
 * key size.
 */
using System;
using JWT.Algorithms;
// ReSharper disable InconsistentNaming
using System.Security.Cryptography;
using GalrozaOne.Security.Cryptography.Signature;

#pragma warning disable CS1591
internal sealed class RsJwtAlgorithm(SignatureAlgorithm signatureAlgorithm) : IJwtAlgorithm, IAsymmetricAlgorithm
{
    public byte[] Sign(byte[] key, byte[] bytesToSign)
    {
        // A new SHA512 instance is created per call and disposed at the end, so concurrent calls
        // share no hash state.
        using var hashAlgorithm = SHA512.Create();
        return signatureAlgorithm.SignData(bytesToSign, hashAlgorithm);
    }

    public bool Verify(byte[] bytesToSign, byte[] signature)
    {
        using var hashAlgorithm = SHA512.Create();
        return signatureAlgorithm.VerifyData(signature, bytesToSign, hashAlgorithm);
    }

    /// <summary>
    /// For an RSA algorithm with KeySize 2048 this gives "RS2048"; any other algorithm name makes
    /// reading Name throw.
    /// </summary>
    public string Name => signatureAlgorithm.Name == "RSA"
        ? $"RS{signatureAlgorithm.KeySize}"
        : throw new InvalidOperationException("Unknown algorithm " + signatureAlgorithm.Name);

    HashAlgorithmName IJwtAlgorithm.HashAlgorithmName => HashAlgorithmName.SHA512;
}

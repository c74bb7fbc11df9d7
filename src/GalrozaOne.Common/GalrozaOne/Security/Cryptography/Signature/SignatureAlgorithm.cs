namespace GalrozaOne.Security.Cryptography.Signature;

using GalrozaOne.Security.Certificates;
using System;
using GalrozaOne.Utility;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// SignatureAlgorithm class
/// </summary>
public abstract class SignatureAlgorithm
{
	/// <summary>
	/// Gets the name of the algorithm e.g. "RSA" or "ECDsa"
	/// </summary>
	public abstract string Name { get; }

	/// <summary>
	/// Gets the size of the key.
	/// </summary>
	/// <value>
	/// The size of the key.
	/// </value>
	public abstract int KeySize { get; }

	/// <summary>
	/// Determines whether this algorithm can be used to sign.
	/// </summary>
	/// <returns>
	///   <c>true</c> if this instance can sign; otherwise, <c>false</c>.
	/// </returns>
	public abstract bool CanSign { get; }

	/// <summary>
	/// Signs the given hash.
	/// </summary>
	/// <param name="hash">The hash.</param>
	/// <param name="hashName">Name of the hash.</param>
	/// <returns>signature</returns>
	public abstract byte[] SignHash(byte[] hash, string hashName);

	/// <summary>
	/// Verifies a hash validity
	/// </summary>
	/// <param name="signature">The signature.</param>
	/// <param name="hash">The hash.</param>
	/// <param name="hashName">Name of the hash.</param>
	/// <returns></returns>
	public abstract bool VerifyHash(byte[] signature, byte[] hash, string hashName);

	/// <summary>
	/// Creates the specified RSA.
	/// </summary>
	/// <param name="rsa">The RSA.</param>
	/// <returns>Signature algorithm</returns>
	public static SignatureAlgorithm Create(RSA rsa) => new RsaSignatureAlgorithm(rsa);

	/// <summary>
	/// Creates the specified certificate.
	/// </summary>
	/// <param name="x509Certificate">The X509 certificate.</param>
	/// <returns>Signature algorithm</returns>
	public static SignatureAlgorithm Create(X509Certificate2 x509Certificate) => Create(X509CertificateUtility.PrivateKey(x509Certificate) ?? X509CertificateUtility.PublicKey(x509Certificate));

	/// <summary>
	/// Creates the specified RSA.
	/// </summary>
	/// <param name="rsa">The RSA.</param>
	/// <returns>Signature algorithm</returns>
	public static implicit operator SignatureAlgorithm (RSA rsa) => Create(rsa);

	/// <summary>
	/// Performs an implicit conversion from <see cref="X509Certificate2"/> to <see cref="SignatureAlgorithm"/>.
	/// </summary>
	/// <param name="x509Certificate">The x509 certificate.</param>
	/// <returns>
	/// The result of the conversion.
	/// </returns>
	public static implicit operator SignatureAlgorithm (X509Certificate2 x509Certificate) => Create(x509Certificate);

	/// <summary>
	/// Computes hash, then signs it
	/// </summary>
	/// <param name="data">The data.</param>
	/// <param name="hashAlgorithm">The hash algorithm.</param>
	/// <param name="hashName">Name of the hash.</param>
	/// <returns>signature</returns>
	public virtual byte[] SignData(byte[] data, HashAlgorithm hashAlgorithm, string hashName = null)
	{
		// The hash is computed here, so the signer only sees the digest; the name passed on must
		// match the algorithm used, or verification elsewhere fails.
		var hash = hashAlgorithm.ComputeHash(data);
		// An explicit hashName wins; only when it is null is the name derived from the hash
		// object's type.
		return SignHash(hash, hashName ?? GetHashName(hashAlgorithm));
	}

	/// <summary>
	/// Verifies the data.
	/// </summary>
	/// <param name="signature">The signature.</param>
	/// <param name="data">The data.</param>
	/// <param name="hashAlgorithm">The hash algorithm.</param>
	/// <param name="hashName">Name of the hash.</param>
	/// <returns>result</returns>
	public virtual bool VerifyData(byte[] signature, byte[] data, HashAlgorithm hashAlgorithm, string hashName = null)
	{
		// Hashing mirrors SignData, so the same algorithm and name must be given on both sides for
		// a signature to verify.
		var hash = hashAlgorithm.ComputeHash(data);
		return VerifyHash(signature, hash, hashName ?? GetHashName(hashAlgorithm));
	}

	/// <summary>
	/// Gets the name of the hash.
	/// </summary>
	/// <param name="hashAlgorithm">The hash algorithm.</param>
	/// <returns></returns>
	protected virtual string GetHashName(HashAlgorithm hashAlgorithm)
	{
		// The runtime type name is used, not the declared one, so a derived or platform-specific
		// hash class yields its own name.
		var hashAlgorithmType = hashAlgorithm.GetType();
		// Factory-created hashes such as SHA256.Create() can return a nested class named
		// "Implementation"; its declaring type (e.g. SHA256) carries the real name, so the lookup
		// moves up one level.
		if (hashAlgorithmType.Name == "Implementation")
			return GetHashName(hashAlgorithmType.ReflectedType!);
		// Suffixes are stripped in a fixed order, e.g. "SHA1CryptoServiceProvider" becomes "SHA1"
		// and "SHA256Managed" becomes "SHA256".
		return GetHashName(hashAlgorithmType);
	}

	/// <summary>
	/// Gets the name of the hash.
	/// </summary>
	/// <param name="hashAlgorithmType">Type of the hash algorithm.</param>
	/// <returns></returns>
	private static string GetHashName(Type hashAlgorithmType) => hashAlgorithmType.Name.TrimEnd("CryptoServiceProvider", StringComparison.Ordinal).TrimEnd("Managed", StringComparison.Ordinal).TrimEnd("Cng", StringComparison.Ordinal);
}

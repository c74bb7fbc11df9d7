namespace GalrozaOne.Security.Cryptography.Asymmetric;

using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using GalrozaOne.Utility;

/// <summary>
/// Public key (asymmetric) encryption algorithm, holding a public key and optionally its private key.
/// </summary>
public abstract class PublicKeyAlgorithm : ILiteralParameter
{
	/// <summary>
	/// Gets the name.
	/// </summary>
	public abstract string Name { get; }

	/// <summary>
	/// Gets the size of the key.
	/// </summary>
	public abstract int KeySize { get; }

	/// <summary>
	/// Gets a value indicating whether this instance has private key.
	/// </summary>
	public abstract bool HasPrivateKey { get; }

	/// <summary>
	/// Encrypts the specified data with the public key.
	/// </summary>
	public abstract byte[] Encrypt(ReadOnlySpan<byte> data);

	/// <summary>
	/// Decrypts the specified data with the private key.
	/// </summary>
	public abstract byte[] Decrypt(ReadOnlySpan<byte> data);

	/// <summary>
	/// Converts to literal parameter.
	/// </summary>
	public abstract string ToLiteralParameter();

	/// <summary>
	/// Creates the algorithm from the specified RSA key.
	/// </summary>
	public static PublicKeyAlgorithm Create(RSA rsa) => new RsaPublicKeyAlgorithm(rsa);

	/// <summary>
	/// Creates the algorithm from the specified certificate (private key when it has one).
	/// </summary>
	public static PublicKeyAlgorithm Create(X509Certificate2 x509Certificate) => new CertificateExportedKeyAlgorithm(x509Certificate);

	public static implicit operator PublicKeyAlgorithm(RSA rsa) => Create(rsa);

	public static implicit operator PublicKeyAlgorithm(X509Certificate2 x509Certificate) => Create(x509Certificate);
}

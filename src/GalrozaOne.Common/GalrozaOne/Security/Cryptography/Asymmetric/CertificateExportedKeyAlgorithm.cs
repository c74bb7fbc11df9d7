namespace GalrozaOne.Security.Cryptography.Asymmetric;

using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using GalrozaOne.Security.Certificates;

/// <summary>
/// Public key algorithm using the RSA key exported from a certificate (private key when present).
/// </summary>
public sealed class CertificateExportedKeyAlgorithm : PublicKeyAlgorithm
{
	private readonly RsaPublicKeyAlgorithm _rsaAlgorithm;

	/// <summary>
	/// Initializes a new instance of the <see cref="CertificateExportedKeyAlgorithm"/> class.
	/// </summary>
	/// <param name="certificate">The certificate.</param>
	public CertificateExportedKeyAlgorithm(X509Certificate2 certificate)
	{
		Certificate = certificate;
		_rsaAlgorithm = new RsaPublicKeyAlgorithm(X509CertificateUtility.PrivateKey(certificate) ?? X509CertificateUtility.PublicKey(certificate));
	}

	/// <summary>
	/// Gets the certificate.
	/// </summary>
	public X509Certificate2 Certificate { get; }

	/// <summary>
	/// Gets the exported RSA key.
	/// </summary>
	public RSA GetRSA() => _rsaAlgorithm.GetRsa();

	public override string Name => _rsaAlgorithm.Name;

	public override int KeySize => _rsaAlgorithm.KeySize;

	public override bool HasPrivateKey => _rsaAlgorithm.HasPrivateKey;

	public override byte[] Encrypt(ReadOnlySpan<byte> data) => _rsaAlgorithm.Encrypt(data);

	public override byte[] Decrypt(ReadOnlySpan<byte> data) => _rsaAlgorithm.Decrypt(data);

	public override string ToLiteralParameter() => _rsaAlgorithm.ToLiteralParameter();

	public override bool Equals(object? obj) => obj is CertificateExportedKeyAlgorithm other && _rsaAlgorithm.Equals(other._rsaAlgorithm);

	public override int GetHashCode() => _rsaAlgorithm.GetHashCode();
}

namespace GalrozaOne.Security.Cryptography.Asymmetric;

using System;
using GalrozaOne.Security.Cryptography.Signature;

/// <summary>
/// Signatures with the key of a public key algorithm
/// </summary>
public static class PublicKeyAlgorithmExtensions
{
	/// <summary>
	/// Gets the signature algorithm on the same key (verifies with the public key, signs when the private key is there).
	/// </summary>
	public static SignatureAlgorithm AsSignatureAlgorithm(this PublicKeyAlgorithm publicKeyAlgorithm) => publicKeyAlgorithm switch
	{
		RsaPublicKeyAlgorithm rsaPublicKeyAlgorithm => SignatureAlgorithm.Create(rsaPublicKeyAlgorithm.GetRsa()),
		CertificateExportedKeyAlgorithm certificateAlgorithm => SignatureAlgorithm.Create(certificateAlgorithm.GetRSA()),
		_ => throw new NotSupportedException($"No signature with {publicKeyAlgorithm.Name} keys"),
	};
}

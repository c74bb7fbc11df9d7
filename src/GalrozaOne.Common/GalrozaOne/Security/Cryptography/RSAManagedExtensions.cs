using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using GalrozaOne.Security.Certificates;

namespace GalrozaOne.Security.Cryptography;

/// <summary>
/// Extensions to use <see cref="RSAManaged"/>.
/// </summary>
public static class RSAManagedExtensions
{
	/// <summary>
	/// Gets the <see cref="RSAManaged"/> for the key (the key itself if it is one already).
	/// </summary>
	public static RSAManaged ToRSAManaged(this RSA rsa) => rsa as RSAManaged ?? new RSAManaged(rsa);

	/// <summary>
	/// Gets the length in bits of the hash used by the OAEP padding (SHA-1).
	/// </summary>
	public static int GetHashLength(this RSA rsa) => 160;

	/// <summary>
	/// Gets the maximum message length of a GALROZA1 packet: key length minus the zero byte, the hash and the 2 length bytes.
	/// </summary>
	public static int GetGalroza1PaddingLength(this RSA rsa, HashAlgorithm hashAlgorithm) => rsa.KeySize / 8 - 3 - hashAlgorithm.HashSize / 8;

	/// <summary>
	/// Decrypts, with the certificate public key, data that was encrypted with its private key.
	/// </summary>
	public static byte[] DecryptWithPublicKey(this X509Certificate2 certificate, byte[] data, RSAPadding padding = RSAPadding.OAEP)
		=> X509CertificateUtility.PublicKey(certificate).ToRSAManaged().DecryptWithPublicKey(data, padding);
}

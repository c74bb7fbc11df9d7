using System;
using System.Security.Cryptography;

namespace GalrozaOne.Security.Cryptography;

/// <summary>
/// The same key with public and private exponents swapped: encrypting uses the private exponent and decrypting the public one
/// (data encrypted with a private key is decrypted with its public key).
/// </summary>
internal sealed class SwappedKeysRSA : RSAManaged
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SwappedKeysRSA"/> class.
	/// </summary>
	/// <param name="rsa">The key to swap.</param>
	public SwappedKeysRSA(RSAManaged rsa)
		: base(rsa)
	{
		RSAParameters parameters;
		try
		{
			parameters = rsa.ExportParameters(true);
		}
		catch (CryptographicException)
		{
			parameters = rsa.ExportParameters(false);
		}
		ImportParameters(new RSAParameters
		{
			Modulus = parameters.Modulus,
			// without private key, there is no exponent to encrypt with (0 means "no key")
			Exponent = parameters.D ?? Array.Empty<byte>(),
			D = parameters.Exponent,
			P = Array.Empty<byte>(),
			Q = Array.Empty<byte>(),
			DP = Array.Empty<byte>(),
			DQ = Array.Empty<byte>(),
			InverseQ = Array.Empty<byte>(),
		});
	}
}

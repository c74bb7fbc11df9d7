namespace GalrozaOne.Security.Cryptography;

using System.Security.Cryptography;

/// <summary>
/// RSA extensions.
/// </summary>
public static class RSAExtensions
{
	/// <summary>
	/// Tells whether both keys have the same public part (modulus and exponent).
	/// </summary>
	public static bool PublicKeyMatches(this RSA rsa, RSA other)
	{
		if (ReferenceEquals(rsa, other))
			return true;
		var a = rsa.ExportParameters(false);
		var b = other.ExportParameters(false);
		return a.Modulus.AsSpan().SequenceEqual(b.Modulus) && a.Exponent.AsSpan().SequenceEqual(b.Exponent);
	}
}

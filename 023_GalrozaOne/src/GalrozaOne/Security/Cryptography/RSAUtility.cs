namespace GalrozaOne.Security.Cryptography;

using System;
using System.Collections.Generic;
using System.Security.Cryptography;

/// <summary>
/// RSA helpers: key creation, packet encryption and decryption, export.
/// </summary>
public static class RSAUtility
{
	/// <summary>
	/// Creates a new RSA key of the given size.
	/// </summary>
	public static RSA Create(int keySize) => RSA.Create(keySize);

	private static RSAEncryptionPadding ToEncryptionPadding(RSAPadding padding) => padding switch
	{
		RSAPadding.PKCS1 => RSAEncryptionPadding.Pkcs1,
		RSAPadding.OAEP => RSAEncryptionPadding.OaepSHA1,
		_ => throw new ArgumentOutOfRangeException(nameof(padding), padding, null),
	};

	/// <summary>
	/// Maximum plain packet size for the key and padding.
	/// </summary>
	private static int GetPacketLength(RSA rsa, RSAPadding padding) => padding == RSAPadding.PKCS1
		? rsa.KeySize / 8 - 11
		: rsa.KeySize / 8 - 2 - 2 * 20;

	/// <summary>
	/// Encrypts the data with the public key; data longer than one packet is encrypted packet by packet.
	/// </summary>
	public static byte[] Encrypt(RSA rsa, byte[] data, RSAPadding padding)
		=> ExecuteInPackets(data, GetPacketLength(rsa, padding), packet => rsa.Encrypt(packet, ToEncryptionPadding(padding)));

	/// <summary>
	/// Decrypts the data with the private key (packets of the key size).
	/// </summary>
	public static byte[] Decrypt(RSA rsa, byte[] data, RSAPadding padding)
		=> ExecuteInPackets(data, rsa.KeySize / 8, packet => rsa.Decrypt(packet, ToEncryptionPadding(padding)));

	private static byte[] ExecuteInPackets(byte[] data, int packetLength, Func<byte[], byte[]> action)
	{
		var result = new List<byte>();
		for (var i = 0; i < data.Length; i += packetLength)
			result.AddRange(action(data.AsSpan(i, Math.Min(data.Length - i, packetLength)).ToArray()));
		return result.ToArray();
	}

	/// <summary>
	/// Determines whether the RSA key holds its private part.
	/// </summary>
	public static bool HasPrivateKey(RSA rsa)
	{
		try
		{
			return rsa.ExportParameters(true).D is { Length: > 0 };
		}
		catch (CryptographicException)
		{
			return false;
		}
	}

	/// <summary>
	/// Exports the key as PKCS#1 PEM; <paramref name="includePrivateKey"/> null exports the private key when there is one.
	/// </summary>
	public static string ToPKCS1(RSA rsa, bool? includePrivateKey)
	{
		var withPrivate = includePrivateKey ?? HasPrivateKey(rsa);
		return withPrivate
			? PemEncoding.WriteString("RSA PRIVATE KEY", rsa.ExportRSAPrivateKey())
			: PemEncoding.WriteString("RSA PUBLIC KEY", rsa.ExportRSAPublicKey());
	}
}

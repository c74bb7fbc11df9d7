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
	public static byte[] Encrypt(this RSA rsa, byte[] data, RSAPadding padding)
		=> padding == RSAPadding.GALROZA1
			? rsa.ToRSAManaged().Encrypt(data, padding)
			: ExecuteInPackets(data, GetPacketLength(rsa, padding), packet => rsa.Encrypt(packet, ToEncryptionPadding(padding)));

	/// <summary>
	/// Decrypts the data with the private key (packets of the key size).
	/// </summary>
	public static byte[] Decrypt(this RSA rsa, byte[] data, RSAPadding padding)
		=> padding == RSAPadding.GALROZA1
			? rsa.ToRSAManaged().Decrypt(data, padding)
			: ExecuteInPackets(data, rsa.KeySize / 8, packet => rsa.Decrypt(packet, ToEncryptionPadding(padding)));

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
	public static bool HasPrivateKey(this RSA rsa)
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
	public static string ToPKCS1(this RSA rsa, bool? includePrivateKey)
	{
		var withPrivate = includePrivateKey ?? HasPrivateKey(rsa);
		return withPrivate
			? PemEncoding.WriteString("RSA PRIVATE KEY", rsa.ExportRSAPrivateKey())
			: PemEncoding.WriteString("RSA PUBLIC KEY", rsa.ExportRSAPublicKey());
	}

	/// <summary>
	/// Encrypts one packet with GALROZA1 padding: 0x00, hash of the message, message length (2 bytes, big-endian), message, zeros up to the key length.
	/// </summary>
	public static byte[] EncryptGALROZA1(RSA rsa, HashAlgorithm hashAlgorithm, byte[] packet, int length)
	{
		var size = rsa.KeySize / 8;
		var hashLength = hashAlgorithm.HashSize / 8;
		if (length > size - 3 - hashLength)
			throw new CryptographicException("Data too big");
		var encoded = new byte[size];
		hashAlgorithm.ComputeHash(packet, 0, length).CopyTo(encoded, 1);
		encoded[1 + hashLength] = (byte)(length >> 8);
		encoded[2 + hashLength] = (byte)length;
		Array.Copy(packet, 0, encoded, 3 + hashLength, length);
		return rsa.EncryptValue(encoded);
	}

	/// <summary>
	/// Decrypts one GALROZA1 packet.
	/// </summary>
	/// <returns>The message, or null if the packet is not valid</returns>
	public static byte[]? DecryptGALROZA1(RSA rsa, HashAlgorithm hashAlgorithm, byte[] packet)
	{
		var encoded = rsa.DecryptValue(packet);
		var hashLength = hashAlgorithm.HashSize / 8;
		if (encoded.Length < 3 + hashLength || encoded[0] != 0)
			return null;
		var length = (encoded[1 + hashLength] << 8) | encoded[2 + hashLength];
		if (3 + hashLength + length > encoded.Length)
			return null;
		var message = encoded.AsSpan(3 + hashLength, length).ToArray();
		var hash = hashAlgorithm.ComputeHash(message);
		return CryptographicOperations.FixedTimeEquals(hash, encoded.AsSpan(1, hashLength)) ? message : null;
	}
}

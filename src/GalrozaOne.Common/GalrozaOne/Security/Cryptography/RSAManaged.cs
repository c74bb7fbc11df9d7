using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;
using GalrozaOne.Security.Cryptography.Asymmetric;
using GalrozaOne.Utility;
using Mono.Security.Cryptography;
using NeinMath;

namespace GalrozaOne.Security.Cryptography
{
	/// <summary>
	/// System RSA is sometimes clueless, so we make a full managed, and better working, RSA
	/// </summary>
	public class RSAManaged : RSA
	{
		/// <summary>
		/// Exponent
		/// </summary>
		private Integer e;
		/// <summary>
		/// Private exponent
		/// </summary>
		private Integer? d;
		/// <summary>
		/// Modulus
		/// </summary>
		private Integer n;
		private Integer? p;
		private Integer? q;
		private Integer? dp;
		private Integer? dq;
		private Integer? inverseQ;

		/// <summary>
		/// Initializes a new instance of the <see cref="RSAManaged"/> class.
		/// </summary>
		/// <param name="rsa">The RSA.</param>
		public RSAManaged(RSA rsa)
		{
			ImportRSAParameters(GetPublicPrivateRSAParameters(rsa));
		}

		private static RSAParameters GetPublicPrivateRSAParameters(RSA rsa)
		{
			try
			{
				// Keys that refuse private export throw CryptographicException; the public part is
				// then imported alone, d stays null, and private-key operations fail in
				// DecryptValue.
				return rsa.ExportParameters(includePrivateParameters: true);
			}
			catch (CryptographicException)
			{
				return rsa.ExportParameters(includePrivateParameters: false);
			}
		}

		public override string KeyExchangeAlgorithm
		{
			get { return "RSA-PKCS1-KeyEx"; }
		}

		public override string SignatureAlgorithm
		{
			get { return "http://www.w3.org/2000/09/xmldsig#rsa-sha1"; }
		}

		/// <summary>
		/// Decrypts a RSA packet (using private key)
		/// </summary>
		/// <param name="rgb">The RGB.</param>
		public override byte[] DecryptValue(byte[] rgb)
		{
			// Encryption and decryption are the same modular power; only the exponent differs.
			return DecryptValue(rgb, d);
		}

		/// <summary>
		/// Encrypts a RSA packet (using public key)
		/// </summary>
		/// <param name="rgb">The RGB.</param>
		public override byte[] EncryptValue(byte[] rgb)
		{
			return DecryptValue(rgb, e);
		}

		private byte[] DecryptValue(byte[] data, Integer? exponent)
		{
			// A null exponent means no private part was imported; zero is treated the same way.
			if (exponent == null || exponent == 0)
				throw new CryptographicException("No key to perform this operation");
			var size = KeySize / 8;
			// size is the modulus length in bytes, e.g. a 2048-bit key gives 256.
			if (data.Length > size)
				throw new CryptographicException("Data too big");
			var dataInteger = data.ToInteger();
			// The length check alone still lets through values larger than the modulus.
			if (dataInteger > n)
				throw new CryptographicException("Number data too big");
			var decripted = dataInteger.ModPow(exponent.Value, n);
			// The result is padded to exactly size bytes so every block has a fixed length; the
			// Decrypt* methods split their input on that length.
			var decriptedBytes = decripted.ToBytes(length: size);
			if (decriptedBytes.Length > size)
				throw new CryptographicException($"Result too big (length={decriptedBytes.Length}): {decriptedBytes.ToHexString()}");
			return decriptedBytes;
		}

		public override RSAParameters ExportParameters(bool includePrivateParameters)
		{
			var size = KeySize / 8;
			var parameters = new RSAParameters
			{
				Exponent = e.ToBytes(),
				Modulus = n.ToBytes(length: size),
			};
			if (includePrivateParameters)
			{
				if (d == null)
					throw new CryptographicException("No private key to export");
				parameters.D = d.Value.ToBytes(length: size);
				parameters.P = p?.ToBytes(length: size / 2);
				parameters.Q = q?.ToBytes(length: size / 2);
				parameters.DP = dp?.ToBytes(length: size / 2);
				parameters.DQ = dq?.ToBytes(length: size / 2);
				parameters.InverseQ = inverseQ?.ToBytes(length: size / 2);
			}
			return parameters;
		}

		public override void ImportParameters(RSAParameters parameters)
		{
			ImportRSAParameters(parameters);
		}

		private void ImportRSAParameters(RSAParameters parameters)
		{
			e = parameters.Exponent.ToInteger();
			n = parameters.Modulus.ToInteger();
			// D decides whether all private values are read; otherwise they are cleared so a
			// previous private key does not outlive a public-only import.
			if (parameters.D != null)
			{
				d = parameters.D.ToInteger();
				p = parameters.P.ToInteger();
				q = parameters.Q.ToInteger();
				dp = parameters.DP.ToInteger();
				dq = parameters.DQ.ToInteger();
				inverseQ = parameters.InverseQ.ToInteger();
			}
			else
			{
				d = null;
				p = null;
				q = null;
				dp = null;
				dq = null;
				inverseQ = null;
			}
			// KeySize comes from the byte length of the modulus, e.g. 256 bytes gives 2048 bits.
			var size = parameters.Modulus.Length * 8;
			// The legal sizes must be set first, since the KeySize setter rejects sizes outside
			// LegalKeySizesValue.
			LegalKeySizesValue = new[] { new KeySizes(size, size, 0) };
			KeySize = size;
		}

		/// <summary>
		/// Encrypts the using public key with given padding.
		/// </summary>
		/// <param name="rgb">The RGB.</param>
		/// <param name="padding">The padding.</param>
		public byte[] Encrypt(byte[] rgb, RSAPadding padding)
		{
			switch (padding)
			{
				case RSAPadding.GALROZA1:
					return EncryptGALROZA1(rgb);
				case RSAPadding.PKCS1:
					return EncryptPKCS1(rgb);
				case RSAPadding.OAEP:
					return EncryptOAEP(rgb);
				default:
					throw new ArgumentOutOfRangeException(nameof(padding), padding, null);
			}
		}

		/// <summary>
		/// Encrypts the OAEP.
		/// </summary>
		/// <param name="rgb">The RGB.</param>
		public byte[] EncryptOAEP(byte[] rgb)
		{
			using (var sha1 = SHA1.Create())
			using (var random = RandomNumberGenerator.Create())
			{
				// OAEP leaves k - 2 - 2*hLen bytes per block, e.g. a 2048-bit key with a 160-bit
				// hash gives 256 - 2 - 40 = 214.
				var paddingLength = KeySize / 8 - 2 - 2 * this.GetHashLength() / 8;
				return ExecuteInPackets(rgb, paddingLength, i => PKCS1.Encrypt_OAEP(this, sha1, random, i));
			}
		}

		/// <summary>
		/// Encrypts the value with PKCS1 padding.
		/// </summary>
		/// <param name="rgb">The RGB.</param>
		public byte[] EncryptPKCS1(byte[] rgb)
		{
			using (var random = RandomNumberGenerator.Create())
			{
				// PKCS#1 v1.5 padding needs 11 bytes, e.g. 256 - 11 = 245 bytes per block for a
				// 2048-bit key.
				var paddingLength = KeySize / 8 - 11;
				return ExecuteInPackets(rgb, paddingLength, p => PKCS1.Encrypt_v15(this, random, p));
			}
		}

		/// <summary>
		/// Encrypts the value with GALROZA1 padding.
		/// </summary>
		/// <param name="rgb">The RGB.</param>
		public byte[] EncryptGALROZA1(byte[] rgb)
		{
			using (var sha1 = SHA1.Create())
			{
				var paddingLength = this.GetGalroza1PaddingLength(sha1);
				return ExecuteInPackets(rgb, paddingLength, packet => RSAUtility.EncryptGALROZA1(this, sha1, packet, packet.Length));
			}
		}

		/// <summary>
		/// Decrypts the specified data.
		/// </summary>
		/// <param name="rgb">The RGB.</param>
		/// <param name="padding">The padding.</param>
		public byte[] Decrypt(byte[] rgb, RSAPadding padding)
		{
			switch (padding)
			{
				case RSAPadding.GALROZA1:
					return DecryptGALROZA1(rgb);
				case RSAPadding.PKCS1:
					return DecryptPKCS1(rgb);
				case RSAPadding.OAEP:
					return DecryptOAEP(rgb);
				default:
					throw new ArgumentOutOfRangeException(nameof(padding), padding, null);
			}
		}

		/// <summary>
		/// Decrypts the data with OAEP padding.
		/// </summary>
		/// <param name="rgb">The RGB.</param>
		public byte[] DecryptOAEP(byte[] rgb)
		{
			using (var sha1 = SHA1.Create())
			{
				// The ciphertext is read in whole key-length blocks, matching the fixed-length
				// blocks the encrypt side writes.
				return ExecuteInPackets(rgb, KeySize / 8, p => PKCS1.Decrypt_OAEP(this, sha1, p));
			}
		}

		/// <summary>
		/// Decrypts the data with PKCS1 padding.
		/// </summary>
		/// <param name="rgb">The RGB.</param>
		public byte[] DecryptPKCS1(byte[] rgb)
		{
			return ExecuteInPackets(rgb, KeySize / 8, Decrypt_v15);
		}

		/// <summary>
		/// Decrypts the data with GALROZA1 padding.
		/// </summary>
		/// <param name="rgb">The RGB.</param>
		public byte[] DecryptGALROZA1(byte[] rgb)
		{
			using (var sha1 = SHA1.Create())
			{
				return ExecuteInPackets(rgb, KeySize / 8, p => RSAUtility.DecryptGALROZA1(this, sha1, p));
			}
		}

		/// <summary>
		/// Executes a function on packets.
		/// </summary>
		/// <param name="data">The packet.</param>
		/// <param name="paddingLength">Length of the padding.</param>
		/// <param name="action">The action.</param>
		/// <returns></returns>
		private static byte[] ExecuteInPackets(byte[] data, int paddingLength, Func<byte[], byte[]> action)
		{
			// paddingLength is the chunk size and must be positive, since with zero the loop never
			// advances; empty data returns an empty array without calling action.
			var result = new List<byte>();
			var buffer = new byte[paddingLength];
			for (var i = 0; i < data.Length; i += paddingLength)
			{
				var toencrypt = Math.Min(data.Length - i, paddingLength);
				// The buffer is reused for every full chunk and reallocated only for a shorter
				// last chunk, so action must not keep a reference to it.
				if (toencrypt != buffer.Length)
					buffer = new byte[toencrypt];
				BytesUtility.Copy(data, i, buffer, 0, toencrypt);
				var encrypted = action(buffer);
				// A null result from action marks a block that failed to decode and aborts the
				// whole operation.
				if (encrypted == null)
					throw new CryptographicException("Could not decode RSA packet");
				result.AddRange(encrypted);
			}

			return result.ToArray();
		}

		/// <summary>
		/// Encrypts data with private key
		/// </summary>
		/// <param name="rgb">The RGB.</param>
		/// <param name="padding">The padding.</param>
		public byte[] EncryptWithPrivateKey(byte[] rgb, RSAPadding padding = RSAPadding.OAEP)
		{
			// The default padding is OAEP; the decrypting side must use the same padding.
			return new SwappedKeysRSA(this).Encrypt(rgb, padding);
		}

		/// <summary>
		/// Decrypts data with public key
		/// </summary>
		/// <param name="rgb">The RGB.</param>
		/// <param name="padding">The padding.</param>
		public byte[] DecryptWithPublicKey(byte[] rgb, RSAPadding padding = RSAPadding.OAEP)
		{
			return new SwappedKeysRSA(this).Decrypt(rgb, padding);
		}

		private byte[] Decrypt_v15(byte[] rgb)
		{
			return PKCS1.Decrypt_v15(this, rgb);
		}
	}
}

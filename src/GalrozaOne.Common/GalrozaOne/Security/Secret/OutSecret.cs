using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using GalrozaOne.Security.Certificates;
using GalrozaOne.Security.Cryptography;
using GalrozaOne.Security.Cryptography.Asymmetric;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Security.Secret
{
	/// <summary>
	/// Object sent out with/within an out secret
	/// </summary>
	[Serializable]
	public class OutSecret : ISerializable
	{
		/// <summary>
		/// Encrypted data (Base64 encoded)
		/// </summary>
		private readonly string encrypted;

		/// <summary>
		/// Raw value (may never be encrypted, as opposite to the above)
		/// This is a SERIOUS IMPROVEMENT: encrypted value is broken, because PUBLIC KEY encrypted data is no more always of the same length (because no padding)
		/// THIS MAY BREAK COMPATIBILITY WITH EXISTING CODE!!!
		/// HOWEVER, this class will read both
		/// </summary>
		private readonly string raw;

		/// <summary>
		/// Initializes a new instance of the <see cref="OutSecret"/> class.
		/// </summary>
		/// <param name="rawData">The raw data.</param>
		public OutSecret(byte[] rawData)
		{
			// Only raw is set here, so new instances always serialize as RawValue and never as
			// Value.
			raw = rawData.ToBase64String();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="OutSecret"/> class.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		protected OutSecret(SerializationInfo info, StreamingContext context)
		{
			// Either entry may be missing; a payload may carry the encrypted Value, the RawValue,
			// or both.
			encrypted = info.GetValueOrDefault<string>("Value");
			raw = info.GetValueOrDefault<string>("RawValue");
		}

		/// <summary>
		/// Serializer
		/// </summary>
		protected static readonly Serializer Serializer = Serializer.CreateGalrozaOneJsonDataContractSerializer(JsonFormatterOptions.ASCII);

		/// <summary>
		/// Gets the value (should be deserialized)
		/// </summary>
		/// <param name="certificate">The certificate.</param>
		public byte[] GetRawData(X509Certificate2 certificate)
		{
			// raw takes precedence, and the certificate is not used when it is present.
			if (raw != null)
				return raw.Base64ToBytes();
			// Without raw, Value is decrypted with the public key using the default OAEP padding.
			return certificate.DecryptWithPublicKey(encrypted.Base64ToBytes());
		}

		/// <summary>
		/// Gets the value (should be deserialized)
		/// </summary>
		/// <param name="rsa">The RSA.</param>
		public byte[] GetRawData(RSA rsa)
		{
			if (raw != null)
				return raw.Base64ToBytes();
			return rsa.ToRSAManaged().DecryptWithPublicKey(encrypted.Base64ToBytes());
		}

		/// <summary>
		/// Gets the raw data.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <exception cref="InvalidOperationException">Unsupported key type {key.GetType()}</exception>
		public byte[] GetRawData(PublicKeyAlgorithm key)
		{
			if (raw != null)
				return raw.Base64ToBytes();
			// Only CertificateExportedKeyAlgorithm is accepted; a null key reaches the default
			// branch, where key.GetType() throws.
			switch (key)
			{
				case CertificateExportedKeyAlgorithm certificateExported:
					return certificateExported.GetRSA().ToRSAManaged().DecryptWithPublicKey(encrypted.Base64ToBytes());
				default:
					throw new InvalidOperationException($"Unsupported key type {key.GetType()}");
			}
		}

		/// <inheritdoc />
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only fields that hold a value are written, so a round trip keeps whichever form was
			// read.
			if (raw != null)
				info.AddValue("RawValue", raw);
			if (encrypted != null)
				info.AddValue("Value", encrypted);
		}
	}

	/// <summary>
	/// typed out secret
	/// </summary>
	/// <typeparam name="TSecret">The type of the secret.</typeparam>
	[Serializable]
	public class OutSecret<TSecret> : OutSecret, ISerializable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="OutSecret{TSecret}"/> class.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		protected OutSecret(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Gets the raw from secret.
		/// </summary>
		/// <param name="secret">The secret.</param>
		private static byte[] GetRaw(TSecret secret)
		{
			using (var stream = new MemoryStream())
			{
				Serializer.Serialize(stream, secret);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Gets the value (should be deserialized)
		/// </summary>
		/// <param name="certificate">The certificate.</param>
		public TSecret GetData(X509Certificate2 certificate)
		{
			// The raw bytes must be output of the shared ASCII JSON Serializer, because the same
			// serializer reads them back.
			using (var stream = new MemoryStream(GetRawData(certificate)))
				return Serializer.Deserialize<TSecret>(stream);
		}

		/// <summary>
		/// Gets the value (should be deserialized)
		/// </summary>
		/// <param name="rsa">The RSA.</param>
		public TSecret GetData(RSA rsa)
		{
			using (var stream = new MemoryStream(GetRawData(rsa)))
				return Serializer.Deserialize<TSecret>(stream);
		}

		/// <summary>
		/// Gets the data.
		/// </summary>
		/// <param name="key">The key.</param>
		public TSecret GetData(PublicKeyAlgorithm key)
		{
			using (var stream = new MemoryStream(GetRawData(key)))
				return Serializer.Deserialize<TSecret>(stream);
		}
	}
}

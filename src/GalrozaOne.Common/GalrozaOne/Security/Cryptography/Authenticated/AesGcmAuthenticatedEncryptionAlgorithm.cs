/*
 * Implements the authenticated encryption contract over the framework's AES-GCM. One AesGcm built
 * from the key serves every Encrypt and Decrypt until Dispose releases it; callers give the nonce,
 * a tag buffer of TagLength and an output as long as the input.
 */
namespace GalrozaOne.Security.Cryptography.Authenticated;

using System;
using System.Security.Cryptography;

/// <summary>
/// AES-GCM authenticated encryption.
/// </summary>
public sealed class AesGcmAuthenticatedEncryptionAlgorithm : AuthenticatedEncryptionAlgorithm
{
	private readonly AesGcm _aesGcm;

	/// <summary>
	/// Initializes a new instance of the <see cref="AesGcmAuthenticatedEncryptionAlgorithm"/> class.
	/// </summary>
	/// <param name="key">The key (16, 24 or 32 bytes).</param>
	public AesGcmAuthenticatedEncryptionAlgorithm(ReadOnlySpan<byte> key)
	{
		// Tag size is fixed here at 16 bytes, so every tag span passed later must be exactly that
		// long.
		_aesGcm = new AesGcm(key, AesGcm.TagByteSizes.MaxSize);
	}

	/// <summary>
	/// 12 bytes; never reuse a nonce under the same key.
	/// </summary>
	public override int NonceLength => AesGcm.NonceByteSizes.MaxSize;

	public override int TagLength => AesGcm.TagByteSizes.MaxSize;

	public override void Encrypt(ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> plaintext, Span<byte> ciphertext, Span<byte> tag, ReadOnlySpan<byte> associatedData = default)
		=> _aesGcm.Encrypt(nonce, plaintext, ciphertext, tag, associatedData);

	/// <summary>
	/// Throws rather than returning when the tag does not match the ciphertext and associated data.
	/// </summary>
	public override void Decrypt(ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> ciphertext, ReadOnlySpan<byte> tag, Span<byte> plaintext, ReadOnlySpan<byte> associatedData = default)
		=> _aesGcm.Decrypt(nonce, ciphertext, tag, plaintext, associatedData);

	protected override void Dispose(bool disposing)
	{
		// The AesGcm is released only on an explicit Dispose, not from a finalizer.
		if (disposing)
			_aesGcm.Dispose();
	}
}

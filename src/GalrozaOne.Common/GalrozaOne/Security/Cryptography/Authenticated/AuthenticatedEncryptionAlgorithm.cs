namespace GalrozaOne.Security.Cryptography.Authenticated;

using System;

/// <summary>
/// Authenticated encryption (AEAD) algorithm: encrypts with a nonce and produces an authentication tag.
/// </summary>
public abstract class AuthenticatedEncryptionAlgorithm : IDisposable
{
	/// <summary>
	/// Gets the nonce length, in bytes.
	/// </summary>
	public abstract int NonceLength { get; }

	/// <summary>
	/// Gets the tag length, in bytes.
	/// </summary>
	public abstract int TagLength { get; }

	/// <summary>
	/// Encrypts <paramref name="plaintext"/> into <paramref name="ciphertext"/> and writes the authentication tag.
	/// </summary>
	public abstract void Encrypt(ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> plaintext, Span<byte> ciphertext, Span<byte> tag, ReadOnlySpan<byte> associatedData = default);

	/// <summary>
	/// Decrypts <paramref name="ciphertext"/> into <paramref name="plaintext"/>, checking the authentication tag.
	/// </summary>
	public abstract void Decrypt(ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> ciphertext, ReadOnlySpan<byte> tag, Span<byte> plaintext, ReadOnlySpan<byte> associatedData = default);

	/// <inheritdoc />
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
	}
}

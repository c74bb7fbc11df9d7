using System.Security.Cryptography;
using GalrozaOne.IO.Security.Key;
using GalrozaOne.Utility;

/// <summary>
/// Symmetric cipher options.
/// </summary>
internal sealed class KeyedCipherSettings : CipherSettings
{
    /// <summary>
    /// Gets a value indicating whether we encrypt data.
    /// False for decryption.
    /// </summary>
    /// <value><c>true</c> if encrypt; otherwise, <c>false</c>.</value>
    public bool IsEncrypting { get; }
    /// <summary>
    /// Gets the key.
    /// </summary>
    /// <value>The key.</value>
    public EncryptionKey Key { get; }
    /// <summary>
    /// Gets the IV (optional).
    /// </summary>
    /// <value>The initialization vector.</value>
    public byte[]? InitializationVector { get; }

    /// <summary>
    /// The IV may be null; CreateTransform then uses an all-zero block.
    /// </summary>
    public KeyedCipherSettings(bool encrypt, string algorithm, CipherMode mode, PaddingMode padding, EncryptionKey key, byte[]? iv)
        : base(algorithm, mode, padding)
    {
        IsEncrypting = encrypt;
        Key = key;
        InitializationVector = iv;
    }

    /// <summary>
    /// Determines whether the specified <see cref="T:System.Object" /> is equal to the current <see cref="T:System.Object" />.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>
    /// true if the specified object  is equal to the current object; otherwise, false.
    /// </returns>
    public override bool Equals(object? obj)
    {
        // The base check requires matching algorithm, mode and padding before the key and IV are
        // compared.
        if (!base.Equals(obj))
            return false;
        if (obj is not KeyedCipherSettings other)
            return false;
        // The IV is compared by content, and a null IV equals only another null IV.
        return IsEncrypting == other.IsEncrypting
            && ObjectExtensions.SafeEquals(Key, other.Key)
            && BytesUtility.ContentsEquals(InitializationVector, other.InitializationVector)
            ;
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns> A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. </returns>
    public override int GetHashCode()
    {
        // The IV hash is computed from its bytes, so IVs with equal bytes hash alike as Equals requires.
        return base.GetHashCode()
            ^ IsEncrypting.GetHashCode()
            ^ Key.GetHashCode()
            ^ ContentHash(InitializationVector)
            ;
    }

    private static int ContentHash(byte[]? bytes)
    {
        if (bytes == null)
            return 0;
        unchecked
        {
            var hash = 17;
            foreach (var b in bytes)
                hash = hash * 31 + b;
            return hash;
        }
    }
}

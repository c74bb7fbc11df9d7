using System.Security;
using GalrozaOne.IO.Security.Key;
using GalrozaOne.Utility;

namespace GalrozaOne.Security.Credentials;

/// <summary>
/// A string (typically a password) held either in clear or in its protected form (see <see cref="UnprotectedBlock"/>).
/// </summary>
public sealed class ProtectedString : IEquatable<ProtectedString>
{
    private readonly SecureString? _clear;
    private readonly byte[]? _protected;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProtectedString"/> class from clear text.
    /// </summary>
    /// <param name="clear">The clear text.</param>
    public ProtectedString(string clear)
    {
        _clear = clear.ToSecureString();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProtectedString"/> class from clear text.
    /// </summary>
    /// <param name="clear">The clear text.</param>
    public ProtectedString(SecureString clear)
    {
        _clear = clear;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProtectedString"/> class from protected data.
    /// </summary>
    /// <param name="protectedData">The protected data.</param>
    public ProtectedString(byte[] protectedData)
    {
        _protected = protectedData;
    }

    /// <summary>
    /// Gets a value indicating whether this instance holds protected data.
    /// </summary>
    public bool IsProtected => _protected != null;

    /// <summary>
    /// Gets the protected form.
    /// </summary>
    /// <param name="dataKey">The data key, when protecting clear text.</param>
    public byte[] GetProtected(EncryptionKeyspan? dataKey = null) => _protected ?? _clear.ProtectToBytes(DataProtectionLevel.LocalComputerUserDefault, dataKey)!;

    /// <summary>
    /// Gets the clear form; null when the protected data can not be read here.
    /// </summary>
    /// <param name="dataKey">The data key given at protection.</param>
    public SecureString? GetUnprotected(EncryptionKeyspan? dataKey = null) => _clear ?? _protected.Unprotect(null, dataKey);

    /// <summary>
    /// Gets a value indicating whether the string is empty.
    /// </summary>
    public bool IsEmpty => _protected is not null ? _protected.Length == 0 : _clear is null || _clear.Length == 0;

    /// <inheritdoc />
    public bool Equals(ProtectedString? other)
    {
        if (other is null)
            return false;
        if (IsProtected && other.IsProtected)
            return _protected.AsSpan().SequenceEqual(other._protected);
        return !IsProtected && !other.IsProtected && _clear.SecureEquals(other._clear);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj) => Equals(obj as ProtectedString);

    /// <inheritdoc />
    public override int GetHashCode() => IsProtected.GetHashCode();
}

using System;
using System.Security;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.IO.Security.Key;
using GalrozaOne.Security;
using GalrozaOne.Security.Cryptography;
using GalrozaOne.Core.Objects.Security;

namespace GalrozaOne.Core.Security.Keyrings;

/// <summary>
/// Keyrings pair
/// </summary>
public class KeyringsPair
{
    /// <summary>
    /// Both keyrings are set once in the constructor and never replaced, so the pair always holds
    /// the two it was built with.
    /// </summary>
    private readonly PublicKeyring _publicKeyring;
    private readonly PrivateKeyring _privateKeyring;

    /// <summary>
    /// Initializes a new instance of the <see cref="KeyringsPair"/> class.
    /// </summary>
    /// <param name="publicKeyring">The public keyring.</param>
    /// <param name="privateKeyring">The private keyring.</param>
    public KeyringsPair(PublicKeyring publicKeyring, PrivateKeyring privateKeyring)
    {
        // No null check is made here: whatever the caller passes is stored as it is.
        _publicKeyring = publicKeyring;
        _privateKeyring = privateKeyring;
    }

    /// <summary>
    /// Creates keyrings using an AuthenticationKey.
    /// </summary>
    /// <param name="password">The password.</param>
    /// <param name="passwordExpiry">The password expiry.</param>
    /// <param name="createDataKey">if set to <c>true</c> [create data key].</param>
    /// <param name="createRsaKey">if set to <c>true</c> [create RSA key].</param>
    public KeyringsPair(AuthenticationKey password, DateTime? passwordExpiry, bool createDataKey = true, bool createRsaKey = true)
    {
        // note: for root filesystem/keyring, data key can be (and must be) created elsewhere (BootKeyring)
        var rsa = createRsaKey ? RSAUtility.Create(4096) : null;
        // The same rsa instance, or null, goes into both keyrings, so the public and private
        // halves always belong to one key pair.
        var publicKeyring = new PublicKeyring(rsa);
        // The data key is 1024 random bytes. When createDataKey is false it stays null, and the
        // private keyring is built without one.
        var dataKey = createDataKey ? RandomGenerator.GenerateBytes(1024) : null;
        // Only the private keyring receives the password and its expiry; the public keyring is
        // built from the RSA key alone.
        var privateKeyring = new PrivateKeyring(rsa, dataKey, password, passwordExpiry);
        // The fields are assigned only after both keyrings exist, so a constructor that throws
        // part way leaves no partly filled instance behind.
        _publicKeyring = publicKeyring;
        _privateKeyring = privateKeyring;
    }

    /// <summary>
    /// Creates keyrings using a <see cref="SecureString"/>.
    /// </summary>
    /// <param name="password">The password.</param>
    /// <param name="passwordExpiry">The password expiry.</param>
    /// <param name="createDataKey">if set to <c>true</c> [create data key].</param>
    /// <param name="createRsaKey">if set to <c>true</c> [create RSA key].</param>
    public KeyringsPair(SecureString password, DateTime? passwordExpiry, bool createDataKey = true, bool createRsaKey = true)
    {
        // note: for root filesystem/keyring, data key can be (and must be) created elsewhere (BootKeyring)
        var rsa = createRsaKey ? RSAUtility.Create(4096) : null;
        // Same sequence as the AuthenticationKey constructor, except that the password is passed
        // to the private keyring as a SecureString.
        var publicKeyring = new PublicKeyring(rsa);
        // A 1024-byte data key, or null when createDataKey is false.
        var dataKey = createDataKey ? RandomGenerator.GenerateBytes(1024) : null;
        var privateKeyring = new PrivateKeyring(rsa, dataKey, password, passwordExpiry);
        _publicKeyring = publicKeyring;
        _privateKeyring = privateKeyring;
    }

    /// <summary>
    /// Gets the public keyring.
    /// </summary>
    /// <value>
    /// The public keyring.
    /// </value>
    public PublicKeyring PublicKeyring
        => _publicKeyring;
    
    /// <summary>
    /// Gets the private keyring.
    /// </summary>
    /// <value>
    /// The private keyring.
    /// </value>
    public PrivateKeyring PrivateKeyring
        => _privateKeyring;

    /// <summary>
    /// Deconstructs this tuple.
    /// </summary>
    /// <param name="publicKeyring">The public keyring.</param>
    /// <param name="privateKeyring">The private keyring.</param>
    public void Deconstruct(out PublicKeyring publicKeyring, out PrivateKeyring privateKeyring)
    {
        // Returning through the properties lets callers write var (pub, priv) = pair;.
        publicKeyring = PublicKeyring;
        privateKeyring = PrivateKeyring;
    }

    /// <summary>
    /// Loads the keyrings.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="password">The password.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    public static KeyringsPair Load(IFileSystem9 fileSystem, AuthenticationKey password,
        TransactionSource? transactionSource = default, IdentitySource? identitySource = default)
    {
        // Relies on TryLoad returning a tuple. Any null inside it is passed on unchanged, because
        // the constructor checks nothing.
        var (publicKeyring, privateKeyring) = KeyringsSerializer.Default.TryLoad(fileSystem, password, transactionSource, identitySource);
        return new KeyringsPair(publicKeyring, privateKeyring);
    }

    /// <summary>
    /// Tries to loads the public keyring.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    public static PublicKeyring? TryLoadPublicKeyring(IFileSystem9 fileSystem, TransactionSource? transactionSource = default, IdentitySource? identitySource = default)
        => KeyringsSerializer.Default.TryLoadPublicKeyring(fileSystem, transactionSource, identitySource);

    /// <summary>
    /// Tries to load the private keyring
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="password">The password.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    public static PrivateKeyring? TryLoadPrivateKeyring(IFileSystem9 fileSystem, AuthenticationKey password, TransactionSource? transactionSource = default, IdentitySource? identitySource = default)
        => KeyringsSerializer.Default.TryLoadPrivateKeyring(fileSystem, password, transactionSource, identitySource);

    /// <summary>
    /// Sets the authentication key.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="oldPassword">The old password.</param>
    /// <param name="newPassword">The new password.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    public static void SetAuthenticationKey(IFileSystem9 fileSystem, AuthenticationKey oldPassword, AuthenticationKey newPassword, TransactionSource? transactionSource = default, IdentitySource? identitySource = default)
        => KeyringsSerializer.Default.SetAuthenticationKey(fileSystem, oldPassword, newPassword, transactionSource, identitySource);
}

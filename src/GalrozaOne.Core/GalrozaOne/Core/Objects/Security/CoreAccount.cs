using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.Security.Key;
using GalrozaOne.Security.Credentials.Universal;

namespace GalrozaOne.Core.Objects.Security
{
    /// <summary>
    /// An account as the core uses it once signed in: its name, its authentication key, and for a regular account the
    /// keys of its keyring (data key, private key credential, SCRAM keys). As a credentials set, it hands the
    /// credential a connection asks for: the authentication key (SCRAM) first, else the private key.
    /// </summary>
    public sealed class CoreAccount : ICredentialsSet, IAccountCredential, IEquatable<CoreAccount>
    {
        private CoreAccount(AccountName accountName, AuthenticationKey authenticationKey, EncryptionKeyspan dataKey,
            PrivateKeyCredential privateKeyCredential, IEnumerable<ScramKey> scramKeys)
        {
            AccountName = accountName;
            AuthenticationKey = authenticationKey;
            DataKey = dataKey;
            PrivateKeyCredential = privateKeyCredential;
            ScramKeys = scramKeys?.ToArray() ?? Array.Empty<ScramKey>();
            CoreAuthenticationKey = authenticationKey == null ? null : new CoreAuthenticationKey(accountName.FullName, authenticationKey);
        }

        /// <summary>
        /// A server account: it signs in with its key and has no keyring.
        /// </summary>
        public static CoreAccount CreateServer(string fullName, AuthenticationKey authenticationKey)
            => new(AccountName.FromLocalFullName(fullName), authenticationKey, null, null, null);

        /// <summary>
        /// A regular account, with the keys read from its private keyring.
        /// </summary>
        public static CoreAccount CreateRegular(AccountName accountName, EncryptionKeyspan dataKey, PrivateKeyCredential privateKeyCredential,
            AuthenticationKey authenticationKey, IEnumerable<ScramKey> scramKeys)
            => new(accountName, authenticationKey, dataKey, privateKeyCredential, scramKeys);

        public AccountName AccountName { get; }

        AccountName IAccountCredential.Name => AccountName;

        public AuthenticationKey AuthenticationKey { get; }

        public CoreAuthenticationKey CoreAuthenticationKey { get; }

        /// <summary>
        /// The key that encrypts the account's data (null for a server account).
        /// </summary>
        public EncryptionKeyspan DataKey { get; }

        public PrivateKeyCredential PrivateKeyCredential { get; }

        public IReadOnlyList<ScramKey> ScramKeys { get; }

        /// <summary>
        /// The server nodes that hold the account, when they are known.
        /// </summary>
        public IReadOnlyList<ServerNode> ServerNodes { get; init; } = Array.Empty<ServerNode>();

        /// <summary>
        /// This account, held by the given server nodes (where it was loaded from).
        /// </summary>
        public CoreAccount WithServerNodes(IEnumerable<ServerNode> serverNodes)
            => new(AccountName, AuthenticationKey, DataKey, PrivateKeyCredential, ScramKeys) { ServerNodes = serverNodes.ToArray() };

        public ICredential? GetCredential(EntryPath path, Type? typePreselect = null)
        {
            if (typePreselect == null)
                return (ICredential?)CoreAuthenticationKey ?? PrivateKeyCredential;
            if (CoreAuthenticationKey != null && typePreselect.IsInstanceOfType(CoreAuthenticationKey))
                return CoreAuthenticationKey;
            if (PrivateKeyCredential != null && typePreselect.IsInstanceOfType(PrivateKeyCredential))
                return PrivateKeyCredential;
            return null;
        }

        public bool Equals(CoreAccount? other)
            => other is not null && Equals(AccountName, other.AccountName) && Equals(AuthenticationKey, other.AuthenticationKey)
               && Equals(DataKey, other.DataKey);

        public override bool Equals(object? obj) => Equals(obj as CoreAccount);

        public override int GetHashCode() => HashCode.Combine(AccountName, AuthenticationKey);

        public override string ToString() => AccountName?.ToString();
    }
}

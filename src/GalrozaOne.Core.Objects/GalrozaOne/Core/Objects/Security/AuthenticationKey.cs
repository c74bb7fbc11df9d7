using System;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using System.Text;
using GalrozaOne.Security;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Objects.Security
{
    /// <summary>
    /// The secret that authenticates an account: a password (realm "Password", its UTF-8 bytes)
    /// or a random key (realm "AuthKey"). Each realm has its own SCRAM key in the keyring.
    /// </summary>
    [DataContract(Name = "AuthenticationKey")]
    public sealed class AuthenticationKey : IEquatable<AuthenticationKey>
    {
        public AuthenticationKey(ReadOnlySpan<byte> password, string realm)
        {
            Password = ImmutableCollectionsMarshal.AsImmutableArray(password.ToArray());
            Realm = realm;
        }

        /// <summary>
        /// A password typed by a user.
        /// </summary>
        public AuthenticationKey(string password)
            : this(Encoding.UTF8.GetBytes(password), nameof(Password))
        {
        }

        [DataMember(Name = "Realm")]
        public string Realm { get; init; }

        [DataMember(Name = "Password")]
        public ImmutableArray<byte> Password { get; init; }

        public bool IsPassword => Realm == nameof(Password);

        /// <summary>
        /// The password text (the bytes read as UTF-8).
        /// </summary>
        public SecureString AsSecureString => Encoding.UTF8.GetString(Password.AsSpan()).ToSecureString();

        public static explicit operator AuthenticationKey(SecureString password)
            => password == null ? null : new AuthenticationKey(password.ToInsecureString());

        public static explicit operator AuthenticationKey(SecureBytes authKey)
            => authKey == null ? null : new AuthenticationKey(authKey.AsBytes().AsSpan(), "AuthKey");

        public bool Equals(AuthenticationKey? other)
            => other is not null && Realm == other.Realm && MemoryExtensions.SequenceEqual(Password.AsSpan(), other.Password.AsSpan());

        public override bool Equals(object? obj) => Equals(obj as AuthenticationKey);

        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(Realm);
            foreach (var b in Password.AsSpan())
                hash.Add(b);
            return hash.ToHashCode();
        }
    }
}

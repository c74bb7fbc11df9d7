using System;
using System.Runtime.Serialization;
using System.Text;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Security.Keyrings;
using GalrozaOne.Security.Secret;
#nullable disable

namespace GalrozaOne.Server.Objects
{
    /// <summary>
    /// Account creation
    /// </summary>
    [DataContract(Name = "AccountCreation")]
    public record AccountCreation : AccountCredential, IEquatable<AccountCreation>
    {
        /// <summary>
        /// Gets a value indicating whether this <see cref="AccountCreation"/> will need to change password at next logon.
        /// </summary>
        [DataMember(Name = "MustChangePassword", EmitDefaultValue = false)]
        public bool MustChangePassword { get; init; }

        /// <summary>
        /// Gets the public keyring.
        /// </summary>
        [DataMember(Name = "PublicKeyring", EmitDefaultValue = false)]
        public LegacySerializablePublicKeyring PublicKeyring { get; init; }

        /// <summary>
        /// Gets the private keyring.
        /// </summary>
        [DataMember(Name = "PrivateKeyring", EmitDefaultValue = false)]
        public LegacySerializablePrivateKeyring PrivateKeyring { get; init; }

        /// <summary>
        /// Gets the serialized public keyring.
        /// </summary>
        [DataMember(Name = "SerializedPublicKeyring", EmitDefaultValue = false)]
        public string SerializedPublicKeyring { get; init; }

        /// <summary>
        /// Gets the serialized private keyring.
        /// </summary>
        [DataMember(Name = "SerializedPrivateKeyring", EmitDefaultValue = false)]
        public string SerializedPrivateKeyring { get; init; }

        /// <summary>
        /// Get the list of existing or intended server nodes for this user (used for client tools only)
        /// </summary>
        [DataMember(Name = "Nodes", EmitDefaultValue = false)]
        public ServerNodes ServerNodes { get; init; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountCreation" /> class, from an key rings.
        /// </summary>
        /// <param name="keyringsPair">The keyrings pair.</param>
        /// <param name="mustChangePassword">if set to <c>true</c> [must change password].</param>
        /// <param name="serverNodes">The server nodes.</param>
        /// <param name="inPassword">The in password.</param>
        /// <param name="authenticationKey">The authentication key.</param>
        /// <param name="inAuthenticationKey">The in authentication key.</param>
        public AccountCreation(KeyringsPair keyringsPair, bool mustChangePassword = false, ServerNodes serverNodes = null,
            InSecret<string> inPassword = null, AuthenticationKey authenticationKey = null,
            InSecret<AuthenticationKey> inAuthenticationKey = null)
        {
            // These are inherited credential members, set before the keyrings.
            InPassword = inPassword;
            AuthenticationKey = authenticationKey;
            AuthKey = inAuthenticationKey;
            // With no keyrings pair, both serialized keyrings stay null, and EmitDefaultValue
            // false leaves them out of the serialized contract.
            if (keyringsPair != null)
            {
                // Only the string forms are filled here; the PublicKeyring and PrivateKeyring
                // objects stay null on this path.
                SerializedPublicKeyring = KeyringsSerializer.Default.Serialize(keyringsPair.PublicKeyring);
                SerializedPrivateKeyring = KeyringsSerializer.Default.Serialize(keyringsPair.PrivateKeyring);
            }

            MustChangePassword = mustChangePassword;
            ServerNodes = serverNodes;
        }

        /// <inheritdoc />
        protected AccountCreation(AccountCreation original) : base(original)
        {
            // This copy constructor backs "with" expressions; base copies the credential members,
            // and any property added to this record must be copied here too or a copy will lose
            // it.
            MustChangePassword = original.MustChangePassword;
            PublicKeyring = original.PublicKeyring;
            PrivateKeyring = original.PrivateKeyring;
            SerializedPublicKeyring = original.SerializedPublicKeyring;
            SerializedPrivateKeyring = original.SerializedPrivateKeyring;
            ServerNodes = original.ServerNodes;
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Keeps the usual record text shape, for example "AccountCreation { MustChangePassword
            // = False, ... }".
            var builder = new StringBuilder("AccountCreation");
            builder.Append(" { ");
            // The space before the closing brace is added only when members were written.
            if (PrintMembers(builder))
                builder.Append(' ');
            builder.Append('}');
            return builder.ToString();
        }

        /// <inheritdoc />
        protected override bool PrintMembers(StringBuilder builder)
        {
            // The separator is added only when the base wrote members, so the text never starts
            // with a stray comma.
            if (base.PrintMembers(builder))
                builder.Append(", ");
            builder.Append("MustChangePassword = ");
            builder.Append(MustChangePassword.ToString());
            builder.Append(", PublicKeyring = ");
            // A null member appends nothing, so absent keyrings or nodes show as empty after the
            // equals sign.
            builder.Append(PublicKeyring);
            builder.Append(", PrivateKeyring = ");
            builder.Append(PrivateKeyring);
            builder.Append(", SerializedPublicKeyring = ");
            builder.Append(SerializedPublicKeyring);
            builder.Append(", SerializedPrivateKeyring = ");
            builder.Append(SerializedPrivateKeyring);
            builder.Append(", ServerNodes = ");
            builder.Append(ServerNodes);
            // Always true, because this type always writes at least MustChangePassword.
            return true;
        }
    }
}

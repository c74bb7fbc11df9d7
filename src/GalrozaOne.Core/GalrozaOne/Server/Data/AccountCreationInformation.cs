using System.IO;
using System.Runtime.Serialization;
using GalrozaOne.Core.Security.Keyrings;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Server.Data
{
    /// <summary>
    /// Describe Account creation
    /// </summary>
    [System.Serializable]
    public class AccountCreationInformation : ISerializable
    {
        /// <summary>
        /// Private keyring
        /// </summary>
        private readonly PrivateKeyring privateKeyring;
        /// <summary>
        /// Public keyring
        /// </summary>
        private readonly PublicKeyring publicKeyring;
        /// <summary>
        /// Private keyring password
        /// </summary>
        private readonly string password;

        /// <summary>
        /// Initializes a new instance of the AccountCreationInformation class.
        /// </summary>
        /// <param name="publicKeyring">The public key.</param>
        /// <param name="privateKeyring">The private key.</param>
        /// <param name="password">The pasword.</param>
        public AccountCreationInformation(PublicKeyring publicKeyring, PrivateKeyring privateKeyring, string password)
        {
            this.publicKeyring = publicKeyring;
            this.privateKeyring = privateKeyring;
            this.password = password;
        }

        /// <summary>
        /// Initializes a new instance of the AccountCreationInformation class.
        /// </summary>
        /// <param name="info">The information.</param>
        /// <param name="context">The context.</param>
        protected AccountCreationInformation(SerializationInfo info, StreamingContext context)
        {
            // The password is read first because the private keyring below cannot be read without
            // it. The key names here must match the ones written in GetObjectData.
            password = info.GetValue<string>("Password");
            // Each keyring travels as a Base64 string of its legacy byte form, so it fits in a
            // plain string entry of the serialization info.
            using (var keyringStream = new MemoryStream(info.GetValue<string>("PublicKeyring").Base64ToBytes()))
                publicKeyring = PublicKeyring.DeserializeLegacy(keyringStream);
            using (var keyringStream = new MemoryStream(info.GetValue<string>("PrivateKeyring").Base64ToBytes()))
                privateKeyring = PrivateKeyring.DeserializeLegacy(keyringStream, Password.ToSecureString());
        }

        /// <summary>
        /// Gets the public keyring.
        /// </summary>
        /// <value>
        /// The public keyring.
        /// </value>
        public PublicKeyring PublicKeyring
        {
            get
            {
                return publicKeyring;
            }
        }

        /// <summary>
        /// Gets the private keyring.
        /// </summary>
        /// <value>
        /// The private keyring.
        /// </value>
        public PrivateKeyring PrivateKeyring
        {
            get
            {
                return privateKeyring;
            }
        }

        /// <summary>
        /// Gets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password
        {
            get
            {
                return password;
            }
        }

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">The information.</param>
        /// <param name="context">The context.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The values are written under the same three names the deserializing constructor
            // reads back. Renaming any one of them breaks round-tripping.
            info.AddValue("Password", Password);
            using (var keyringStream = new MemoryStream())
            {
                // The public keyring and the private keyring each need their own stream, so the
                // bytes of one never run into the other.
                PublicKeyring.SerializeLegacy(keyringStream);
                info.AddValue("PublicKeyring", keyringStream.ToArray().ToBase64String());
            }
            using (var keyringStream = new MemoryStream())
            {
                PrivateKeyring.SerializeLegacy(keyringStream);
                info.AddValue("PrivateKeyring", keyringStream.ToArray().ToBase64String());
            }
        }
    }
}

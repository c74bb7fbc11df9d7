/*
 * Pairs an account name with a password Secret for ISerializable use: GetObjectData stores both
 * under their property names via nameof, and the protected constructor reads them back with the
 * same keys. Renaming either property changes its key, so the two methods must stay in step.
 */
using System;
using System.Runtime.Serialization;
using GalrozaOne.Security.Secret;
using GalrozaOne.Serialization;

namespace GalrozaOne.Core.Objects
{
    /// <summary>
    /// Credentials for an account
    /// </summary>
    [Serializable]
    public class Credential : ISerializable
    {
        public Credential(string account, Secret passwordSecret)
        {
            Account = account;
            Password = passwordSecret;
        }

        protected Credential(SerializationInfo info, StreamingContext context)
        {
            Account = info.GetValue<string>(nameof(Account));
            Password = info.GetValue<Secret>(nameof(Password));
        }

        public string Account { get; }
        public Secret Password { get; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(nameof(Account), Account);
            info.AddValue(nameof(Password), Password);
        }
    }
}

/*
 * Holds an account name paired with a password Secret and carries both through .NET serialization;
 * the protected constructor reads back the same two named entries that GetObjectData writes.
 */
using System;
using System.Runtime.Serialization;
using GalrozaOne.Security;
using GalrozaOne.Security.Secret;
using GalrozaOne.Serialization;

namespace GalrozaOne.Backup.Api.Objects
{
    [Serializable]
    public class Credential : ISerializable
    {
        private readonly string _account;
        private readonly Secret _passwordSecret;

        public Credential(string account, Secret passwordSecret)
        {
            _account = account;
            _passwordSecret = passwordSecret;
        }

        protected Credential(SerializationInfo info, StreamingContext context)
        {
            // Keys come from nameof, so renaming Account or Password changes the stored entry
            // names, and both sides must stay matched with GetObjectData.
            _account = info.GetValue<string>(nameof(Account));
            _passwordSecret = info.GetValue<Secret>(nameof(Password));
        }

        public string Account => _account;
        public Secret Password => _passwordSecret;

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue2(nameof(Account), Account);
            info.AddValue2(nameof(Password), Password);
        }
    }
}

using System.Runtime.Serialization;
using GalrozaOne.Security.Credentials.Universal;

namespace GalrozaOne.Core.Objects.Security
{
    /// <summary>
    /// An account's name with its authentication key: the credential a SCRAM client signs in with.
    /// </summary>
    [DataContract(Name = "CoreAuthenticationKey")]
    public class CoreAuthenticationKey : Credential
    {
        public CoreAuthenticationKey(string name, AuthenticationKey authenticationKey)
        {
            AccountName = name;
            AuthenticationKey = authenticationKey;
        }

        [DataMember(Name = "AccountName")]
        public string AccountName { get; init; }

        [DataMember(Name = "AuthenticationKey")]
        public AuthenticationKey AuthenticationKey { get; init; }

        public override string Name => AccountName;

        public override string AuthenticationType => "SCRAM";
    }
}

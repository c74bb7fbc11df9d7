using GalrozaOne.IO.FS9;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Utility;
using System;
using System.Runtime.Serialization;
using System.Security.Principal;

namespace GalrozaOne.Core.Http
{
    [DataContract(Name = "JwtCredential")]
    public class JwtCredential : JwToken, ICredentialsSet, ICredential, IIdentity
    {
        /// <summary>
        /// The raw token is kept so the credential can be handed on in its original form.
        /// </summary>
        public JwtCredential(string literal) : base(literal)
        {
            Literal = literal;
        }

        /// <summary>
        /// Gets the literal credential.
        /// </summary>
        [DataMember(Name = "Literal")]
        public string Literal { get; init; }

        /// <summary>
        /// Gets the credential.
        /// </summary>
        /// <param name="path">Resolution hint</param>
        /// <param name="typePreselect">Preferred type of credential (could be VirtualListing</param>
        /// <returns>A credential for the specific type and path</returns>
        public ICredential GetCredential(EntryPath path, Type typePreselect = null)
        {
            return this;
        }

        /// <summary>
        /// This reports false even once the request is accepted; signed-in state is set on the
        /// request context instead.
        /// </summary>
        string IIdentity.AuthenticationType => "JWT";

        bool IIdentity.IsAuthenticated => false;

        string IIdentity.Name => Account.UserName;
    }
}

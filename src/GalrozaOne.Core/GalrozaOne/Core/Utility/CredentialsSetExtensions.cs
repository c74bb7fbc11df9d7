using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Security.Credentials.Universal;

namespace GalrozaOne.Core.Utility
{
    /// <summary>
    /// Extensions
    /// </summary>
    public static class CredentialsSetExtensions
    {
        /// <summary>
        /// Gets a client credential. This method takes ensure the server credentials, that are invalid as a client credentials
        /// </summary>
        /// <param name="credentialsSet">The credentials set.</param>
        /// <param name="protocol">The protocol.</param>
        /// <param name="host">The host.</param>
        /// <returns></returns>
        public static ICredential GetClientCredential(this ICredentialsSet credentialsSet, string protocol, string host) => (ICredential?)credentialsSet.GetCredential<CoreAuthenticationKey>(protocol, host) ??
                credentialsSet.GetCredential<PrivateKeyCredential>(protocol, host);
    }
}

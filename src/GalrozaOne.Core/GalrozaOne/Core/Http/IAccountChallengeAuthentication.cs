using GalrozaOne.Security.Cryptography.Certificate;
using System.Collections.Generic;

namespace GalrozaOne.Core.Http
{
    /// <summary>
    /// Interface for provider, anonymous challenge
    /// </summary>
    public interface IAccountChallengeAuthentication
    {
        /// <summary>
        /// Gets the domain.
        /// If this server is not the auth server, this returns the "@domain" string to be used to request
        /// the auth server.
        /// </summary>
        /// <value>
        /// The domain.
        /// </value>
        string Domain { get; }
        /// <summary>
        /// Computes a challenge.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <param name="secret">The secret.</param>
        /// <param name="accountCertificate">The account certificate.</param>
        /// <returns></returns>
        byte[] ComputeChallenge(string account, IReadOnlyCollection<byte> secret, PublicKeyCertificate accountCertificate);
    }
}

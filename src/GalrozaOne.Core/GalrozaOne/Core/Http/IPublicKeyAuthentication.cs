using GalrozaOne.Security.Cryptography.Asymmetric;

namespace GalrozaOne.Core.Http
{
    /// <summary>
    /// Interface for provider, Public key authentication
    /// </summary>
    public interface IPublicKeyAuthentication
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
        /// Gets the public key.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <returns></returns>
        PublicKeyAlgorithm GetPublicKey(string account);
        /// <summary>
        /// Determines whether the specified token id is revoked.
        /// </summary>
        /// <param name="tokenId">The token id.</param>
        /// <param name="account">The account.</param>
        /// <returns><c>true</c> if the specified token id is revoked; otherwise, <c>false</c>.</returns>
        bool IsRevoked(string tokenId, string account);
    }
}

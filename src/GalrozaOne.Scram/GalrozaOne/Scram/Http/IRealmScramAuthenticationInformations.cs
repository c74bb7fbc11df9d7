using GalrozaOne.Scram.Authentication;
using System.Collections.Generic;

namespace GalrozaOne.Scram.Http;

/// <summary>
/// This supplies the credentials stored for each realm and the realms each user may authenticate
/// in.
/// </summary>
public interface IRealmScramAuthenticationInformations
{
    /// <summary>
    /// Gets the authentication informations.
    /// </summary>
    /// <param name="realm">The realm.</param>
    IScramAuthenticationInformations GetAuthenticationInformations(string realm);

    /// <summary>
    /// Gets the user realms.
    /// </summary>
    /// <param name="user">The user.</param>
    /// <returns>Usable realms</returns>
    IReadOnlyCollection<string> GetRealms(string user);
}

/*
 * Looks up a user's SCRAM data by algorithm; the refresh hook is an optional override that does
 * nothing by default.
 */
using System.Collections.Immutable;

namespace GalrozaOne.Scram.Authentication;

public interface IScramAuthenticationInformations
{
    ImmutableDictionary<string, IScramAuthenticationInformation> GetAuthenticationInformation(string user);

    public void RefreshAuthenticationInformation(string user)
    {
        // do nothing
    }
}

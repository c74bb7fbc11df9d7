using GalrozaOne.IO.FS9;
using GalrozaOne.Security.Credentials.Universal;

namespace GalrozaOne.Server;

/// <summary>
/// Credentials for Prilanix servers.
/// </summary>
public static class CredentialsSetExtensions
{
    /// <summary>
    /// Gets the credential the set gives for Prilanix servers in general (the account the client acts as).
    /// </summary>
    public static ICredential? GetCredential(this ICredentialsSet credentialsSet)
        => credentialsSet.GetCredential(EntryPath.Absolute(null, ServerDefinitions.Scheme));
}

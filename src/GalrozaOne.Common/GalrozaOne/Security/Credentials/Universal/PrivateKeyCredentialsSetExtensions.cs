using GalrozaOne.IO.FS9;

namespace GalrozaOne.Security.Credentials.Universal;

/// <summary>
/// The private key credential of a credentials set (such as an account's).
/// </summary>
public static class PrivateKeyCredentialsSetExtensions
{
    /// <summary>
    /// Gets the private key credential the set holds, or null (no set, or no private key).
    /// </summary>
    public static PrivateKeyCredential? GetPrivateKeyCredential(this ICredentialsSet? credentialsSet)
        => credentialsSet.GetCredential<PrivateKeyCredential>(EntryPath.Absolute());
}

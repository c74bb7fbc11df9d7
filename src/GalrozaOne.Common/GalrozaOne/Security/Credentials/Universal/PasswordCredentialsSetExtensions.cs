using GalrozaOne.IO.FS9;

namespace GalrozaOne.Security.Credentials.Universal;

/// <summary>
/// Password credentials read from a credentials set.
/// </summary>
public static class PasswordCredentialsSetExtensions
{
    /// <summary>
    /// Gets the password credential the set gives for the path, or null (no set, no credential, or another kind).
    /// </summary>
    public static PasswordCredential? GetPasswordCredential(this ICredentialsSet? credentialsSet, EntryPath path)
        => credentialsSet?.GetCredential(path, typeof(PasswordCredential)) as PasswordCredential;

    /// <summary>
    /// Gets the password credential the set gives for a protocol and host (e.g. "onedrive", a tenant).
    /// </summary>
    public static PasswordCredential? GetPasswordCredential(this ICredentialsSet? credentialsSet, string protocol, string host)
        => credentialsSet.GetPasswordCredential(EntryPath.Absolute(host, protocol));
}

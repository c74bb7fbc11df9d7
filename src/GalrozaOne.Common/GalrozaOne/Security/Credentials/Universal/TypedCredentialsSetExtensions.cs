using GalrozaOne.IO.FS9;

namespace GalrozaOne.Security.Credentials.Universal;

/// <summary>
/// Credentials of a given type from a credentials set
/// </summary>
public static class TypedCredentialsSetExtensions
{
    /// <summary>
    /// Gets the credential of the given type for the path, or null when the set has none of that type.
    /// </summary>
    public static TCredential? GetCredential<TCredential>(this ICredentialsSet? credentialsSet, EntryPath path)
        where TCredential : class, ICredential
        => credentialsSet?.GetCredential(path, typeof(TCredential)) as TCredential;

    /// <summary>
    /// Gets the credential of the given type for the protocol and host, or null when the set has none of that type.
    /// </summary>
    public static TCredential? GetCredential<TCredential>(this ICredentialsSet? credentialsSet, string protocol, string host)
        where TCredential : class, ICredential
        => credentialsSet.GetCredential<TCredential>(EntryPath.Absolute(host, protocol));
}

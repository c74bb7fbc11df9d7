namespace GalrozaOne.IO.FS9;

using GalrozaOne.Security.Credentials.Universal;

/// <summary>
/// Implements credential management
/// </summary>
public interface ICredentialFileSystem9
{
    /// <summary>
    /// Whether a given path depends on credential
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>
    ///   <c>true</c> if [depends on credential] [the specified path]; otherwise, <c>false</c>.
    /// </returns>
    bool DependsOnCredential(AnyPath path);
    /// <summary>
    /// Sets the credentials.
    /// </summary>
    /// <param name="credentials">The credentials.</param>
    /// <remarks>
    /// For example, filesystems that depend on credentials might have to download a list of ID->credentials
    /// </remarks>
    void SetCredentials(ICredentialsSet credentials);
    /// <summary>
    /// Gets a new credential for specified path
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    ICredential GetNewCredential(AnyPath path);
}

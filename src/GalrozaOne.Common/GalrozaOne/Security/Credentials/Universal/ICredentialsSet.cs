using System;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Security.Credentials.Universal;

/// <summary>
/// A set of credentials
/// </summary>
public interface ICredentialsSet
{
    /// <summary>
    /// Gets the credential for the specified path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="typePreselect">The type preselect.</param>
    /// <returns></returns>
    ICredential? GetCredential(EntryPath path, Type? typePreselect = null);
}

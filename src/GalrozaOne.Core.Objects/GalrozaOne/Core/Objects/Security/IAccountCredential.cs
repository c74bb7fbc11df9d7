using GalrozaOne.Security.Credentials.Universal;

namespace GalrozaOne.Core.Objects.Security;

/// <summary>
/// An account credential
/// </summary>
public interface IAccountCredential
{
    /// <summary>
    /// Account name
    /// </summary>
    AccountName Name { get; }
    /// <summary>
    /// Private key credentials
    /// </summary>
    PrivateKeyCredential PrivateKeyCredential { get; }
}

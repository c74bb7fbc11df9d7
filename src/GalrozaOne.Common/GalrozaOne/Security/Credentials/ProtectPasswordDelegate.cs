using System.Security;

namespace GalrozaOne.Security.Credentials;

/// <summary>
/// Delegate to protect a password, so that its content is not clear
/// </summary>
/// <param name="clearPassword">The clear password.</param>
/// <returns>A protected version of clear password, as a byte array</returns>
public delegate byte[] ProtectPasswordDelegate(SecureString clearPassword);

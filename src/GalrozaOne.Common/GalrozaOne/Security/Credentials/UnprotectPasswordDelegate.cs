using System.Security;

namespace GalrozaOne.Security.Credentials;

/// <summary>
/// Delegate to unprotect a password
/// </summary>
/// <param name="protectedPassword">The protected password.</param>
/// <returns>The password, inside a secure string</returns>
public delegate SecureString UnprotectPasswordDelegate(byte[] protectedPassword);

using System.Security.Principal;

namespace GalrozaOne.Security.Credentials.Universal;

/// <summary>
/// A credential (password, key, token…) that can be handed to a connection; its <see cref="IIdentity.Name"/> names who it authenticates.
/// </summary>
public interface ICredential : IIdentity
{
}

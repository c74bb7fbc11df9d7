namespace GalrozaOne.Security.Credentials.Universal;

/// <summary>
/// A credential (password, key, token…) that can be handed to a connection.
/// </summary>
public interface ICredential
{
}

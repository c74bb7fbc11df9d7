namespace GalrozaOne.Scram.Authentication;

public partial class ScramClientAuthenticator
{
    /// <summary>
    /// A server first message carries the combined nonce, the salt and a positive iteration count.
    /// </summary>
    private static bool CheckServerFirstMessage(ScramData serverMessage) =>
        serverMessage.Nonce != null && serverMessage.Salt is { Length: > 0 } && serverMessage.Iterations is > 0;
}

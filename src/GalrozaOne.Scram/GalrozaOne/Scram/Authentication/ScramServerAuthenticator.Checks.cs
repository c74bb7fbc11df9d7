namespace GalrozaOne.Scram.Authentication;

public partial class ScramServerAuthenticator
{
    /// <summary>
    /// A client final message carries the nonce and the proof.
    /// </summary>
    private static bool IsFinalMessage(ScramData? clientMessage) =>
        clientMessage?.Nonce != null && clientMessage.ClientProof != null;
}

/*
 * Runs the server side of a SCRAM exchange as a two-step state machine over a session record that
 * the caller holds and passes in by ref. A valid first client message yields the
 * server-first-message and moves the session to ClientFinalMessage, storing both messages. The
 * final client message is then verified against those stored messages, ending in Authenticated
 * with the server signature or in NotAuthenticated. A null return means there is no reply to send,
 * so callers must pass the updated session back on the next call.
 */
namespace GalrozaOne.Scram.Authentication;

public partial class ScramServerAuthenticator
{
    private readonly ScramServerAuthentication _authentication;

    protected Log.Logger Logger { get; }

    public ScramServerAuthenticator(IScramAuthenticationInformations authenticationInformations, IScramAlgorithms algorithms,
        Log.Logger? logger = null)
    {
        Logger = logger ?? Log.Logger.Default;
        _authentication = new(authenticationInformations, algorithms);
    }

    public ScramData? Process(ScramData clientMessage, ref ScramServerSession session)
    {
        // Sessions already at Authenticated or NotAuthenticated fall to the default arm and get
        // null with the session unchanged.
        return session.Step switch
        {
            ScramServerSessionStep.ClientFirstMessage => ProcessClientFirstMessage(clientMessage, ref session),
            ScramServerSessionStep.ClientFinalMessage => ProcessClientFinalMessage(clientMessage, ref session),
            _ => null
        };
    }

    private static bool IsFirstMessage(ScramData? clientMessage)
    {
        // A first message carries a nonce but no proof yet.
        return clientMessage?.Nonce != null && clientMessage.ClientProof == null;
    }

    private ScramData? ProcessClientFirstMessage(ScramData clientMessage, ref ScramServerSession session)
    {
        if (!IsFirstMessage(clientMessage))
        {
            Logger.Error($"Server authenticator: expecting a first client message, got {clientMessage.Literal}");
            return null;
        }
        Logger.Debug($"Server authenticator: processing client first message");
        var serverFirstMessage = _authentication!.CreateServerFirstMessage(clientMessage);
        // The session is left at ClientFirstMessage here (unknown user or no stored data for this
        // algorithm), so a new first message can still be processed.
        if (serverFirstMessage == null)
            return null;
        // Both messages are kept because the auth message that the final step verifies is rebuilt
        // from client-first, server-first and client-final.
        session = session with { Step = ScramServerSessionStep.ClientFinalMessage, ClientFirstMessage = clientMessage, ServerFirstMessage = serverFirstMessage };
        return serverFirstMessage;
    }

    private ScramData? ProcessClientFinalMessage(ScramData clientMessage, ref ScramServerSession session)
    {
        if (!IsFinalMessage(clientMessage))
        {
            Logger.Error($"Server authenticator: expecting a final client message, got {clientMessage.Literal}");
            return null;
        }
        Logger.Debug($"Server authenticator: processing client first message");
        var serverFinalMessage = _authentication!.VerifyClientFinalMessage(session.ClientFirstMessage!, session.ServerFirstMessage!, clientMessage);
        if (serverFinalMessage == null)
        {
            // A failed proof is terminal: later calls hit the default arm in Process.
            session = session with { Step = ScramServerSessionStep.NotAuthenticated };
            return null;
        }

        session = session with { Step = ScramServerSessionStep.Authenticated, ServerSignature = serverFinalMessage.ServerSignature };
        return serverFinalMessage;
    }
}

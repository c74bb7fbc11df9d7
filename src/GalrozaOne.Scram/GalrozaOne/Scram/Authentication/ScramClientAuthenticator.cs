namespace GalrozaOne.Scram.Authentication;

using Log;

/// <summary>
/// Client-side authentication
/// </summary>
/// <remarks>
/// Specs: https://tools.ietf.org/html/rfc5802
/// </remarks>
public partial class ScramClientAuthenticator
{
    /// <summary>
    /// The credential required by the client to authenticate on the server
    /// </summary>
    private readonly ScramCredential _credential;

    /// <summary>
    /// The authentication helper
    /// </summary>
    private readonly ScramClientAuthentication _core;

    /// <summary>
    /// The logger
    /// </summary>
    private readonly GalrozaOne.Scram.Log.Logger _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="ScramClientAuthenticator"/> class.
    /// </summary>
    /// <param name="algorithms">The algorithms.</param>
    /// <param name="credential">The credential.</param>
    /// <param name="logger">The logger</param>
    public ScramClientAuthenticator(IScramAlgorithms algorithms, ScramCredential credential, GalrozaOne.Scram.Log.Logger? logger = null)
    {
        _logger = logger ?? GalrozaOne.Scram.Log.Logger.Default;
        _credential = credential;
        _core = new(algorithms);
    }

    /// <summary>
    /// Gets the logger.
    /// </summary>
    /// <value>
    /// The logger.
    /// </value>
    protected GalrozaOne.Scram.Log.Logger Logger => _logger;

    /// <summary>
    /// Processes a server message.
    /// </summary>
    /// <param name="serverMessage">The server message.</param>
    /// <param name="session">The session.</param>
    /// <returns>server message</returns>
    public ScramData? Process(ScramData? serverMessage, ref ScramClientSession? session)
    {
        // A missing session or one reset to ServerDefault starts over with a fresh first message;
        // any other step, including Authenticated and NotAuthenticated, yields null and leaves the
        // session unchanged.
        return session?.Step switch
        {
            null or ScramClientSessionStep.ServerDefault => StartExchange(out session),
            ScramClientSessionStep.ServerFirst => ProcessServerFirstMessage(serverMessage, ref session),
            ScramClientSessionStep.ServerFinal => ProcessServerFinalMessage(serverMessage, ref session),
            _ => null,
        };
    }

    /// <summary>
    /// Server call 0: initial calls (after connecting to server)
    /// </summary>
    /// <param name="session">The session.</param>
    private ScramData StartExchange(out ScramClientSession? session)
    {
        // Each start makes a new client nonce, so a restarted exchange never reuses the previous
        // one.
        var clientFirstMessage = _core.CreateClientFirstMessage(_credential);

        session = new ScramClientSession
        {
            ClientFirstMessage = clientFirstMessage,
            Step = ScramClientSessionStep.ServerFirst
        };

        return clientFirstMessage;
    }

    /// <summary>
    /// Server call 1: first message sent to client.
    /// </summary>
    /// <param name="serverMessage">The server message.</param>
    /// <param name="session">The session.</param>
    private ScramData? ProcessServerFirstMessage(ScramData? serverMessage, ref ScramClientSession session)
    {
        if (serverMessage == null || !CheckServerFirstMessage(serverMessage))
        {
            // A rejected or missing server first message resets the session so the next call
            // restarts the exchange, dropping any keys.
            session = session with { Step = ScramClientSessionStep.ServerDefault, Keys = null };
            return null;
        }

        // client replies with Proof of possession
        var clientFinalMessage = _core.CreateClientFinalMessage(_credential, session.ClientFirstMessage, serverMessage, out var keys);

        // Keys are kept so the final check can reuse them instead of rehashing the password.
        session = session with
        {
            ServerFirstMessage = serverMessage,
            ClientFinalMessage = clientFinalMessage,
            Step = ScramClientSessionStep.ServerFinal,
            Keys = keys
        };

        return clientFinalMessage;
    }

    /// <summary>
    /// Server call 2: authenticate server.
    /// </summary>
    /// <param name="serverMessage">The server message.</param>
    /// <param name="session">The session.</param>
    private ScramData? ProcessServerFinalMessage(ScramData serverMessage, ref ScramClientSession session)
    {
        var keys = session.Keys;
        var success = _core.CheckServerFinalMessage(_credential, session.ClientFirstMessage, session.ServerFirstMessage, session.ClientFinalMessage, serverMessage, ref keys);
        // Messages and keys are cleared once the outcome is known, so a finished session holds no
        // derived secrets; only the step records success or failure.
        session = session with
        {
            Step = success ? ScramClientSessionStep.Authenticated : ScramClientSessionStep.NotAuthenticated,
            Keys = null,
            ClientFirstMessage = null,
            ClientFinalMessage = null,
            ServerFirstMessage = null,
        };
        // Nothing more is sent; the caller reads the result from the session.
        return null;
    }
}

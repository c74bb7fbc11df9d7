namespace GalrozaOne.Scram.Authentication;

using Log;
using System;
using System.Collections.Immutable;
using System.Linq;

/// <summary>
/// Methods for client side authentication (client only)
/// </summary>
public class ScramClientAuthentication : ScramAuthentication
{
    /// <summary>
    /// The SCRAM algorithms
    /// </summary>
    private readonly IScramAlgorithms _algorithms;

    /// <summary>
    /// Initializes a new instance of the <see cref="ScramClientAuthentication"/> class.
    /// </summary>
    /// <param name="algorithms">The SCRAM algorithms.</param>
    /// <param name="logger">The logger</param>
    public ScramClientAuthentication(IScramAlgorithms algorithms, GalrozaOne.Scram.Log.Logger? logger = null)
        : base(logger)
    {
        _algorithms = algorithms;
    }

    /// <summary>
    /// Computes the authentication information, to be stored in database for later use.
    /// This method is required when using DoNotStoreSaltedPassword option.
    /// </summary>
    /// <param name="credential">The credentials.</param>
    /// <param name="salt">The salt.</param>
    /// <param name="iterations">The iterations.</param>
    /// <returns></returns>
    /// <remarks>
    /// <para>When DoNotStoreSaltedPassword option is used, client should provide this information to server, which must store it in a safe database. </para>
    /// <para>If storing data server side seems too risky, this computation can be done server side at the very first connection, using <see cref="ScramClientAuthenticator.Process" /> methods.</para>
    /// </remarks>
    public ScramAuthenticationInformation ComputeAuthenticationInformation(ScramCredential credential, ReadOnlySpan<byte> salt, int iterations)
    {
        var keys = _algorithms.ComputeKeys(credential.Password.AsSpan(), salt, iterations);
        // Only StoredKey and ServerKey are returned, never ClientKey, so a stored copy cannot be
        // replayed as a proof.
        return new(_algorithms.Name, salt.ToImmutableArray(), iterations, keys.StoredKey, keys.ServerKey);
    }

    /// <summary>
    /// Creates client first message.
    /// </summary>
    /// <param name="credential">The credential.</param>
    /// <returns></returns>
    internal ScramData CreateClientFirstMessage(ScramCredential credential)
    {
        var clientNonce = _algorithms.CreateClientNonce();
        // The "n,," header declares no channel binding and no authorization identity.
        return new ScramData(new("n,,")) { User = credential.User, Nonce = clientNonce };
    }

    /// <summary>
    /// Creates client final message.
    /// </summary>
    /// <param name="credential">The credential.</param>
    /// <param name="clientFirstMessage">The client first message.</param>
    /// <param name="receivedMessage">The received message.</param>
    /// <param name="keys">The keys.</param>
    internal ScramData CreateClientFinalMessage(ScramCredential credential, ScramData clientFirstMessage, ScramData receivedMessage, out ScramKeys keys)
    {
        var clientFinalMessage = new ScramData
        {
            // The channel binding echoes the first message header so both sides hash the same gs2
            // header.
            Channel = clientFirstMessage.Header,
            // The final message carries the server's nonce, which extends the client nonce, and must
            // be set before the proof because the proof covers this message.
            Nonce = receivedMessage.Nonce,
        };

        // The proof is added last through a copy, so the message it was computed over stays
        // proof-free.
        clientFinalMessage = clientFinalMessage with
        {
            ClientProof = ComputeClientProof(credential, clientFirstMessage, receivedMessage, clientFinalMessage, out keys).ToImmutableArray(),
        };

        return clientFinalMessage;
    }

    /// <summary>
    /// Checks server final message.
    /// </summary>
    /// <param name="credential">The credential.</param>
    /// <param name="clientFirstMessage">The client first message.</param>
    /// <param name="serverFirstMessage">The server first message.</param>
    /// <param name="clientFinalMessage">The client final message.</param>
    /// <param name="serverFinalMessage">The server final message.</param>
    /// <param name="keys">The keys.</param>
    /// <returns></returns>
    public bool CheckServerFinalMessage(ScramCredential credential, ScramData clientFirstMessage, ScramData serverFirstMessage, ScramData clientFinalMessage, ScramData serverFinalMessage, ref ScramKeys? keys)
    {
        // The proof is blanked because the auth message is built from the client final message
        // without its proof; keeping it would give a different signature from the one the proof
        // was computed over.
        clientFinalMessage = clientFinalMessage with { ClientProof = null };
        var authMessage = GetAuthMessage(clientFirstMessage, serverFirstMessage, clientFinalMessage);

        // Salt and iteration count must come from the server first message, since the keys were
        // derived from them; a missing value is an argument error.
        var salt = serverFirstMessage.Salt ?? throw new ArgumentException(nameof(serverFirstMessage.Salt));
        var iterations = serverFirstMessage.Iterations ?? throw new ArgumentException(nameof(serverFirstMessage.Iterations));

        // Keys are recomputed from the password only when the session lost them, so a restored
        // session still verifies, at the cost of another salted hash.
        keys ??= _algorithms.ComputeKeys(credential.Password.AsSpan(), salt.AsSpan(), iterations);

        var serverSignature = _algorithms.Hmac(keys.ServerKey.AsSpan(), authMessage);
        // A server final message without a signature throws here rather than returning false.
        return serverFinalMessage.ServerSignature!.Value.SequenceEqual(serverSignature);
    }

    /// <summary>
    /// Computes the client proof.
    /// </summary>
    /// <param name="credential">The credential.</param>
    /// <param name="clientFirstMessage">The client first message.</param>
    /// <param name="serverFirstMessage">The server first message.</param>
    /// <param name="clientFinalMessage">The client final message.</param>
    /// <param name="keys">The keys.</param>
    /// <returns></returns>
    private byte[] ComputeClientProof(ScramCredential credential, ScramData clientFirstMessage, ScramData serverFirstMessage, ScramData clientFinalMessage, out ScramKeys keys)
    {
        var salt = serverFirstMessage.Salt!.Value;
        var iterations = serverFirstMessage.Iterations!.Value;

        keys = _algorithms.ComputeKeys(credential.Password.AsSpan(), salt.AsSpan(), iterations);
        var authMessage = GetAuthMessage(clientFirstMessage, serverFirstMessage, clientFinalMessage);
        var clientSignature = _algorithms.Hmac(keys.StoredKey.AsSpan(), authMessage);

        // ClientKey XOR ClientSignature; the server recovers ClientKey by XORing the proof with
        // its own signature and checks its hash against StoredKey.
        var clientProof = ByteArrayExtensions.Xor(keys.ClientKey, clientSignature);

        return clientProof;
    }
}

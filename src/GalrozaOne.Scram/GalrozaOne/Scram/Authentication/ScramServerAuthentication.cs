using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;

namespace GalrozaOne.Scram.Authentication;

/// <summary>
/// Stateless between calls: each step takes the earlier messages as arguments, so the caller must
/// keep and pass them back.
/// </summary>
public class ScramServerAuthentication : ScramAuthentication
{
    private readonly IScramAuthenticationInformations _authenticationInformations;
    private readonly IScramAlgorithms _algorithms;

    public ScramServerAuthentication(IScramAuthenticationInformations authenticationInformations, IScramAlgorithms algorithms,
        Log.Logger? logger = null) : base(logger)
    {
        _authenticationInformations = authenticationInformations;
        _algorithms = algorithms;
    }

    /// <summary>
    /// Returns null when the user has no entry for this algorithm's name, since TryGetValue leaves
    /// the out value at its default.
    /// </summary>
    private IScramAuthenticationInformation? GetAuthenticationInformation(string user)
    {
        var authenticationInformations = _authenticationInformations.GetAuthenticationInformation(user);
        authenticationInformations.TryGetValue(_algorithms.Name, out var authenticationInformation);
        return authenticationInformation!;
    }

    /// <summary>
    /// 3.  Upon receipt of the client-first-message, the server verifies the
    /// validity of the username and nonce and responds with a
    /// server-first-message.
    /// </summary>
    internal ScramData? CreateServerFirstMessage(ScramData clientFirstMessage)
    {
        // The full nonce starts with the client's nonce and adds a fresh server part, so the
        // client can check its own part was kept.
        var nonce = clientFirstMessage.Nonce + _algorithms.CreateServerNonce();
        var information = GetAuthenticationInformation(clientFirstMessage.User!);
        // A missing user or algorithm yields null, which the authenticator treats as "no reply"
        // without changing the session step.
        if (information == null)
        {
            Logger.Warning($"Server authentication: found no challenge");
            return null;
        }
        Logger.Debug($"Server authentication: processing client first message, full nonce={nonce}, salt={information.Salt.Length} bytes, iterations={information.Iterations}");
        return new()
        {
            Nonce = nonce,
            Salt = ImmutableCollectionsMarshal.AsImmutableArray(information.Salt.AsSpan().ToArray()),
            Iterations = information.Iterations
        };
    }

    /// <summary>
    /// 5.  The server authenticates the client by computing the
    /// ClientSignature, XORing that with the ClientProof to recover the
    /// ClientKey, and then hashing the ClientKey to yield the StoredKey,
    /// and comparing that with the provided StoredKey.  If the client
    /// proof doesn't match the expected value the server MUST respond
    /// with an "invalid-proof" error.
    /// </summary>
    internal ScramData? VerifyClientFinalMessage(ScramData clientFirstMessage, ScramData serverFirstMessage, ScramData clientFinalMessage)
    {
        var information = GetAuthenticationInformation(clientFirstMessage.User!);
        var storedKey = information?.StoredKey;
        if (storedKey == null)
        {
            Logger.Warning($"Server authentication: no stored key available");
            return null;
        }

        // AuthMessage must cover the final message without the proof, because the proof itself is
        // computed from AuthMessage.
        var clientFinalMessageWithoutProof = clientFinalMessage with { ClientProof = null };
        var authMessage = GetAuthMessage(clientFirstMessage, serverFirstMessage, clientFinalMessageWithoutProof);
        // 5. verification phase 1: Compute StoredKey = Hash(Xor(ClientProof, ClientSignature))
        var x = ByteArrayExtensions.Xor(_algorithms.Hmac(storedKey.Value.AsSpan(), authMessage), clientFinalMessage.ClientProof!);
        // The recovered ClientKey is hashed and compared to StoredKey; any mismatch ends the
        // exchange with null.
        if (!_algorithms.Hash(x).SequenceEqual(information!.StoredKey))
        {
            // A failed proof asks the store to reload this user, so keys changed since the last
            // load are picked up on the next attempt.
            _authenticationInformations.RefreshAuthenticationInformation(clientFirstMessage.User!);
            Logger.Warning($"Server authentication: stored key does not match");
            return null;
        }

        // verification phase 2
        var serverSignature = _algorithms.Hmac(information.ServerKey.AsSpan(), authMessage);
        Logger.Debug($"Server authentication: processing client final message OK");
        return new()
        {
            ServerSignature = serverSignature
        };
    }
}

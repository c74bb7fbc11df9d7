using System.Collections.Immutable;
using System.Net;
using GalrozaOne.Scram.Authentication;
using GalrozaOne.Scram.Log;

namespace GalrozaOne.Scram.Http;

/// <summary>
/// Client side of SCRAM over HTTP: turns WWW-Authenticate challenges into Authorization values and
/// carries the exchange in an immutable state record.
/// </summary>
public class HttpClientScramAuthenticator : HttpScramAuthenticator
{
    private readonly IScramFactory _factory;
    private readonly IReadOnlyDictionary<string, ScramCredential> _credentialsByRealm;
    /// <summary>
    /// One client authenticator per algorithm name and realm, created on first use; the lock in
    /// GetScramAuthenticator guards it across threads.
    /// </summary>
    private readonly Dictionary<string, ScramClientAuthenticator> _clientAuthenticators = [];

    public HttpClientScramAuthenticator(IScramFactory factory, IReadOnlyDictionary<string, ScramCredential> credentialsByRealm, Logger? logger = null)
        :base(logger)
    {
        _factory = factory;
        _credentialsByRealm = credentialsByRealm;
    }

    private ScramClientAuthenticator? GetScramAuthenticator(HttpClientScramAuthenticationState? authenticationState)
    {
        if (authenticationState?.Algorithm == null)
            return null;
        lock (_clientAuthenticators)
        {
            var key = authenticationState.Algorithm + "\n" + authenticationState.Realm;
            if (_clientAuthenticators.TryGetValue(key, out var authenticator))
                return authenticator;
            // The credential is taken from the realm of the state, and each realm gets its own
            // entry per algorithm. A realm with no stored credential throws KeyNotFoundException.
            return _clientAuthenticators[key] = new ScramClientAuthenticator(_factory.GetAlgorithms(authenticationState.Algorithm)!, _credentialsByRealm[authenticationState.Realm!]);
        }
    }

    /// <summary>
    /// Gets the content authorization header value.
    /// </summary>
    /// <returns>null or "Authorization"</returns>
    public string? GetAuthorization(HttpClientScramAuthenticationState authenticationState)
    {
        // Only an authenticated state yields a header, and it carries the sid alone, with no data.
        if (authenticationState is { IsAuthenticated: true })
            return AuthenticationTypePrefix + authenticationState.Algorithm + " sid=" + authenticationState.SessionID;
        else
            return null;
    }

    /// <summary>
    /// Were the authentication information headers received?
    /// </summary>
    public HttpClientScramAuthenticationState? IsServerAuthenticated(IReadOnlyCollection<string> authenticationInfoHeaders, HttpClientScramAuthenticationState state)
    {
        var values = Get(authenticationInfoHeaders, out _, null);
        // if we don't have the values, it looks insufficient
        if (values == null || !values.TryGetValue("data", out var data))
            return null;
        // A data value that does not parse ends here with null, as does missing data.
        var scramData = ScramData.FromData(data, false);
        if (scramData == null)
            return null;
        // if no algorithm, we didn't start yet, so we cannot finish either
        var scramAuthenticator = GetScramAuthenticator(state);
        if (scramAuthenticator == null)
            return null;
        // if SCRAM says it's finished, it is
        var session = state.Session;
        // Process updates the session by reference; the state is then copied with it, so the state
        // passed in is never altered.
        scramAuthenticator.Process(scramData, ref session);
        return state with { Session = session };
    }
    
    /// <summary>
    /// Processes the WWW-Authenticate challenges and updates the authentication state.
    /// </summary>
    public HttpClientScramAuthenticationState? ProcessAuthentication(IEnumerable<(string Value, ImmutableDictionary<string, string> Attributes)> wwwAuthenticateChallenges, HttpClientScramAuthenticationState? authenticationState)
    {
        // take the ones that seem something related to SCRAM
        var challenges = wwwAuthenticateChallenges.Select(ScramChallenge.CreateFromChallengeTuple).Where(_ => _ != null).ToImmutableArray()!;
        if (challenges.Length == 0)
            return null;

        // if there is no data, then we need to look if we can find a way to initiate the thing
        var challenge = challenges.FirstOrDefault(_ => _!.GetData() != null);
        // No challenge carries data, so this is the start of an exchange: any state passed in is
        // replaced by a fresh one for the first realm that has a credential.
        if (challenge?.GetData() == null)
        {
            var credential = GetCredential(challenges!);
            if (credential == null)
                return null;
            authenticationState = new HttpClientScramAuthenticationState { Algorithm = credential.Value.Challenge.Algorithm, Realm = credential.Value.Challenge.GetRealm() };
        }

        var scramAuthenticator = GetScramAuthenticator(authenticationState);
        if (scramAuthenticator == null)
            return null;

        var session = authenticationState!.Session;
        // A null challenge passes null data, which starts the exchange; a null result means
        // nothing more to send.
        var scramData = scramAuthenticator.Process(challenge?.GetData(), ref session);
        if (session != null)
            authenticationState = authenticationState with { Session = session };

        // The sid comes only from the challenge that carries data; challenges without data never
        // set it.
        if (challenge?.GetSessionId() is { } sessionID)
        {
            Logger.Debug($"SCRAM client got a sid");
            authenticationState = authenticationState with { SessionID = sessionID };
        }

        // if there is no data, then we're done...
        if (scramData != null)
        {
            // after the first exchange, we need to give a sid, not a realm
            var sessionParameter = authenticationState.SessionID == null ? "realm=" + authenticationState.Realm : "sid=" + authenticationState.SessionID;
            // Shape: "SCRAM-<algorithm> realm=<realm>, data=<base64>" until a sid is known, then
            // "SCRAM-<algorithm> sid=<sid>, data=<base64>".
            authenticationState = authenticationState with { Authorization = [$"{AuthenticationTypePrefix}{authenticationState.Algorithm} {sessionParameter}, data={scramData.LiteralBase64}"] };
        }
        return authenticationState;
    }

    private (ScramChallenge Challenge, ScramCredential Credential)? GetCredential(IEnumerable<ScramChallenge> challenges)
    {
        // Challenges without a realm pass HasCredential but are then dropped, so only a realm
        // present in the dictionary can be chosen.
        var challenge = challenges.Where(HasCredential).ToImmutableArray().FirstOrDefault(_ => _.GetRealm() != null);
        return challenge?.GetRealm() != null ? (challenge, _credentialsByRealm[challenge.GetRealm()!]) : null;
    }
    
    private bool HasCredential(ScramChallenge challenge)
    {
        // if there is not an expected realm, go on
        if (challenge.GetRealm() == null)
            return true;
        // if we don't have it, then skip it
        return _credentialsByRealm.ContainsKey(challenge.GetRealm()!);
    }

    private sealed class ScramChallenge
    {
        private string? _realm;
        private ScramData? _data;
        private string? _sessionId;

        public required string Algorithm { get; init; }

        public string? GetRealm() => _realm;

        public void SetRealm(string? realm) => _realm = realm;

        public ScramData? GetData() => _data;

        public void SetData(ScramData? data) => _data = data;

        public string? GetSessionId() => _sessionId;

        public void SetSessionId(string? sessionId) => _sessionId = sessionId;

        public static ScramChallenge? CreateFromChallengeTuple((string Value, ImmutableDictionary<string, string> Attributes) challenge)
        {
            return CreateFromChallenge(challenge.Value, challenge.Attributes);
        }

        public static ScramChallenge? CreateFromChallenge(string value, ImmutableDictionary<string, string> attributes)
        {
            if (!value.StartsWith(AuthenticationTypePrefix))
                return null;
            // The algorithm is whatever follows the prefix, e.g. "SCRAM-SHA-256" gives "SHA-256";
            // the comparison is culture-sensitive and case-sensitive.
            var challenge = new ScramChallenge { Algorithm = value[AuthenticationTypePrefix.Length..] };
            // Only the realm has its quotes trimmed here; data and sid are taken as given.
            challenge.SetRealm(ImmutableDictionary.GetValueOrDefault(attributes, "realm")?.Trim('"'));
            challenge.SetData(ScramData.FromData(ImmutableDictionary.GetValueOrDefault(attributes, "data"), false));
            challenge.SetSessionId(ImmutableDictionary.GetValueOrDefault(attributes, "sid"));
            return challenge;
        }
    }
}

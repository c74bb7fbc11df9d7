/*
 * Runs the server side of SCRAM over HTTP authorization headers, keeping each conversation's state
 * in an external session store keyed by a sid. ProcessAuthentication answers a request with a
 * realm challenge, or passes the client's SCRAM message to a cached ScramServerAuthenticator for
 * its algorithm and realm, saves the updated session and returns WWW-Authenticate or
 * Authentication-Info headers. GetAuthenticatedUser resolves a sid to a user, processing a pending
 * step if needed. GetAuthenticationInfo then emits the server signature once, governed by the
 * stored SendAuthenticationInfo flag.
 */
using GalrozaOne.Scram.Authentication;
using GalrozaOne.Scram.Log;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;

namespace GalrozaOne.Scram.Http;

/// <summary>
/// HTTP SCRAM authenticator
/// </summary>
/// <seealso cref="GalrozaOne.Scram.Http.HttpScramAuthenticator" />
public class HttpServerScramAuthenticator : HttpScramAuthenticator
{
    /// <summary>
    /// Resolves per-realm authentication information and the realms a user may use.
    /// </summary>
    private readonly IRealmScramAuthenticationInformations _authenticationInformations;
    private readonly IHttpScramSessionProvider _sessionProvider;
    private readonly IScramFactory _factory;
    /// <summary>
    /// One authenticator per (algorithm text, realm) pair, kept for this instance's lifetime;
    /// entries are never removed here.
    /// </summary>
    private readonly Dictionary<(string Algorithm, string Realm), ScramServerAuthenticator> _authenticators = new();

    /// <summary>
    /// Initializes a new instance of the Client <see cref="HttpServerScramAuthenticator"/> class.
    /// </summary>
    /// <param name="authenticationInformations">The authentication informations provider Func.</param>
    /// <param name="sessionProvider">The session provider.</param>
    /// <param name="factory">The authentication factory.</param>
    /// <param name="logger">The logger.</param>
    public HttpServerScramAuthenticator(IRealmScramAuthenticationInformations authenticationInformations, IHttpScramSessionProvider sessionProvider, IScramFactory? factory = null, Logger? logger = null)
        : base(logger)
    {
        _authenticationInformations = authenticationInformations;
        _sessionProvider = sessionProvider;
        // With no factory given, ScramFactory.Default resolves algorithm text.
        _factory = factory ?? ScramFactory.Default;
    }

    private ScramServerAuthenticator GetAuthenticator(string algorithms, string realm)
    {
        // Concurrent requests share this dictionary, so the lookup and the insert must happen
        // under one lock to give each pair a single authenticator.
        lock (_authenticators)
        {
            if (_authenticators.TryGetValue((algorithms, realm), out var authenticator))
                return authenticator;
            // Built on first use from the realm's authentication information and the factory's
            // algorithms; later calls with the same pair reuse it.
            return _authenticators[(algorithms, realm)] = new(_authenticationInformations.GetAuthenticationInformations(realm), algorithms: _factory.GetAlgorithms(algorithms));
        }
    }

    /// <summary>
    /// Gets the authenticated user, if any.
    /// </summary>
    /// <param name="authorizationHeaders">The authorization headers.</param>
    /// <returns>User and state (null = not authenticated).</returns>
    public (string User, bool SendAuthenticationInfo) GetAuthenticatedUser(IEnumerable<string> authorizationHeaders)
    {
        // Parses the header carrying the authentication prefix into key/value pairs; the algorithm
        // part of the scheme comes back in algorithmToken.
        var data = Get(authorizationHeaders, out var algorithmToken, AuthenticationTypePrefix);
        // Without a sid there is no conversation to look up, so the request counts as
        // unauthenticated.
        if (data is null || !data.TryGetValue("sid", out var sid))
            return (null, false);
        var session = _sessionProvider.TryGet(sid);
        if (session is null)
            return (null, false);
        // A finished conversation answers from stored state: the user and flag on success, nothing
        // on failure.
        if (session.Session.IsAuthenticated is not null)
            return session.Session.IsAuthenticated.Value ? (session.User, session.SendAuthenticationInfo) : (null, false);
        // Still open: the data is processed as a further step, and the flag is reread because
        // ProcessAuthenticated stores a new session.
        var authenticatedUser = ProcessAuthenticated(algorithmToken, session, data, sid);
        return (authenticatedUser, _sessionProvider.TryGet(sid)?.SendAuthenticationInfo ?? false);
    }

    private string? ProcessAuthenticated(string algorithms, HttpScramServerSession session, IReadOnlyDictionary<string, string> data, string sid)
    {
        // The realm is taken as already set by an earlier ProcessAuthentication call on this sid.
        var authenticator = GetAuthenticator(algorithms, session.Realm!);
        // Returning here leaves the stored session unchanged.
        if (!data.TryGetValue("data", out var scramText))
        {
            // end of conversation...
            return null;
        }

        // A sid already exists here, so this is not the client's first message and no header is
        // expected.
        var scramData = ScramData.FromData(scramText, expectHeader: false);
        var authenticatorSession = session.Session;
        // The response message is dropped; only the updated session state is kept.
        _ = authenticator.Process(scramData, ref authenticatorSession);
        // Setting the flag lets one later GetAuthenticationInfo call return the server signature.
        session = session with
        {
            Session = authenticatorSession,
            SendAuthenticationInfo = true,
        };
        // Without this Set the store would keep the state from before this step.
        _sessionProvider.Set(sid, session);
        return session.Session.IsAuthenticated.GetValueOrDefault() ? session.User : null;
    }

    /// <summary>
    /// Processes the authentication.
    /// </summary>
    /// <param name="authorizationHeaders">The authorization headers.</param>
    /// <param name="user">The user.</param>
    /// <returns>Headers that can be added to the answer.</returns>
    public IReadOnlyDictionary<string, string>? ProcessAuthentication(IEnumerable<string> authorizationHeaders, string? user)
    {
        var data = Get(authorizationHeaders, out var authorizationAlgorithms, AuthenticationTypePrefix);
        // No SCRAM data means negotiation is just starting, so the reply lists the user's realms
        // and algorithms, or is null.
        if (data is null || !data.TryGetValue("data", out var scramText))
        {
            // we could validate this header...
            var realms = GetRealms(user);
            if (realms is not null)
                Logger.Debug($"HTTP server authenticator: returning realms {string.Join(", ", realms.Values)}");
            else
                Logger.Debug($"HTTP server authenticator: can not provide realms (user={user})");
            return realms;
        }

        // A message without a sid starts a conversation; only that first message is parsed
        // expecting its header.
        var isFirst = !data.TryGetValue("sid", out var sid);
        var scramData = ScramData.FromData(scramText, isFirst);

        sid ??= NewSID(user);
        // A new session's user is the caller's user when given, else the user named in the SCRAM
        // message.
        var session = _sessionProvider.TryGet(sid) ?? new HttpScramServerSession { User = user ?? scramData.User };

        // A conversation that has ended and already had its authentication info sent is not
        // continued, so its sid is refused.
        if (session.Session.IsAuthenticated is not null && !session.SendAuthenticationInfo)
            return Error("1");

        // A realm in the header replaces the stored one; otherwise the realm from an earlier step
        // is kept.
        if (data.TryGetValue("realm", out var realm))
            session = session with { Realm = realm };
        if (session.Realm is null)
            return Error("2");

        var authenticatorSession = session.Session;
        // Process advances the local session copy through ref and returns the message to send, or
        // null when the step fails.
        var responseScramData = GetAuthenticator(authorizationAlgorithms, session.Realm).Process(scramData, ref authenticatorSession);
        if (responseScramData is null)
            return Error("3");

        // anti flood ;)
        Sleep();

        // Stored before answering so the next step with this sid continues from this state.
        session = session with { Session = authenticatorSession };
        _sessionProvider.Set(sid, session);
        var response = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var literalData = $"sid={sid}, data={responseScramData.LiteralBase64}";
        // Success sends the server message as Authentication-Info; otherwise it goes back as a new
        // challenge in the form "{prefix}{algorithms} sid=…, data=…".
        if (session.Session.IsAuthenticated.GetValueOrDefault())
            response["Authentication-Info"] = literalData;
        else
            response["WWW-Authenticate"] = $"{AuthenticationTypePrefix}{authorizationAlgorithms} {literalData}";
        return response;
    }

    /// <summary>
    /// In DEBUG builds ErrorDebug fills a one-entry X-SCRAM-Debug header with the code; elsewhere
    /// that call is removed and the result is null.
    /// </summary>
    private static IReadOnlyDictionary<string, string>? Error(string error)
    {
        IReadOnlyDictionary<string, string>? dictionary = null;
        ErrorDebug(ref dictionary, error);
        return dictionary;
    }

    /// <summary>
    /// Conditional on DEBUG, so calls vanish in other builds; it writes through ref because a
    /// conditional method must return void.
    /// </summary>
    [Conditional("DEBUG")]
    private static void ErrorDebug(ref IReadOnlyDictionary<string, string>? dictionary, string error)
        => dictionary = new Dictionary<string, string> { { "X-SCRAM-Debug", error } };

    /// <summary>
    /// Gets the new sid.
    /// </summary>
    /// <param name="user">The user.</param>
    /// <returns>sid</returns>
    private string NewSID(string? user)
    {
        // The session provider creates the id and receives the user, which may be null.
        var sid = _sessionProvider.NewID(user);
        Logger.Debug($"Generating new sid for user {user}");
        return sid;
    }

    /// <summary>
    /// Gets the authentication information.
    /// </summary>
    /// <param name="authorizationHeaders">The authorization headers.</param>
    /// <returns>Headers.</returns>
    public IReadOnlyDictionary<string, string>? GetAuthenticationInfo(IReadOnlyCollection<string> authorizationHeaders)
    {
        var authorization = Get(authorizationHeaders, out var _, AuthenticationTypePrefix);
        if (authorization is null || !authorization.TryGetValue("sid", out var sid))
            return Error($"4: headers={string.Join(" ", authorizationHeaders)} (count={authorizationHeaders.Count}), authorizationInfo={(authorization is null ? "null" : "existing")}");
        var session = _sessionProvider.TryGet(sid);
        // The signature is sent only after ProcessAuthenticated has set the flag.
        if (session is null || !session.SendAuthenticationInfo)
            return Error("5");
        // Clearing the flag first makes a repeat call fail with code 5.
        session = session with { SendAuthenticationInfo = false };
        _sessionProvider.Set(sid, session);
        // The reply carries only the server signature from the finished session.
        var scramData = new ScramData { ServerSignature = session.Session.ServerSignature! };
        var response = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Authentication-Info"] = "sid=" + sid + ", data=" + scramData.LiteralBase64
        };
        return response;
    }

    /// <summary>
    /// Provides anti-flood by waiting a given time
    /// </summary>
    [Conditional("RELEASE")]
    static void Sleep() => System.Threading.Thread.Sleep(1000);

    /// <summary>
    /// Builds the opening challenge with one entry per realm and per algorithm entry that realm
    /// holds for this user, comma-joined; realms a and b each with SHA-256 give SCRAM-SHA-256
    /// realm="a", SCRAM-SHA-256 realm="b".
    /// </summary>
    IReadOnlyDictionary<string, string>? GetRealms(string? user)
    {
        // An empty user gives null, as does a user with no realms.
        if (string.IsNullOrEmpty(user))
            return null;
        var realms = _authenticationInformations.GetRealms(user);
        if (realms.Count == 0)
            return null;
        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["WWW-Authenticate"] = string.Join(", ", realms.SelectMany(realm => _authenticationInformations.GetAuthenticationInformations(realm).GetAuthenticationInformation(user)
                .Select(algorithm => $"SCRAM-{algorithm.Value.AlgorithmName} realm=\"{realm}\"")))
        };
    }
}

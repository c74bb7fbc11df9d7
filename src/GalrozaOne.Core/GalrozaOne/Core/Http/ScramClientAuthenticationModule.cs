/*
 * Adds SCRAM authentication for one account to outgoing HTTP requests and keeps the exchange's
 * progress in the HTTP environment between requests. Before a request is written, the stored
 * session state is turned into an Authorization header. A 401 response feeds the WWW-Authenticate
 * challenges to the authenticator, sets new Authorization headers and asks for a resend. Other
 * responses with an unverified state have their Authentication-Info header checked to verify the
 * server. Sessions are looked up in the request bag and then the parameter bag, and each state
 * change is made on a clone that is then saved back.
 */
using GalrozaOne.Http;
using GalrozaOne.Http.Security;
using GalrozaOne.Log;
using JetBrains.Annotations;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Scram.Authentication;
using GalrozaOne.Scram.Http;
using GalrozaOne.Scram.Log;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Http;

/// <summary>
/// SCRAM client authentication module.
/// Stores the authentication state between requests.
/// </summary>
/// <seealso cref="IHttpRequestClientModule" />
public class ScramClientAuthenticationModule : IHttpRequestClientModule
{
    /// <summary>
    /// Key under which the session is stored in both the request bag and the parameter bag.
    /// </summary>
    private const string SessionKey = "ScramClientAuthenticationModule";

    /// <summary>
    /// Built once in the constructor and shared by every request this module handles.
    /// </summary>
    private readonly HttpClientScramAuthenticator _authenticator;
    private readonly string _accountName;

    /// <summary>
    /// Initializes a new instance of the <see cref="ScramClientAuthenticationModule"/> class.
    /// </summary>
    /// <param name="authenticationKey">The authentication key.</param>
    public ScramClientAuthenticationModule(CoreAuthenticationKey authenticationKey)
    {
        _accountName = authenticationKey.Name;
        // The authenticator receives one credential, keyed by the key's realm, for the key's
        // account name.
        var credentials = new Dictionary<string, ScramCredential>();
        var realm = authenticationKey.AuthenticationKey.Realm;
        var password = authenticationKey.AuthenticationKey.Password;
        credentials[realm] = new ScramCredential(authenticationKey.Name, password.AsSpan());
        _authenticator = new HttpClientScramAuthenticator(
            ScramFactory.Default,
            credentials,
            new Logger(Log9.WriteDebug, Log9.WriteWarning, Log9.WriteError));
    }

    /// <summary>
    /// Same text as SessionKey, but it is a separate literal, so changing one does not change the
    /// other.
    /// </summary>
    string IHttpRequestClientModule.ID => "ScramClientAuthenticationModule";

    private static HttpEnvironmentBag GetParameterBag(HttpEnvironment environment)
    {
        return environment.Parameter;
    }

    private static HttpEnvironmentBag GetRequestBag(HttpEnvironment environment)
    {
        return environment.Request;
    }

    /// <summary>
    /// Returns the session only if its stored user name equals userName. A null session or a
    /// session for another user yields null, so the caller starts over.
    /// </summary>
    private static ScramSession? MatchUserName(ScramSession? session, string userName)
    {
        var sessionUserName = session is null ? null : session.GetUserName();
        return sessionUserName == userName ? session : null;
    }

    /// <summary>
    /// Never returns null: the request bag wins over the parameter bag, and if neither holds a
    /// session for userName, a fresh session with no state is created but not stored.
    /// </summary>
    private static ScramSession GetSession(HttpEnvironment environment, string userName)
    {
        var session = MatchUserName(GetRequestBag(environment).Get<ScramSession?>(() => null, SessionKey, null), userName);
        if (session is null)
        {
            session = MatchUserName(GetParameterBag(environment).Get<ScramSession?>(() => null, SessionKey, null), userName);
            if (session is null)
            {
                session = new ScramSession();
                session.SetUserName(userName);
            }
        }

        return session;
    }

    /// <summary>
    /// Nulls the entry in both bags so that a later GetSession cannot pick up either one.
    /// </summary>
    private static void ClearSession(HttpEnvironment environment)
    {
        GetRequestBag(environment).Set<ScramSession?>(SessionKey, null);
        GetParameterBag(environment).Set<ScramSession?>(SessionKey, null);
    }

    /// <summary>
    /// A fully authenticated session moves to the parameter bag and is removed from the request
    /// bag. A session whose IsAuthenticated is false or null stays only in the request bag, and the
    /// parameter bag is left as it was.
    /// </summary>
    private static void SaveSession(HttpEnvironment environment, [NotNull] ScramSession session)
    {
        var state = session.GetAuthenticationState();
        // IsAuthenticated is nullable; only an explicit true counts here, so null (server not yet
        // verified) is treated as not authenticated.
        var isAuthenticated = state is not null && state.IsAuthenticated == true;

        if (isAuthenticated)
        {
            GetParameterBag(environment).Set(SessionKey, session);
            GetRequestBag(environment).Set<ScramSession?>(SessionKey, null);
        }
        else
        {
            GetRequestBag(environment).Set(SessionKey, session);
        }
    }

    void IHttpRequestClientModule.OnBeforeWriteRequest(HttpRequest request, IHttpClient client, HttpEnvironment environment)
    {
        // This header is sent on every request, even when no Authorization can be produced yet.
        request.SetHeader("X-GalrozaOne-Challenge-Account", _accountName);
        // For a fresh session the state is null, and the authenticator may then return null, in
        // which case no Authorization header is set.
        var authorization = _authenticator.GetAuthorization(GetSession(environment, _accountName)?.GetAuthenticationState());
        if (authorization != null)
        {
            request.SetHeader("Authorization", authorization);
        }
    }

    bool IHttpRequestClientModule.ResendRequest(HttpRequest request, HttpResponse response, IHttpClient client, HttpEnvironment environment)
    {
        var session = GetSession(environment, _accountName);
        // A 401 always causes a resend, because Authenticate returns true in every case.
        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            var stopwatch = Stopwatch.StartNew();
            var resent = Authenticate(request, response, environment, session);
            Log9Utility.WriteDebugPerformance(stopwatch, $"Sending authentication, is auth={session.GetAuthenticationState()?.IsAuthenticated}, sid={session.GetAuthenticationState()?.SessionID}");
            return resent;
        }

        // Without any SCRAM state, there is nothing to verify on a non-401 response.
        if (session.GetAuthenticationState() is null)
        {
            return false;
        }

        var isAuthenticated = session.GetAuthenticationState()?.IsAuthenticated;
        // A null IsAuthenticated means the client has sent its proof but has not yet checked the
        // server's reply. The Authentication-Info header is checked once, and the resulting state
        // is saved. True or false values are left untouched.
        if (!isAuthenticated.HasValue)
        {
            var authenticationInfo = response.GetHeaders("Authentication-Info", false).Read();
            var state = _authenticator.IsServerAuthenticated(authenticationInfo, session.GetAuthenticationState());
            // The state is changed on a clone so the object already stored in a bag is not
            // mutated; SaveSession then puts the clone in place.
            var updatedSession = session.Clone();
            updatedSession.SetAuthenticationState(state);
            session = updatedSession;
            SaveSession(environment, session);
        }

        return false;
    }

    /// <summary>
    /// Always returns true so the caller resends the request with the new Authorization headers.
    /// </summary>
    private bool Authenticate(HttpRequest request, HttpResponse response, HttpEnvironment environment, ScramSession session)
    {
        var currentState = session.GetAuthenticationState();
        var isAuthenticated = currentState is not null && currentState.IsAuthenticated == true;

        // A 401 after a completed exchange means the stored authentication is no longer accepted.
        // Both bags are cleared, and a new exchange starts from an empty session.
        if (isAuthenticated)
        {
            ClearSession(environment);
            var newSession = new ScramSession();
            newSession.SetUserName(_accountName);
            session = newSession;
        }

        request.SetHeader("X-GalrozaOne-Challenge-Account", _accountName);
        // Each challenge is reduced to its scheme name and parameters before being handed to the
        // authenticator together with the current state.
        var challenges = WwwAuthenticateChallenge.Parse(response.GetHeaders("WWW-Authenticate", true))
            .Select(challenge => (challenge.Name, challenge.Parameters));
        var updatedSession = session.Clone();
        updatedSession.SetAuthenticationState(_authenticator.ProcessAuthentication(challenges, session.GetAuthenticationState()));
        session = updatedSession;
        if (session.GetAuthenticationState()?.Authorization != null)
        {
            // All old Authorization headers are removed before adding the new ones, so values from
            // the previous attempt are not sent again.
            request.RemoveHeader("Authorization");
            foreach (var authorization in session.GetAuthenticationState().Authorization)
            {
                request.AddHeader("Authorization", authorization);
            }
        }

        AddDebugInformation(request, response, environment, session);
        SaveSession(environment, session);
        return true;
    }

    /// <summary>
    /// Calls to this method are removed from builds that do not define DEBUG.
    /// </summary>
    [Conditional("DEBUG")]
    private static void AddDebugInformation(HttpRequest request, HttpResponse response, HttpEnvironment environment, ScramSession session)
    {
        request.SetHeader("X-SCRAM-Debug-Thread", Fiber.Current.NativeID?.ToNeutralString());
        // Passes a function that adds one to the stored count, and writes the returned value into
        // the count header.
        var authenticationCount = environment.Request.Get<int>("X-SCRAM-Debug-Auth-Count", (int count) => count + 1);
        request.SetHeader("X-SCRAM-Debug-Auth-Count", authenticationCount.ToNeutralString());
        var authorization = string.Join(System.Environment.NewLine, request.GetHeaders("Authorization", false));
        var challenge = string.Join(System.Environment.NewLine, response.GetHeaders("WWW-Authenticate", false));
        var history = session.History;
        // History starts as null on a new session and is created on first use. A clone shares the
        // same list object, so entries added here also appear in the session it was cloned from.
        if (history == null)
        {
            history = new List<(string, string)>();
            session.History = history;
        }

        history.Add((authorization, challenge));
    }

    /// <summary>
    /// Mutable holder for one account's SCRAM state, user name and debug history, with value
    /// equality over those three fields.
    /// </summary>
    private sealed class ScramSession : IEquatable<ScramSession>
    {
        private HttpClientScramAuthenticationState? _state;
        private string? _userName;
        private List<(string, string)>? _history;

        public ScramSession()
        {
        }

        private ScramSession(ScramSession original)
        {
            _state = original._state;
            _userName = original._userName;
            // A shallow copy: the state and history objects are shared with the original, not
            // copied.
            _history = original._history;
        }

        public HttpClientScramAuthenticationState? GetAuthenticationState() => _state;

        public void SetAuthenticationState(HttpClientScramAuthenticationState? state)
        {
            _state = state;
        }

        public string? GetUserName() => _userName;

        public void SetUserName(string? userName)
        {
            _userName = userName;
        }

        [CanBeNull]
        public List<(string, string)>? History
        {
            get => _history;
            set => _history = value;
        }

        public ScramSession Clone() => new ScramSession(this);

        /// <summary>
        /// Produces text of the form "Session { State = …, UserName = …, History = … }".
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder("Session");
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }

            builder.Append('}');
            return builder.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            builder.Append("State = ");
            builder.Append(GetAuthenticationState());
            builder.Append(", UserName = ");
            builder.Append(GetUserName());
            builder.Append(", History = ");
            builder.Append((object?)History);
            return true;
        }

        public static bool operator !=(ScramSession? left, ScramSession? right) => !(left == right);

        public static bool operator ==(ScramSession? left, ScramSession? right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            return left is not null && left.Equals(right);
        }

        public override int GetHashCode()
        {
            // Record-style hash: each field's hash is added and the running total is multiplied by
            // -1521134295. A null field uses the comparer's hash for null.
            var hash = EqualityComparer<Type>.Default.GetHashCode(typeof(ScramSession)) * -1521134295;
            hash = (hash + EqualityComparer<HttpClientScramAuthenticationState?>.Default.GetHashCode(_state!)) * -1521134295;
            hash = (hash + EqualityComparer<string?>.Default.GetHashCode(_userName!)) * -1521134295;
            return hash + EqualityComparer<List<(string, string)>?>.Default.GetHashCode(_history!);
        }

        public override bool Equals(object? obj) => Equals(obj as ScramSession);

        public bool Equals(ScramSession? other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (other is null)
            {
                return false;
            }

            // History is compared with the default comparer for List, which compares references,
            // so two sessions are equal only if they share the same list or both have none.
            return EqualityComparer<HttpClientScramAuthenticationState?>.Default.Equals(_state, other._state)
                   && EqualityComparer<string?>.Default.Equals(_userName, other._userName)
                   && EqualityComparer<List<(string, string)>?>.Default.Equals(_history, other._history);
        }
    }
}

using GalrozaOne.Cache;
using GalrozaOne.Http;
using GalrozaOne.Log;
using GalrozaOne.Scram.Authentication;
using GalrozaOne.Scram.Http;
using GalrozaOne.Scram.Log;
using GalrozaOne.Scram.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using GalrozaOne.IO.FS9;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Http
{
    /// <summary>
    /// A SCRAM authentication module
    /// </summary>
    public class ScramHttpServerAuthenticationModule : IHttpServerModule, IHttpScramSessionProvider
    {
        private readonly string _domain;
        private readonly HttpServerScramAuthenticator _scramAuthenticator;
        /// <summary>
        /// The sessions
        /// </summary>
        private ICache<string, HttpScramServerSession>? _sessions;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScramHttpServerAuthenticationModule" /> class.
        /// </summary>
        /// <param name="authenticationInformations">The authentication informations.</param>
        /// <param name="domain">The domain.</param>
        public ScramHttpServerAuthenticationModule([NotNull] IRealmScramAuthenticationInformations authenticationInformations, string domain)
        {
            _domain = domain;
            _scramAuthenticator = new(authenticationInformations, this, ScramFactory.Default, new Logger(Log9.WriteDebug, Log9.WriteWarning, Log9.WriteError));
        }

        /// <summary>
        /// Processes the WWW authenticate.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="context">The context.</param>
        void IHttpServerModule.OnRequestReceived(HttpRequest request, HttpRequestContext context)
        {
            // Exceptions are swallowed so a malformed Authorization header never fails the request
            // here.
            try
            {
                // Item1 is the authenticated user; when it is null the request is left
                // unauthenticated for other modules.
                var authenticatedUser = _scramAuthenticator.GetAuthenticatedUser(request.GetHeaders("Authorization")).Item1;
                if (authenticatedUser == null)
                    return;
                context.SetAuthenticatedUser(authenticatedUser, _domain);
            }
            catch
            {
                // let someone else handle this
            }
        }

        /// <summary>
        /// Processes the end of request.
        /// </summary>
        /// <param name="httpRequest">The http request.</param>
        /// <param name="response">The response.</param>
        /// <param name="context">The context.</param>
        void IHttpServerModule.OnBeforeWriteResponse(HttpRequest httpRequest, HttpResponse response, HttpRequestContext context)
        {
            try
            {
                // Any response other than 401 only gets authentication info added, and only when
                // the request carried a completed exchange; 401 responses instead get the next
                // challenge headers.
                if (response.StatusCode != System.Net.HttpStatusCode.Unauthorized)
                {
                    // check if auth done
                    var currentHeaders = httpRequest.GetHeaders("Authorization").Read();
                    // Item2 of the result gates whether the final authentication info is sent
                    // back.
                    if (!_scramAuthenticator.GetAuthenticatedUser(currentHeaders).Item2)
                        return;
                    var authenticationInfo = _scramAuthenticator.GetAuthenticationInfo(currentHeaders);
                    if (authenticationInfo == null)
                        return;
                    foreach (var info in authenticationInfo)
                        response.AddHeader(info.Key, info.Value);
                    return;
                }

                // Reached only for 401 responses, where the challenge step is computed from the
                // request's Authorization headers.
                var headers = ProcessScram(httpRequest);
                if (headers == null)
                    return;

                foreach (var header in headers)
                    response.AddHeader(header.Key, header.Value);
            }
            catch
            {
                // let someone else handle this
            }
        }

        /// <summary>
        /// Sets the debug header.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="value">The value.</param>
        [Conditional("DEBUG")]
        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private static void SetDebugHeader(HttpHeader request, string value)
        {
            // Compiled in only for DEBUG builds, so calls vanish in release.
            request.AddHeader("X-SCRAM-Debug", value);
        }

        /// <summary>
        /// Processes the SCRAM authentication.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        private IReadOnlyDictionary<string, string>? ProcessScram(HttpRequest request)
        {
            // The account header may be absent; it is passed through as is to the authenticator.
            var account = request.GetHeader("X-GalrozaOne-Challenge-Account");
            var stopWatch = Stopwatch.StartNew();
            var result = _scramAuthenticator.ProcessAuthentication(request.GetHeaders("Authorization"), account);
            // Logs only the header names produced, never their values, along with the elapsed
            // time.
            Log9Utility.WriteDebugPerformance(stopWatch, $"Sending authentication, is auth={string.Join(',', result?.Keys ?? Array.Empty<string>())}");
            return result;
        }

        /// <summary>
        /// Gets the sessions.
        /// </summary>
        /// <value>
        /// The sessions.
        /// </value>
        private ICache<string, HttpScramServerSession> GetSessionsCache()
        {
            // The cache is built on first use rather than in the constructor; sessions live one
            // hour with sliding expiration, so each access to a pending exchange extends its
            // lifetime.
            _sessions ??= CreateSessionsCache(1.Hours(), true);
            return _sessions;
        }

        /// <summary>
        /// Creates the sessions cache, a memory cache backed by a persistent file cache.
        /// </summary>
        /// <param name="lifetime">The lifetime.</param>
        /// <param name="slidingExpiration">if set to <c>true</c>, expiration is sliding.</param>
        /// <returns></returns>
        private static ICache<string, HttpScramServerSession> CreateSessionsCache(TimeSpan lifetime, bool slidingExpiration)
        {
            // The memory level holds at most 1000 sessions.
            ICache<string, HttpScramServerSession> memoryCache = new MemoryCache<string, HttpScramServerSession>(lifetime, slidingExpiration, 1000, true, null);
            ICache<string, HttpScramServerSession> fileCache = new StringKeyPersistentFileCache9<HttpScramServerSession>("scram", lifetime, slidingExpiration,
                Serializer.CreateGalrozaOneJsonDataContractSerializer(JsonFormatterOptions.NoSpace | JsonFormatterOptions.NoNewLine, DataContractSerializationMapperOptions.Default),
                null, null, CacheTargetDirectory.Temp);
            // Memory is the first level and the persistent file cache the second, so a session set
            // here remains in the file cache after the memory level has dropped it.
            return CacheFactory.AsLevel1To(memoryCache, fileCache, null);
        }

        /// <summary>
        /// Clears the sessions.
        /// </summary>
        protected virtual void ClearSessions()
        {
            GetSessionsCache().Clear();
        }

        #region IHttpScramSessionProvider

        /// <summary>
        /// Gets the session.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        HttpScramServerSession? IHttpScramSessionProvider.TryGet(string id)
        {
            return GetSessionsCache().TryGet(id, out var session) ? session : null;
        }

        /// <summary>
        /// Adds the session.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="session">The session.</param>
        void IHttpScramSessionProvider.Set(string id, HttpScramServerSession session)
        {
            GetSessionsCache().Set(id, session);
        }

        /// <summary>
        /// Gets a new ID.
        /// </summary>
        /// <returns></returns>
        public string NewID(string user)
        {
            // A 40-character id drawn from 36 lowercase letters and digits; the user argument does
            // not affect it.
            return RandomString.New(40, "abcdefghijklmnopqrstuvwxyz0123456789");
        }

        #endregion
    }
}

using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using GalrozaOne.Annotations;
using GalrozaOne.Cache;
using GalrozaOne.Core.Net.Http.Security;
using GalrozaOne.Http;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.Net;
using GalrozaOne.Net.Http.Rest;
using GalrozaOne.Net.Utility;
using GalrozaOne.Utility;
using System;
using System.Linq.Expressions;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Backup.Setup;
using GalrozaOne.Backup.Utility;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Http.IO.ContentStream;
using GalrozaOne.IO.FS9;
using GalrozaOne.Localization;

namespace GalrozaOne.Backup
{
    /// <summary>
    /// Handles session-based authentication
    /// </summary>
    /// <seealso cref="RestRequestHandler" />
    public class SessionAuthenticationRestRequestHandler : RestRequestHandler
    {
        /// <summary>
        /// The HTTP identity provider
        /// </summary>
        private readonly IHttpIdentityProvider _httpIdentityProvider;
        /// <summary>
        /// The agent boot configuration
        /// </summary>
        private readonly AgentBootConfiguration _agentBootConfiguration;
        /// <summary>
        /// The cache
        /// </summary>
        private readonly ICache<string, IDictionary<string, object>> _cache =
            new MemoryCache<string, IDictionary<string, object>>(10.Minutes());
        /// <summary>
        /// The cookie parser
        /// </summary>
        private readonly CookieParser _cookieParser = new CookieParser();

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionAuthenticationRestRequestHandler"/> class.
        /// </summary>
        /// <param name="httpIdentityProvider">The HTTP identity provider.</param>
        /// <param name="agentBootConfiguration">The agent boot configuration.</param>
        public SessionAuthenticationRestRequestHandler(IHttpIdentityProvider httpIdentityProvider, AgentBootConfiguration agentBootConfiguration)
            : base(true)
        {
            _httpIdentityProvider = httpIdentityProvider;
            _agentBootConfiguration = agentBootConfiguration;
        }

        private IHttpIdentityProvider HttpIdentityProvider => _httpIdentityProvider;

        private AgentBootConfiguration AgentBootConfiguration => _agentBootConfiguration;

        /// <summary>
        /// Called after the REST method is invoked.
        /// </summary>
        /// <param name="httpResponse">The HTTP response.</param>
        /// <param name="invokedMethod">The method that was invoked</param>
        protected override void PostInvoke(HttpResponse httpResponse, MethodInfo invokedMethod)
        {
            // Methods marked with the offline cache attribute get a zero max-age so responses are
            // revalidated on each request.
            var offlineCache = invokedMethod.GetCustomAttribute<OfflineCacheAttribute>();
            if (offlineCache != null)
                httpResponse.CacheControl = new HttpCacheControlType { MaxAge = TimeSpan.Zero };
        }

        /// <summary>Authorizes the request, depending on the method.</summary>
        /// <param name="httpRequest"></param>
        /// <param name="httpResponse"></param>
        /// <param name="method"></param>
        /// <param name="context"></param>
        /// <param name="parameters">request file-system parameters.</param>
        /// <returns><c>true</c>, if allow is passed, <c>false</c> otherwise.</returns>
        protected override bool Allow(HttpRequest httpRequest, HttpResponse httpResponse, RestMethod method, HttpRequestContext context, Dictionary<string, RestArgument> parameters)
        {
            // The session id may come from either the Cookie or the X-Cookie header; it is read
            // before any branch so every path below can use it.
            var sessionId = GetSessionId(httpRequest);

            // A null client endpoint counts as remote, so only a known loopback address enables
            // the local-machine shortcut.
            var isLocalhost = context.ClientEndPoint != null && context.ClientEndPoint.Address.GetAddressRange() ==
                              IPAddressRange.Loopback;
            // Localhost and SessionData are set on every request, before any early return, so
            // nothing from a previous request carries over to this one.
            HttpIdentityProvider.Localhost = isLocalhost;
            HttpIdentityProvider.SessionData = new ConcurrentDictionary<string, object>();
            // Local callers skip session and account checks entirely for methods that allow it.
            if (method.AuthenticationType == RestMethodAuthenticationType.AnonymousLocalOrWwwAuthenticate && isLocalhost)
                return true;
            // A session found in the cache authorizes the request without an authenticated account
            // name, and its stored data becomes the request's session data.
            if (method.AuthenticationType == RestMethodAuthenticationType.Session &&
                !sessionId.IsNullOrEmpty() && _cache.TryGet(sessionId, out var dictionary))
            {
                HttpIdentityProvider.SessionData = dictionary;
                return true;
            }


            // Without an authenticated user name only anonymous methods are allowed; the session
            // cache is not touched.
            var accountName = AccountName.FromLocalFullName(context.AuthenticatedUserName);
            if (accountName == null)
                // if anonymous is allowed, redirect elsewhere will be done afterwards
                return method.AuthenticationType == RestMethodAuthenticationType.None;

            // The provider gets the core account only when the caller is that account; anyone else
            // gets null so a previous value is not reused.
            if (accountName == AgentBootConfiguration.CoreAccount?.AccountName)
                HttpIdentityProvider.CoreAccount = AgentBootConfiguration.CoreAccount;
            else
                HttpIdentityProvider.CoreAccount = null;
            // An authenticated caller with a session id creates or refreshes its cache entry,
            // seeded with its own id under "ID"; entries otherwise drop out after ten minutes.
            if (!sessionId.IsNullOrEmpty())
                HttpIdentityProvider.SessionData = _cache.Get(sessionId, _ => new ConcurrentDictionary<string, object> { ["ID"] = sessionId });
            return true;
        }

        /// <summary>
        /// Gets the session id from the HTTP header.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <returns></returns>
        private string GetSessionId(HttpHeader header)
        {
            // Both headers are joined with ";" so one parse covers them; a missing SessionID
            // yields null.
            var cookie = _cookieParser.ParseCookie(header["Cookie"] + ";" + header["X-Cookie"])["SessionID"];
            return cookie?.Value;
        }
    }
}

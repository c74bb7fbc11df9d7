/*
 * Builds HttpClient instances aimed at Microsoft Graph that carry an OAuth bearer token obtained
 * from the sign-in service. GetAuthenticatedHttpClient first treats the credential's password as a
 * refresh token; if the credential does not qualify, it runs a client-credentials grant for a
 * tenant taken from the credential. Every client comes from CreateHttpClient, which adds the
 * optional proxy, timeout and handler override. RefreshUserToken exchanges a stored refresh token
 * for a new credential, and ParseRetryAfter converts Retry-After header values into delays.
 */
using GalrozaOne.AzureFileSystem.Common;
using GalrozaOne.AzureFileSystem.Http;
using GalrozaOne.AzureFileSystem.Models;
using GalrozaOne.Http;
using GalrozaOne.Log;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;

namespace GalrozaOne.AzureFileSystem.Helper
{
    public static class HttpClientHelper
    {
        /// <summary>
        /// Serializes every GetAuthenticatedHttpClient call, including its network requests and
        /// retry sleeps, so one slow sign-in blocks other callers.
        /// </summary>
        static readonly object SyncRoot = new object();

        /// <summary>
        /// Base address of Microsoft Graph; the environment variable GALROZAONE_AZURE_GRAPH_URI points it elsewhere.
        /// </summary>
        public static Uri GraphUri { get; set; } = new Uri(Environment.GetEnvironmentVariable("GALROZAONE_AZURE_GRAPH_URI") is { Length: > 0 } uri ? uri : "https://graph.microsoft.com/v1.0/");

        /// <summary>
        /// Base address of the sign-in service; the environment variable GALROZAONE_AZURE_LOGIN_URI points it elsewhere.
        /// </summary>
        public static Uri LoginUri { get; set; } = new Uri(Environment.GetEnvironmentVariable("GALROZAONE_AZURE_LOGIN_URI") is { Length: > 0 } uri ? uri : "https://login.microsoftonline.com/");

        /// <summary>
        /// Returns the client together with the token expiry. The refresh path either returns or
        /// throws, so the client-credentials path runs only when the username or the password is
        /// empty.
        /// </summary>
        public static (HttpClient HttpClient, DateTime Expiry) GetAuthenticatedHttpClient(PasswordCredential credential, Func<string> getClientID, Func<string> getSecretID, ProxyConfiguration proxyConfiguration = null, TimeSpan? retryTimeout = null, HttpMessageHandler messageHandlerOverride = null)
        {
            lock (SyncRoot)
            {
                var clientID = getClientID();
                var secretID = getSecretID();
                // Returns null only when HasRefreshToken is false; a rejected refresh token throws
                // from here instead of falling through.
                var httpClient = TryCredentialAsRefreshToken(credential, clientID, secretID, retryTimeout, proxyConfiguration, messageHandlerOverride);
                if (httpClient != null)
                    return httpClient.Value;

                httpClient = TryCredentialAsExpirableToken(credential, clientID, getSecretID(), retryTimeout, proxyConfiguration, messageHandlerOverride);
                if (httpClient != null)
                    return httpClient.Value;

                // Reached when the credential is null or both its username and password are empty.
                throw new AuthenticationException("Anonymous account can’t log in");
            }
        }

        /// <summary>
        /// Only a handler created here is disposed with the client; a caller-supplied handler stays
        /// alive and can serve several clients. Without retryTimeout the HttpClient default timeout
        /// applies.
        /// </summary>
        public static HttpClient CreateHttpClient(Uri baseAddress, ProxyConfiguration proxy = null, TimeSpan? retryTimeout = null, HttpMessageHandler messageHandler = null)
        {
            var ownsHandler = messageHandler == null;
            messageHandler ??= CreateHttpClientHandler(baseAddress, proxy, retryTimeout);
            var httpClient = new HttpClient(messageHandler, ownsHandler) { BaseAddress = baseAddress };
            if (retryTimeout.HasValue)
                httpClient.Timeout = retryTimeout.Value;
            return httpClient;
        }

        /// <summary>
        /// Redirects are not followed, so a redirect comes back as the response itself. The proxy
        /// is switched on only when one was built.
        /// </summary>
        private static HttpClientHandlerAzureFS9 CreateHttpClientHandler(Uri baseAddress, ProxyConfiguration proxy, TimeSpan? retryTimeout)
        {
            var webProxy = MakeWebProxy(baseAddress, proxy);
            var httpClientHandler =
                new HttpClientHandlerAzureFS9
                {
                    Proxy = webProxy,
                    UseProxy = webProxy != null,
                    RetryTimeout = retryTimeout,
                    AllowAutoRedirect = false,
                };
            return httpClientHandler;
        }

        /// <summary>
        /// Yields no proxy unless HttpProxy is configured; otherwise the whole configuration is
        /// wrapped in ProxyAdapter.
        /// </summary>
        private static System.Net.IWebProxy MakeWebProxy(Uri uri, ProxyConfiguration proxyConfiguration)
        {
            var httpProxy = proxyConfiguration?.HttpProxy;
            if (httpProxy == null) return null;
            return new ProxyAdapter(proxyConfiguration);
        }

        /// <summary>
        /// True when either the username or the password is non-empty; a null credential gives
        /// false.
        /// </summary>
        internal static bool HasUserNameAndPassword(PasswordCredential passwordCredential)
        {
            var username = passwordCredential?.UserName;
            if (string.IsNullOrEmpty(username))
            {
                var password = passwordCredential?.Password;
                return !string.IsNullOrEmpty(password);
            }
            return true;
        }

        /// <summary>
        /// True only when both the username and the password are non-empty.
        /// </summary>
        internal static bool HasRefreshToken(PasswordCredential passwordCredential)
        {
            var username = passwordCredential?.UserName;
            if (!string.IsNullOrEmpty(username))
            {
                var password = passwordCredential?.Password;
                return !string.IsNullOrEmpty(password);
            }
            return false;
        }

        /// <summary>
        /// Will fail if credential isn’t a refresh token
        /// </summary>
        private static (HttpClient HttpClient, DateTime Expiry)? TryCredentialAsRefreshToken(PasswordCredential passwordCredential, string clientID, string secretID, TimeSpan? retryTimeout, ProxyConfiguration proxyConfiguration, HttpMessageHandler messageHandlerOverride)
        {
            if (!HasRefreshToken(passwordCredential)) return null;
            var token = RefreshAuthenticationToken(new AuthenticationToken { RefreshToken = passwordCredential.Password }, clientID, secretID, proxyConfiguration, retryTimeout, messageHandlerOverride);

            return AcceptToken(token, retryTimeout, proxyConfiguration, messageHandlerOverride);
        }

        /// <summary>
        /// Will fail if credential isn’t an expirable token
        /// </summary>
        private static (HttpClient HttpClient, DateTime Expiry)? TryCredentialAsExpirableToken(PasswordCredential passwordCredential, string clientID, string secretID, TimeSpan? retryTimeout, ProxyConfiguration proxyConfiguration, HttpMessageHandler messageHandlerOverride)
        {
            if (!HasUserNameAndPassword(passwordCredential)) return null;
            // The tenant is the username, or the password when the username is empty. For example,
            // username "" and password "t1" give tenant "t1".
            var tenantID = passwordCredential.UserName.IsNullOrEmpty() ? passwordCredential.Password : passwordCredential.UserName;
            Log9.WriteDebug($"TenantID={tenantID}");
            var token = GetToken(tenantID, clientID, secretID, retryTimeout, proxyConfiguration, messageHandlerOverride);
            var httpClient = CreateHttpClient(GraphUri, proxyConfiguration, retryTimeout, messageHandlerOverride);
            // Unlike AcceptToken, this path sets no Accept header.
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(token.TokenType, token.AccessToken);
            return (httpClient, token.Expiry);
        }

        /// <summary>
        /// Sets the bearer header from the token's type and access token and asks for JSON
        /// responses.
        /// </summary>
        private static (HttpClient HttpClient, DateTime Expiry) AcceptToken(AuthenticationToken token, TimeSpan? retryTimeout, ProxyConfiguration proxyConfiguration, HttpMessageHandler messageHandlerOverride)
        {
            var httpClient = CreateHttpClient(GraphUri, proxyConfiguration, retryTimeout, messageHandlerOverride);
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(token.TokenType, token.AccessToken);
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                return (httpClient, token.Expiry);
            }
        }

        /// <summary>
        /// Unlike GetAuthenticatedHttpClient, this takes no lock and no handler override. A missing
        /// or rejected refresh token throws AuthenticationException.
        /// </summary>
        public static PasswordCredential RefreshUserToken(PasswordCredential passwordCredential, Func<string> getClientID, Func<string> getClientSecret, ProxyConfiguration proxyConfiguration, TimeSpan? retryTimeout = null)
        {
            var token = RefreshAuthenticationToken(new AuthenticationToken { RefreshToken = passwordCredential.Password }, getClientID(), getClientSecret(), proxyConfiguration, retryTimeout, null);

            // Keeps the username, stores the newly issued refresh token as the password, and
            // stamps the expiry at UtcNow plus 89.days().
            return new PasswordCredential(passwordCredential.UserName, token.RefreshToken.ToSecureString(), null, DateTime.UtcNow + 89.days());
        }

        private static AuthenticationToken RefreshAuthenticationToken(AuthenticationToken token, string clientID, string secretID, ProxyConfiguration proxyConfiguration, TimeSpan? retryTimeout, HttpMessageHandler messageHandlerOverride)
        {
            // Fails before any request when the token or its refresh token is null or empty.
            if (string.IsNullOrEmpty(token?.RefreshToken))
                throw new AuthenticationException("No refresh token found.");

            // The relative path resolves against LoginUri, so LoginUri needs a trailing slash. The
            // default one has it.
            using (var httpClient = CreateHttpClient(LoginUri, proxyConfiguration, retryTimeout, messageHandlerOverride))
            {
                var keyValues = new Dictionary<string, string>
                {
                    { "client_id", clientID},
                    { "client_secret", secretID},
                    { "refresh_token", token.RefreshToken},
                    { "grant_type", "refresh_token"},
                };
                var result = httpClient.Invoke(h => h.PostAsync("common/oauth2/token", new FormUrlEncodedContent(keyValues)));
                var content = result.Content.ReadAsStringAsync().Result;

                // On failure, the error body is read as ErrorModel and its description becomes the
                // exception message.
                if (!result.IsSuccessStatusCode)
                    throw new AuthenticationException(JsonConvert.DeserializeObject<ErrorModel>(content).ErrorDescription);

                return JsonConvert.DeserializeObject<AuthenticationToken>(content);
            }
        }

        // HTTP calls sometimes report invalid cert
        // https://github.com/dotnet/runtime/issues/94145
        // we play it safe and do this a bit later
        private static AuthenticationToken GetToken(string tenant, string clientID, string secretID, TimeSpan? retryTimeout, ProxyConfiguration proxyConfiguration, HttpMessageHandler messageHandlerOverride)
        {
            // Holds the first inner exception of the most recent failed attempt, which is rethrown
            // once all attempts are used.
            Exception lastException = null;
            // Makes at most five attempts. Only AggregateException, which a faulted .Result
            // raises, leads to another try.
            for (var i = 0; i < 5; i++)
                try
                {
                    var (tokenResult, errorResult) = TryGetToken(tenant, clientID, secretID, retryTimeout, proxyConfiguration, messageHandlerOverride);
                    if (tokenResult != null)
                        return tokenResult;
                    // A rejected request is not retried, because AuthenticationException is not
                    // caught below. Data records whether a tenant and a secret were present, but
                    // not the secret itself.
                    throw new AuthenticationException(errorResult?.ErrorDescription)
                    {
                        Data = { { "HasTenant", tenant != null }, { "ClientID", clientID }, { "HasSecretID", secretID != null } },
                    };
                }
                catch (AggregateException exception)
                {
                    // Waits 0, 10, 20, 30 and then 40 seconds after attempts one to five,
                    // including after the last one before throwing.
                    FiberUtility.Sleep((i * 10).s());
                    lastException = exception.GetAllInnerExceptions().FirstOrDefault();
                }
            // Falls back to InvalidOperationException when no inner exception was found.
            throw lastException ?? new InvalidOperationException();
        }

        private static (AuthenticationToken, ErrorModel) TryGetToken(string tenant, string clientID, string secretID, TimeSpan? retryTimeout, ProxyConfiguration proxyConfiguration, HttpMessageHandler messageHandlerOverride)
        {
            using (var httpClient = CreateHttpClient(new Uri(LoginUri, tenant + "/oauth2/V2.0/token"), proxyConfiguration, retryTimeout, messageHandlerOverride))
            {
                // https://www.nuget.org/packages/MicrosoftGraphSecurityAuth/#readme-body-tab
                // https://learn.microsoft.com/en-us/azure/active-directory/develop/v2-oauth2-client-creds-grant-flow#first-case-access-token-request-with-a-shared-secret
                var result = httpClient.PostAsync("", new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "client_id", clientID },
                    { "scope", "https://graph.microsoft.com/.default" },
                    { "client_secret", secretID },
                    { "grant_type", "client_credentials" },
                })).Result;
                var content = result.Content.ReadAsStringAsync().Result;

                // Exactly one side of the tuple is filled: the error model on a non-success
                // status, otherwise the token.
                if (!result.IsSuccessStatusCode)
                    return (null, JsonConvert.DeserializeObject<ErrorModel>(content));

                return (JsonConvert.DeserializeObject<AuthenticationToken>(content), null);
            }
        }

        /// <summary>
        /// Accepts both Retry-After forms: a number of seconds, so "120" gives two minutes, or an
        /// HTTP date, which gives the time left until that moment.
        /// </summary>
        public static TimeSpan ParseRetryAfter(string literalRetryAfter)
        {
            if (int.TryParse(literalRetryAfter, out var seconds))
                return TimeSpan.FromSeconds(seconds);
            var date = HttpDate.TryParse(literalRetryAfter);
            if (date != null)
                return date.Value - Time.Now.DateTime;
            // Text that is neither a number nor a date gives zero delay.
            return TimeSpan.Zero;
        }
    }
}

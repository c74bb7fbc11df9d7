/*
 * Builds HttpClient instances for Microsoft Graph, first getting an OAuth access token from the
 * Microsoft login service, and turns Retry-After header values into time spans.
 * GetAuthenticatedHttpClient tries the delegated path (a refresh token held in the credential's
 * Password) and then the client-credentials path (tenant id plus app secret). Each path posts a
 * form to the token endpoint through a short-lived client built by CreateHttpClient, then builds a
 * Graph client with the token as its default Authorization header. A caller-supplied message
 * handler is shared by the token client and the Graph client, so it is never disposed here.
 */
using System.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using GalrozaOne.Azure.Common;
using GalrozaOne.Azure.Http;
using GalrozaOne.Azure.Models;
using GalrozaOne.Http;
using GalrozaOne.Http.Net;
using GalrozaOne.Log;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using Newtonsoft.Json;

namespace GalrozaOne.Azure.Helper
{
    /// <summary>
    /// Microsoft graph api helper class
    /// </summary>
    public static class HttpClientHelper
    {
        /// <summary>
        /// Serializes authenticated-client creation so concurrent callers do not run token requests
        /// side by side.
        /// </summary>
        private static readonly object s_createLock = new object();

        public static (HttpClient httpClient, DateTime expiryToken) GetAuthenticatedHttpClient(PasswordCredential credential,
            Func<string> getClientID, Func<string> getSecretID, ProxyConfiguration? proxyConfiguration = null, TimeSpan? retryTimeout = null, HttpMessageHandler messageHandlerOverride = null)
        {
            // Fallback order: when both UserName and Password are set, the tenant path runs.
            // Otherwise, when exactly one is set, the anonymous path runs, because the tenant
            // helper returns null only when one is missing. With neither set,
            // AuthenticationException is thrown. getSecretID is only invoked when the tenant path
            // returns null.
            lock (s_createLock)
            {
                var clientID = getClientID()!;
                return GetTenantHttpClient(credential, clientID, retryTimeout, proxyConfiguration, messageHandlerOverride)
                       ?? GetAnonymousHttpClient(credential, clientID, getSecretID(), retryTimeout, proxyConfiguration, messageHandlerOverride)
                       ?? throw new AuthenticationException("Anonymous account can’t log in");
            }
        }

        public static HttpClient CreateHttpClient(Uri baseAddress, ProxyConfiguration? proxy = null, TimeSpan? retryTimeout = null, HttpMessageHandler messageHandler = null)
        {
            // Records whether the handler was built here, so the client disposes only handlers it
            // created.
            var ownsHandler = messageHandler == null;
            if (messageHandler == null) { messageHandler = BuildMessageHandler(baseAddress, proxy, retryTimeout); }

            // A supplied handler stays owned by the caller and is not disposed with this client.
            var httpClient = new HttpClient(messageHandler, ownsHandler) { BaseAddress = baseAddress };
            // Without retryTimeout the HttpClient keeps its default timeout.
            if (retryTimeout.HasValue)
                httpClient.Timeout = retryTimeout.Value;
            return httpClient;
        }

        private static HttpClientHandlerAzureFS9 BuildMessageHandler(Uri url, ProxyConfiguration proxyconfiguration, TimeSpan? retryTimeout)
        {
            var webProxy = GetWebProxy(url, proxyconfiguration);
            // Redirects are not followed automatically, and proxying is switched on only when a
            // proxy was resolved.
            return new HttpClientHandlerAzureFS9
            {
                Proxy = webProxy,
                UseProxy = webProxy != null,
                RetryTimeout = retryTimeout,
                AllowAutoRedirect = false
            };
        }

        /// <summary>
        /// Yields a proxy only when the configuration has an HttpProxy; otherwise requests go
        /// direct.
        /// </summary>
        private static IWebProxy GetWebProxy(Uri url, ProxyConfiguration proxyConfiguration) =>
            proxyConfiguration?.HttpProxy is { } httpProxy ?new WebProxyProvider(proxyConfiguration) : null;

        /// <summary>
        /// True only when both UserName and Password are non-empty; this selects the refresh-token
        /// path.
        /// </summary>
        internal static bool HasUserCredential(PasswordCredential? passwordCredential)
        {
            var passwordUserName = passwordCredential?.UserName;
            return !string.IsNullOrEmpty(passwordUserName)
                   && !string.IsNullOrEmpty(passwordCredential?.Password);
        }

        /// <summary>
        /// True when either UserName or Password is non-empty; a null credential gives false.
        /// </summary>
        internal static bool HasClientCredential(PasswordCredential? passwordCredential)
        {
            var passwordUserName = passwordCredential?.UserName;
            return !string.IsNullOrEmpty(passwordUserName)
                   || !string.IsNullOrEmpty(passwordCredential?.Password);
        }

        /// <summary>
        /// Gets a client using tenant credential
        /// </summary>
        private static (HttpClient httpClient, DateTime expiryToken)? GetTenantHttpClient(PasswordCredential passwordCredential, string? clientID, TimeSpan? retryTimeout, ProxyConfiguration proxyConfiguration, HttpMessageHandler messageHandler)
        {
            // The credential's Password is used as the refresh token; the result carries the
            // token's Expiry so callers can tell when to rebuild the client.
            if (!HasUserCredential(passwordCredential))
                return null;
            var authenticationToken = RefreshAuthenticationToken(new AuthenticationToken {RefreshToken = passwordCredential.Password}, clientID, proxyConfiguration, retryTimeout, messageHandler);
            var httpClient = CreateHttpClient(new Uri("https://graph.microsoft.com/v1.0/"), proxyConfiguration, retryTimeout, messageHandler);
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(authenticationToken.TokenType, authenticationToken.AccessToken);
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return (httpClient, authenticationToken.Expiry);
        }

        /// <summary>
        /// Exchanges the stored refresh token and returns a credential with the same UserName, the
        /// newly issued refresh token as its password, and an expiration 89 days from now (UTC).
        /// Failures surface as AuthenticationException from the exchange.
        /// </summary>
        public static PasswordCredential RefreshUserToken(PasswordCredential passwordCredential, Func<string?> getClientID, ProxyConfiguration? proxyConfiguration, TimeSpan? retryTimeout = null)
        {
            var authenticationToken = RefreshAuthenticationToken(new AuthenticationToken {RefreshToken = passwordCredential.Password}, getClientID(), proxyConfiguration, retryTimeout, null);
            return new PasswordCredential(passwordCredential.UserName, authenticationToken.RefreshToken!.ToSecureString(),
                expirationDate: DateTime.UtcNow + 89.days());
        }

        /// <summary>
        /// Gets a client using anonymous credential
        /// </summary>
        private static (HttpClient httpClient, DateTime expiryToken)? GetAnonymousHttpClient(PasswordCredential passwordCredential, string? clientID, string secretID, TimeSpan? retryTimeout, ProxyConfiguration? proxyConfiguration, HttpMessageHandler? messageHandler)
        {
            // Whichever of UserName or Password is non-empty is taken as the tenant id, with
            // UserName preferred.
            if (!HasClientCredential(passwordCredential))
                return null;
            var tenantID = passwordCredential.UserName.IsNullOrEmpty() ? passwordCredential.Password : passwordCredential.UserName;
            Log9.WriteDebug($"TenantID={tenantID}");
            var authenticationToken = GetClientCredentialsToken(tenantID, clientID, secretID, retryTimeout, proxyConfiguration, messageHandler);
            var httpClient = CreateHttpClient(new Uri("https://graph.microsoft.com/v1.0/"), proxyConfiguration, retryTimeout, messageHandler);
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(authenticationToken.TokenType, authenticationToken.AccessToken);
            return (httpClient, authenticationToken.Expiry);
        }

        /// <summary>
        /// Runs the refresh_token grant against the common tenant endpoint. It throws when there is
        /// no refresh token, and on a non-success status throws with the error description parsed
        /// from the body.
        /// </summary>
        private static AuthenticationToken RefreshAuthenticationToken(AuthenticationToken authenticationToken, string? clientID, ProxyConfiguration proxyConfiguration, TimeSpan? retryTimeout, HttpMessageHandler messageHandler)
        {
            if (string.IsNullOrEmpty(authenticationToken?.RefreshToken))
                throw new AuthenticationException("No refresh token found.");

            // Disposing this temporary client at method end leaves a caller-supplied handler
            // usable, since CreateHttpClient does not take ownership of it.
            using var httpClient = CreateHttpClient(new Uri("https://login.microsoftonline.com/"), proxyConfiguration, retryTimeout, messageHandler);
            {
                var content = new Dictionary<string, string>
                {
                    {"client_id", clientID},
                    {"refresh_token", authenticationToken.RefreshToken},
                    {"grant_type", "refresh_token"}
                };
                var response = httpClient.Invoke(httpClient => httpClient.PostAsync("common/oauth2/token", new FormUrlEncodedContent(content)));
                // The body is read synchronously, both for the error case and for success.
                var stringResult = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode)
                    throw new AuthenticationException(JsonConvert.DeserializeObject<ErrorModel>(stringResult)!.ErrorDescription);

                var tokenModel = JsonConvert.DeserializeObject<AuthenticationToken>(stringResult);
                return tokenModel!;
            }
        }

        /// <summary>
        /// Gets an access token using client credential
        /// </summary>
        private static AuthenticationToken GetClientCredentialsToken(string tenantID, string? clientID, string secretID, TimeSpan? retryTimeout, ProxyConfiguration proxyConfiguration, HttpMessageHandler messageHandler)
        {
            // Makes up to five attempts. The blocking .Result calls wrap transport failures in
            // AggregateException, and only those are retried, after waiting i*10 seconds: 0, 10,
            // 20, 30, then 40 s.
            Exception lastException = null;
            for (var i = 0; i < 5; ++i)
            {
                try
                {
                    var (tokenDescribe, errorDescribe) = RefreshAuthenticationToken(tenantID, clientID, secretID, retryTimeout, proxyConfiguration, messageHandler);
                    if (tokenDescribe != null)
                        return tokenDescribe;
                    // An error response is thrown as AuthenticationException, which the catch
                    // below does not handle, so it leaves the loop at once without retrying. Data
                    // records whether tenant and secret were present and the client id, but not
                    // the secret itself.
                    throw new AuthenticationException(errorDescribe?.ErrorDescription)
                    {
                        Data = {{"HasTenant", tenantID != null}, {"ClientID", clientID}, {"HasSecretID", secretID != null}}
                    };
                }
                catch (AggregateException e)
                {
                    FiberUtility.Sleep((i * 10).s());
                    lastException = e.GetAllInnerExceptions().FirstOrDefault();
                }
            }

            // Rethrows the first inner exception of the last failure, or InvalidOperationException
            // if none was captured.
            throw lastException ?? new InvalidOperationException();
        }

        /// <summary>
        /// Runs the client_credentials grant against the tenant-specific v2.0 endpoint for the
        /// Graph default scope. It returns the token on success and the parsed error model
        /// otherwise, rather than throwing.
        /// </summary>
        private static (AuthenticationToken, ErrorModel) RefreshAuthenticationToken(string tenantID, string clientID, string secretID, TimeSpan? retryTimeout, ProxyConfiguration? proxyConfiguration, HttpMessageHandler messageHandler)
        {
            HttpResponseMessage response;
            string stringResult;
            using (var client = CreateHttpClient(new Uri("https://login.microsoftonline.com/" + tenantID + "/oauth2/V2.0/token"), proxyConfiguration, retryTimeout, messageHandler))
            {
                response = client.PostAsync("", new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    {"client_id", clientID},
                    {"scope", "https://graph.microsoft.com/.default"},
                    {"client_secret", secretID},
                    {"grant_type", "client_credentials"}
                })).Result;
                stringResult = response.Content.ReadAsStringAsync().Result;

                if (!response.IsSuccessStatusCode)
                    return (null, JsonConvert.DeserializeObject<ErrorModel>(stringResult)!);
                var tokenModel = JsonConvert.DeserializeObject<AuthenticationToken>(stringResult);
                return (tokenModel, null);
            }
        }

        /// <summary>
        /// Accepts Retry-After as delta-seconds or an HTTP date. For example, "120" gives two
        /// minutes, and a date gives its distance from Time.Now, which is negative if the date has
        /// passed.
        /// </summary>
        public static TimeSpan ParseRetryAfter(string literalRetryAfter)
        {
            if (int.TryParse(literalRetryAfter, out var seconds))
            {
                return TimeSpan.FromSeconds(seconds);
            }

            var date = HttpDate.TryParse(literalRetryAfter);
            if (date != null)
            {
                var oneDay = date.Value - Time.Now.DateTime;
                return oneDay;
            }
            // Unparseable input yields zero, meaning no wait.
            return TimeSpan.Zero;
        }
    }
}

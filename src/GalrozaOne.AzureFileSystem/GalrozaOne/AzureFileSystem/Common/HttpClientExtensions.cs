/*
 * Adds PATCH overloads to HttpClient and a blocking retry loop for HTTP calls. Invoke calls
 * Process with a rising attempt number until it reports a final result. Process runs the request
 * synchronously, lets HandleResult judge the response, and waits through Throttle before a retry.
 * The client is fetched again from getHttpClient on every attempt, and onError runs before each
 * retry.
 */
using GalrozaOne.Log;
using GalrozaOne.Utility;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using GalrozaOne.AzureFileSystem.Models;
using GalrozaOne.Http;

namespace GalrozaOne.AzureFileSystem.Common {
    public static class HttpClientExtensions {
        public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, string requestUri, HttpContent content) {
            return client.PatchAsync(GetUri(requestUri), content);
        }
        public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, Uri requestUri, HttpContent content) {
            return client.PatchAsync(requestUri, content, CancellationToken.None);
        }
        public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, string requestUri, HttpContent content, CancellationToken cancellationToken) {
            return client.PatchAsync(GetUri(requestUri), content, cancellationToken);
        }
        public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, Uri requestUri, HttpContent content, CancellationToken cancellationToken) {
            // Every PATCH overload ends here, passing CancellationToken.None when the caller gives
            // no token.
            var httpRequestMessage = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) {Content = content};
            return client.SendAsync(httpRequestMessage, cancellationToken);
        }
        private static Uri GetUri(string requestUri) {
            // A null or empty string gives a null Uri rather than reaching the Uri constructor.
            if (!string.IsNullOrEmpty(requestUri))
                return new Uri(requestUri, UriKind.RelativeOrAbsolute);
            return null;
        }
        #region Retries
        public static HttpResponseMessage Invoke(this HttpClient httpClient, Func<HttpClient, Task<HttpResponseMessage>> func) {
            return Invoke(func, () => httpClient);
        }
        public static HttpResponseMessage Invoke(Func<HttpClient, Task<HttpResponseMessage>> func, Func<HttpClient> getHttpClient, Action onError = null, int retries = 2) {
            // There is no exit condition here: Process returns true or throws by the attempt where
            // retry reaches retries, so the default of 2 allows three attempts (retry 0, 1 and 2).
            for (var retry = 0; ; retry++)
                if (Process(func, getHttpClient, onError, retries, retry, out var result))
                    return result;
        }
        private static bool Process(Func<HttpClient, Task<HttpResponseMessage>> func, Func<HttpClient> getHttpClient, Action onError, int retries, int retry, out HttpResponseMessage result) {
            try {
                var response = func.Invoke(getHttpClient()).Result;
                result=response;
                // On the last attempt any response is returned as is, even an error status,
                // without consulting HandleResult.
                if (retry >= retries)
                    return true;
                if (HandleResult(response))
                {
                    result = response;
                    return true;
                }
            }
            catch (TaskCanceledException ex) {
                // A TaskCanceledException waits Throttle(60.s()) before the next try, and on the
                // last attempt it becomes a TimeoutException that wraps it.
                Throttle(60.s());
                if (retry >= retries)
                    throw new TimeoutException("Timeout", ex);
            }
            catch (AuthenticationException) {
                // An AuthenticationException is retried at once with no wait, then rethrown
                // unchanged on the last attempt.
                if (retry >= retries)
                    throw;
            }
            catch {
                System.Threading.Thread.Sleep(60.s());
                if (retry >= retries)
                    // not retryable
                    throw;
            }
            // This is reached only for an attempt that will be retried, and result is cleared so
            // the discarded response is never returned.
            onError?.Invoke();
            result = null;
            return false;
        }
        private static bool HandleResult(HttpResponseMessage response) {
            switch (response.StatusCode) {
                case HttpStatusCode.Unauthorized:
                    // A 401 is final unless the Error code in the body is
                    // InvalidAuthenticationToken; that case is retried after onError runs.
                    var error = JsonConvert.DeserializeObject<Error>(response.Content.ReadAsStringAsync().Result);
                    return error.Code != "InvalidAuthenticationToken";
                case HttpStatusCode.TooManyRequests:
                    Throttle(response);
                    return false;
                default:
                    // Any other status below 500 is final; a 5xx waits Throttle(30.s()) and is
                    // retried.
                    if ((int)response.StatusCode < 500)
                        return true;
                    Throttle(30.s());
                    return false;
            }
        }
        private static void Throttle(HttpResponseMessage retryResponse) {
            // A missing Retry-After header gives a zero delay, so the retry happens at once.
            var delay = retryResponse.Headers.TryGetValues("Retry-After", out var values) ? GetDelay(values.FirstOrDefault()) : TimeSpan.Zero;
            Throttle(delay);
        }
        private static void Throttle(TimeSpan delay) {
            // A zero or negative delay, such as a Retry-After date already past, is skipped.
            if (delay.TotalSeconds > 0) {
                Log9.Write($"Throttling for {delay}");
                Thread.Sleep(delay);
            }
        }
        /// <summary>
        /// Gets the delay of a retry.
        /// </summary>
        /// <param name="retryAfter">The Retry-After as a string.</param>
        private static TimeSpan GetDelay(string retryAfter) {
            // Tries the seconds form first, so "120" gives two minutes; otherwise it tries an HTTP
            // date counted from Time.Now, and anything unparsable gives zero.
            if (int.TryParse(retryAfter, out var delayInSeconds))
                return TimeSpan.FromSeconds(delayInSeconds);
            var date = HttpDate.TryParse(retryAfter);
            if (date != null)
                return date.Value - Time.Now.DateTime;
            return TimeSpan.Zero;
        }
        #endregion
    }
}

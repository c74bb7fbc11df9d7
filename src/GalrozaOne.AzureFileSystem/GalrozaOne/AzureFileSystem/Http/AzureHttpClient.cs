/*
 * Sends Azure HTTP requests synchronously through one cached authenticated HttpClient, rebuilding
 * it from the supplied factory whenever none exists or its recorded lifetime has passed. Every
 * verb method goes through the private Invoke overloads, which turn the body into HttpContent and
 * pass the send delegate, the Client accessor, Reset and a retry count of 2 to a shared helper.
 * Anonymous clients come straight from their own factory and are not cached.
 */
using System;
using System.Net.Http;
using GalrozaOne.AzureFileSystem.Common;
using GalrozaOne.AzureFileSystem.Services;
using GalrozaOne.Http;
using GalrozaOne.Utility;

namespace GalrozaOne.AzureFileSystem.Http
{
    public partial class AzureHttpClient : IAsyncHttpClient
    {
        /// <summary>
        /// Factory returning a new authenticated client together with the moment its authorization
        /// expires.
        /// </summary>
        private readonly Func<(HttpClient, DateTime)> createAuthenticatedClient;
        private readonly Func<HttpClient> createAnonymousClient;
        private HttpClient client;
        /// <summary>
        /// Kept 15 minutes ahead of the real expiry so the client is replaced before it stops
        /// working.
        /// </summary>
        private DateTime validUntil;

        public AzureHttpClient(Func<(HttpClient, DateTime)> createAuthenticatedClient, Func<HttpClient> createAnonymousClient)
        {
            this.createAuthenticatedClient = createAuthenticatedClient;
            this.createAnonymousClient = createAnonymousClient;
        }

        private HttpClient Client()
        {
            // The client is null on first use and after Reset.
            if (client == null || validUntil.IsExpired())
            {
                Reset();
                (client, var validUntil) = createAuthenticatedClient();
                this.validUntil = validUntil - 15.Minutes();
            }

            return client;
        }

        /// <summary>
        /// Disposes and drops the cached client, so the next Client() call builds a new one.
        /// </summary>
        private void Reset()
        {
            client?.Dispose();
            client = null;
        }

        public HttpClient CreateAnonymousClient()
        {
            return createAnonymousClient();
        }

        private HttpResponseMessage Invoke(Func<HttpClient, System.Threading.Tasks.Task<HttpResponseMessage>> send, int defaultRetryCount)
            => Common.HttpClientExtensions.Invoke(send, () => Client(), Reset, defaultRetryCount);

        private static HttpContent ToContent(object? body) => BodyConverter.ToHttpContent(body);

        private HttpResponseMessage Invoke(string requestUri, object? body, Func<HttpClient, string, HttpContent?, System.Threading.Tasks.Task<HttpResponseMessage>> send)
            => Invoke(client => send(client, requestUri, ToContent(body)), 2);

        public HttpResponseMessage Get(string requestUri)
            => Invoke(requestUri, null, (client, uri, _) => client.GetAsync(uri));

        public HttpResponseMessage Patch(string requestUri, object body)
            => Invoke(requestUri, body, (client, uri, content) => client.PatchAsync(uri, content));

        public HttpResponseMessage Post(string requestUri, object body)
            => Invoke(requestUri, body, (client, uri, content) => client.PostAsync(uri, content));

        public HttpResponseMessage Put(string requestUri, object body)
            => Invoke(requestUri, body, (client, uri, content) => client.PutAsync(uri, content));

        public HttpResponseMessage Delete(string requestUri)
            => Invoke(requestUri, null, (client, uri, _) => client.DeleteAsync(uri));

        public System.Threading.Tasks.Task Invoke(string uri, string method, object? content = null)
        {
            // Accepts any HTTP method name and checks the response for errors before returning.
            var httpResponse = Invoke(uri, content, (client, requestUri, requestContent) => client.SendAsync(new HttpRequestMessage(new HttpMethod(method), requestUri) { Content = requestContent }));
            GraphService.CheckError(httpResponse);
            // The request has already finished synchronously by this point, so a completed task is
            // returned.
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}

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
        private readonly Func<(HttpClient, DateTime)> createAuthenticatedClient;
        private readonly Func<HttpClient> createAnonymousClient;
        private HttpClient client;
        private DateTime validUntil;

        public AzureHttpClient(Func<(HttpClient, DateTime)> createAuthenticatedClient, Func<HttpClient> createAnonymousClient)
        {
            this.createAuthenticatedClient = createAuthenticatedClient;
            this.createAnonymousClient = createAnonymousClient;
        }

        private HttpClient Client()
        {
            // The client is rebuilt when missing or when the stored time has passed; that time is
            // set fifteen minutes before the reported expiry, so a connection expiring at 10:00 is
            // replaced from 09:45.
            if (client == null || validUntil.IsExpired())
            {
                // The old client is disposed before its replacement is created, so only one
                // signed-in client is held at a time.
                Reset();
                (client, var validUntil) = createAuthenticatedClient();
                this.validUntil = validUntil - 15.Minutes();
            }

            return client;
        }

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

        private static HttpContent ToContent(object? o) => BodyConverter.ToHttpContent(o);

        private HttpResponseMessage Invoke(string requestUri, object? o, Func<HttpClient, string, HttpContent?, System.Threading.Tasks.Task<HttpResponseMessage>> send)
            => Invoke(c => send(c, requestUri, ToContent(o)), 2);

        public HttpResponseMessage Get(string requestUri)
            => Invoke(requestUri, null, (o, s, _) => o.GetAsync(s));

        public HttpResponseMessage Patch(string requestUri, object o)
            => Invoke(requestUri, o, (o, s, c) => o.PatchAsync(s, c));

        public HttpResponseMessage Post(string requestUri, object o)
            => Invoke(requestUri, o, (o, s, c) => o.PostAsync(s, c));

        public HttpResponseMessage Put(string requestUri, object o)
            => Invoke(requestUri, o, (o, s, c) => o.PutAsync(s, c));

        public HttpResponseMessage Delete(string requestUri)
            => Invoke(requestUri, null, (o, s, c) => o.DeleteAsync(s));

        public System.Threading.Tasks.Task Invoke(string uri, string method, object? content = null)
        {
            var httpResponse = Invoke(uri, content, (o, s, c) => o.SendAsync(new HttpRequestMessage(new HttpMethod(method), s) { Content = c }));
            // The error check runs only after retries are used up, so a response that failed every
            // attempt surfaces here.
            GraphService.CheckError(httpResponse);
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}

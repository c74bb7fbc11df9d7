using System.Net.Http;
using System.Threading.Tasks;

namespace GalrozaOne.AzureFileSystem.Http
{
    /// <summary>
    /// Requests whose JSON answer is read as a typed result.
    /// </summary>
    public partial class AzureHttpClient
    {
        /// <summary>
        /// GET, answer read as <typeparamref name="TResult"/> (default when the request failed).
        /// </summary>
        public (HttpResponseMessage, TResult) Get<TResult>(string requestUri)
            => Read<TResult>(Get(requestUri));

        /// <summary>
        /// GET of one page of a list, asking for at most <paramref name="pageSize"/> items.
        /// </summary>
        public (HttpResponseMessage, TResult) Get<TResult>(string requestUri, int pageSize)
            => Get<TResult>(pageSize > 0 && !requestUri.Contains("$top=") && !requestUri.Contains("$skiptoken=")
                ? requestUri + (requestUri.Contains('?') ? "&" : "?") + "$top=" + pageSize
                : requestUri);

        /// <summary>
        /// POST, answer read as <typeparamref name="TResult"/>.
        /// </summary>
        public (HttpResponseMessage, TResult) Post<TResult>(string requestUri, object body)
            => Read<TResult>(Post(requestUri, body));

        /// <summary>
        /// Sends a request, checks its status and reads its answer.
        /// </summary>
        public Task<TResult> Invoke<TResult>(string uri, string method, object? content = null)
        {
            var httpResponse = Invoke(uri, content, (client, requestUri, requestContent) => client.SendAsync(new HttpRequestMessage(new HttpMethod(method), requestUri) { Content = requestContent }));
            Services.GraphService.CheckError(httpResponse);
            return Task.FromResult(Read<TResult>(httpResponse).Item2);
        }

        private static (HttpResponseMessage, TResult) Read<TResult>(HttpResponseMessage response)
            => (response, response.IsSuccessStatusCode ? BodyConverter.FromResponse<TResult>(response) : default);
    }
}

using GalrozaOne.Http;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace GalrozaOne.AzureFileSystem.Http
{
    /// <summary>
    /// Async HTTP Client interface
    /// </summary>
    public interface IAsyncHttpClient
    {
        /// <summary>
        /// Invokes the specifed HTTP method as an asynchronous operation.
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="uri">The URI.</param>
        /// <param name="method">The HTTP method.</param>
        /// <param name="content">The content.</param>
        /// <returns>An awaitable task that can receive a value.</returns>
        Task<TResult> Invoke<TResult>(string uri, string method, object content = null);

        /// <summary>
        /// Invokes the specifed HTTP method as an asynchronous operation.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="method">The HTTP method.</param>
        /// <param name="content">The content.</param>
        /// <returns>An awaitable task that can receive a value.</returns>
        Task Invoke(string uri, string method, object content = null);
    }
}

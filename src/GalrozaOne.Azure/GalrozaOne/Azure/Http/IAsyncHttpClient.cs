using System.Net.Http;
using System.Threading.Tasks;

namespace GalrozaOne.Azure.Http;

/// <summary>
/// Async HTTP Client
/// </summary>
public interface IAsyncHttpClient
{
    /// <summary>
    /// Executes a query
    /// </summary>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="uri">The URI.</param>
    /// <param name="method">The method.</param>
    /// <param name="content">The content.</param>
    /// <returns></returns>
    Task<TResult> Invoke<TResult>(string uri, string method, object? content = null);

    /// <summary>
    /// Invokes an asynchronous query, that does not have a json response.
    /// </summary>
    /// <param name="uri">The URI.</param>
    /// <param name="method">The method.</param>
    /// <param name="content">The content.</param>
    /// <returns></returns>
    Task Invoke(string uri, string method, object? content = null);
}

using GalrozaOne.Exceptions;
using GalrozaOne.Http;
using GalrozaOne.Http.Exceptions;
using HttpProtocolException = GalrozaOne.Http.Exceptions.HttpProtocolException;
using GalrozaOne.MrAdvice.Advice;
using GalrozaOne.Utility;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using HttpClient = GalrozaOne.Http.HttpClient;

namespace GalrozaOne.Net.Http.Rest;

/// <summary>
/// IoC-compliant REST client
/// </summary>
///
/// <seealso cref="MethodAdviceAttribute" />
public class HttpClientRestClient : IMethodAdvice
{
    private readonly Uri uri;
    private readonly HttpClient httpClient;

    /// <summary>
    /// Initializes a new instance of the <see cref="HttpClientRestClient"/> class.
    /// </summary>
    /// <param name="uri">The URI.</param>
    /// <param name="httpClient">The HTTP client.</param>
    public HttpClientRestClient(Uri uri, HttpClient httpClient)
    {
        // Only the scheme, host, port and path of this URI are used to build requests; any query
        // or fragment on it is dropped.
        this.uri = uri;
        this.httpClient = httpClient;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="HttpClientRestClient"/> class, with its own HTTP client.
    /// </summary>
    /// <param name="uri">The URI.</param>
    /// <param name="parameters">The HTTP client parameters.</param>
    /// <param name="credentialsByHost">The credentials.</param>
    /// <param name="clientModules">The client modules.</param>
    public HttpClientRestClient(Uri uri, HttpClientParameters parameters, ICredentialsByHost credentialsByHost, params IHttpModule[] clientModules)
        : this(uri, new HttpClient(parameters, credentialsByHost, clientModules))
    {
    }

    /// <summary>
    /// IoC method.
    /// </summary>
    /// <param name="context">The context.</param>
    public void Advise(MethodAdviceContext context)
    {
        // Task-returning methods get their Task from Invoke, which becomes the return value here.
        var result = Invoke((MethodInfo)context.TargetMethod, context.Arguments);
        if (context.HasReturnValue)
            context.ReturnValue = result;
    }

    /// <summary>
    /// Gets the HTTP trunk.
    /// </summary>
    /// <value>
    /// The HTTP trunk.
    /// </value>
    public HttpClient HttpClient => httpClient;

    /// <summary>
    /// Invokes the specified method.
    /// </summary>
    /// <param name="targetMethod">The target method.</param>
    /// <param name="arguments">The arguments.</param>
    /// <returns></returns>
    protected virtual object? Invoke(MethodInfo targetMethod, IList<object?> arguments)
    {
        var call = RestClient.GetCall(default, targetMethod, arguments);
        return Invoke(call, targetMethod.ReturnType);
    }

    /// <summary>
    /// Gets the specified path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="resultType">Type of the result.</param>
    /// <returns></returns>
    public object? Get(string path, Type resultType)
    {
        var call = new RestCall("GET", path, null, null, null, default);
        return Invoke(call, resultType);
    }

    /// <summary>
    /// Gets the specified path.
    /// </summary>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    public TResult Get<TResult>(string path) => (TResult)Get(path, typeof(TResult));

    /// <summary>
    /// Invokes the specified call.
    /// </summary>
    /// <param name="call">The call.</param>
    /// <param name="resultType">Type of the result.</param>
    /// <returns>call result</returns>
    private object? Invoke(RestCall call, Type resultType) => Invoke(call, resultType, out _);

    /// <summary>
    /// Invokes the specified call.
    /// </summary>
    /// <param name="call">The call.</param>
    /// <param name="resultType">Type of the result.</param>
    /// <param name="statusCode">The code.</param>
    /// <returns>call result</returns>
    private object? Invoke(RestCall call, Type resultType, out int? statusCode)
    {
        var callUri = GetRequestUri(call);
        try
        {
            using var httpRequest = CreateRequest(call, callUri);
            using var response = SendRequest(httpRequest);

            // The status code is never filled; callers always receive null.
            statusCode = null;
            if (response.StatusCode.IsError())
                throw RestClient.ToException(response, httpRequest);

            // A void result discards the body without reading it.
            if (resultType != typeof(void))
            {
                var result = GetHttpVariables(response);
                return RestClient.GetResult(GetResponseBytes(response), result, response["Content-Type"], resultType);
            }
        }
        catch (HttpProtocolException e)
        {
            // The URI is copied into a new instance so that the exception does not hold the one
            // used for the request.
            throw new ConnectionException("E2086", callUri == null ? null : new Uri(callUri.ToString()), e);
        }
        catch (HttpTransportException e)
        {
            throw new ConnectionException("E1086", callUri == null ? null : new Uri(callUri.ToString()), e);
        }
        catch (SocketException e)
        {
            throw new ConnectionException("E0070", callUri == null ? null : new Uri(callUri.ToString()), e);
        }

        // This is reached only for void results.
        return null;
    }

    /// <summary>
    /// Sends the request.
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="retryParameters">The retry parameters.</param>
    /// <returns></returns>
    protected virtual HttpResponse SendRequest(HttpRequest httpRequest, HttpConnectionRetryParameters? retryParameters = null)
    {
        // Write methods get an ETag before sending, so the request carries one even if
        // CreateRequest did not set it.
        if (httpRequest.IsMethodWrite)
            httpRequest.EnsureETag();

        // Here 10 is the transport-level retry count, separate from the retry loop in the
        // subclass.
        return HttpClient.SendRequest(httpRequest, retryParameters: retryParameters, retries: 10);
    }

    /// <summary>
    /// Gets the response bytes.
    /// </summary>
    /// <param name="response">The response.</param>
    /// <returns></returns>
    protected static byte[] GetResponseBytes(HttpResponse response)
    {
        // The whole body is buffered in memory, so large responses cost their full size.
        using var memoryStream = new MemoryStream();
        response.ContentStream.Copy(memoryStream);
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Gets all variable=value pairs in <paramref name="response"/>
    /// </summary>
    /// <param name="response">The response.</param>
    /// <returns></returns>
    protected static Dictionary<string, string?> GetHttpVariables(HttpResponse response)
    {
        var variables = new Dictionary<string, string?>();
        // Each header name is prefixed with "http:", and only its first value is kept when it is
        // repeated.
        foreach (var tag in response.Tags)
            variables["http:" + tag] = response.GetHeaders(tag).FirstOrDefault();
        return variables;
    }

    /// <summary>
    /// Creates the request.
    /// </summary>
    /// <param name="call">The call.</param>
    /// <param name="callUri">The relative path.</param>
    /// <param name="etag">The etag.</param>
    /// <returns></returns>
    protected virtual HttpRequest CreateRequest(RestCall call, Uri callUri, string? etag = null)
    {
        var request = new HttpRequest(callUri, call.RequestMethod);
        if (!call.OverrideMethod.IsNullOrEmpty())
            request.SetHeader("X-HTTP-Method-Override", call.OverrideMethod);
        foreach (var header in call.Headers) request.SetHeader(header.Key, header.Value);

        if (call.PostData != null)
        {
            request.SetHeader("Content-Type", call.PostDataType);
            request.ContentStream.Write(call.PostData, 0, call.PostData.Length);
        }

        // Each write call without an explicit etag gets a fresh random weak ETag, such as
        // W/"g3f2a...", which makes every write request unique.
        if (call.RequestMethod is "POST" or "PUT" or "DELETE")
        {
            etag ??= $"g{Guid.NewGuid():N}";
            request.SetHeader("ETag", $"W/\"{etag}\"");
        }

        return request;
    }

    /// <summary>
    /// Gets the request URI.
    /// </summary>
    /// <param name="call">The call.</param>
    /// <returns></returns>
    protected Uri GetRequestUri(RestCall call)
    {
        var queryPrefix = call.Query.IsNullOrEmpty() ? "" : "?";
        // The leading slash is trimmed so the path is always relative to the base path, and "#" is
        // escaped so it is not read as a fragment.
        var escapedPath = call.Path.TrimStart('/').Replace("#", "%23");
        var absPath = uri.AbsolutePath.Trim('/');
        // Trimming and then re-adding a single slash means a base of "/" or "/api/" gives "" or
        // "/api", and the joined URL never contains "//".
        if (!absPath.IsNullOrEmpty())
            absPath = "/" + absPath;
        return new Uri($"{uri.Scheme}://{uri.Host}:{uri.Port}{absPath}/{escapedPath}{queryPrefix}{call.Query}");
    }
}

using GalrozaOne.Async;
using GalrozaOne.Exceptions;
using GalrozaOne.Http;
using GalrozaOne.Threading;
using GalrozaOne.Time;
using GalrozaOne.Utility;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using TaskCompletionSource = GalrozaOne.Async.TaskCompletionSource;

namespace GalrozaOne.Net.Http.Rest;

/// <summary>
/// Cached entries (according to Cache-Control max-age) implementation, with async results support.
/// </summary>
/// <seealso cref="HttpClientRestClient" />
public class AsyncHttpClientRestClient : HttpClientRestClient
{
    private readonly int retries;
    /// <summary>
    /// This cache is not bounded; an entry is only dropped when a lookup finds it expired, so
    /// distinct URLs that are never requested again stay until the client is released.
    /// </summary>
    private readonly IDictionary<Uri, (object Value, IDictionary<string, string> Variables, DateTime ValidUntil)> urlCache = new ConcurrentDictionary<Uri, (object, IDictionary<string, string>, DateTime)>();

    /// <summary>
    /// Initializes a new instance of the <see cref="AsyncHttpClientRestClient" /> class.
    /// </summary>
    /// <param name="uri">The URI.</param>
    /// <param name="parameters">The parameters.</param>
    /// <param name="credentialsByHost">The credentials.</param>
    /// <param name="retries">The retries.</param>
    /// <param name="clientModules">The client modules.</param>
    public AsyncHttpClientRestClient(Uri uri, HttpClientParameters parameters, ICredentialsByHost credentialsByHost, int retries, IEnumerable<IHttpModule> clientModules)
        : base(uri, parameters, credentialsByHost, clientModules.ToArray())
    {
        this.retries = retries;
    }

    /// <summary>
    /// Invokes the specified target method.
    /// </summary>
    /// <param name="targetMethod">The target method.</param>
    /// <param name="arguments">The arguments.</param>
    /// <returns></returns>
    protected override object? Invoke(MethodInfo targetMethod, IList<object?> arguments)
    {
        // The call is built on the caller's thread, so argument errors surface synchronously even
        // for Task-returning methods.
        var call = RestClient.GetCall(null, targetMethod, arguments);
        if (RestType.IsTask(targetMethod.ReturnType, out var resultType))
        {
            // The completion source is created for the unwrapped result type, so a Task<T> method
            // receives a Task whose result is of type T.
            var taskCompletionSource = TaskCompletionSource.Create(resultType);

            // The fiber name carries the override method when one is set, so background work shows
            // the verb the server will apply.
            Fiber.Start($"REST {call.OverrideMethod ?? call.RequestMethod} {call.Path}", () =>
            {
                try
                {
                    var value = GetResult(call, resultType, out var variables, retries);
                    // Out arguments are written before the task completes, so they are filled by
                    // the time an awaiting caller resumes.
                    SetOutVariables(targetMethod, arguments, variables);
                    taskCompletionSource.SetResult(value);
                }
                catch (Exception e)
                {
                    // Every failure, including one thrown by SetOutVariables, is moved into the
                    // task instead of escaping the fiber.
                    taskCompletionSource.SetException(e);
                }
            });
            return taskCompletionSource.Task;
        }

        var result = GetResult(call, resultType, out var resultVariables, retries);
        SetOutVariables(targetMethod, arguments, resultVariables);
        return result;
    }

    /// <summary>
    /// Sets the out variables for specified method call.
    /// </summary>
    /// <param name="method">The method.</param>
    /// <param name="arguments">The arguments.</param>
    /// <param name="variables">The variables.</param>
    private static void SetOutVariables(MethodInfo method, IList<object?> arguments, IDictionary<string, string> variables)
    {
        // out parameters
        var parameters = method.GetParameters();
        for (var parameterIndex = 0; parameterIndex < parameters.Length; parameterIndex++)
        {
            var parameter = parameters[parameterIndex];
            if (!RestParameter.IsOutParameter(parameter))
                continue;
            var parameterName = RestMethod.GetParameterName(parameter);
            if (!variables.TryGetValue(parameterName, out var parameterValue))
            {
                // A missing variable resets the argument to its type default, so a stale input
                // value is never left in an out slot.
                arguments[parameterIndex] = parameter.ParameterType.Default();
                continue;
            }

            // Out parameter types are by-reference types, so the element type is used for
            // conversion.
            arguments[parameterIndex] = RestMethod.FromLiteral(parameterValue, parameter.ParameterType.Unreference());
        }
    }

    /// <summary>
    /// Gets the result.
    /// Performs the call, with retries support for connection problems.
    /// For HTTP error, do not retry.
    /// </summary>
    /// <param name="call">The call.</param>
    /// <param name="resultType">Type of the result.</param>
    /// <param name="variables">The variables.</param>
    /// <param name="retries">The retries.</param>
    /// <returns></returns>
    /// <exception cref="ConnectionException"></exception>
    protected virtual object? GetResult(RestCall call, Type resultType, out IDictionary<string, string> variables, int retries = 3)
    {
        object? result;
        Uri? callUri = null;
        // retry starts at 1, so with retries = 3 there are four attempts in all; with 0 there is
        // one.
        for (var retry = 1; ; retry++)
        {
            try
            {
                result = GetResult(call, resultType, out variables, out callUri);
                break;
            }
            catch (SocketException e)
            {
                // Only socket and I/O faults are retried; HTTP error statuses throw from the inner
                // call and pass straight through.
                if (retry > retries)
                    throw new ConnectionException("E0070", callUri, e);
            }
            catch (IOException e)
            {
                if (retry > retries)
                    throw new ConnectionException("E0078", callUri, e);
            }

            // The quadratic backoff waits 1 s, 4 s and then 9 s between the first four attempts.
            Fiber.Sleep(retry * retry * 1000);
        }
        return result;
    }

    /// <summary>
    /// Gets the <paramref name="call" /> result. <paramref name="resultType" /> is as specified in REST method.
    /// </summary>
    /// <param name="call">The call.</param>
    /// <param name="resultType">Type of the result.</param>
    /// <param name="variables">The variables.</param>
    /// <param name="callUri">The call URI.</param>
    /// <param name="etag">The etag.</param>
    /// <returns>
    /// result value
    /// </returns>
    protected object? GetResult(RestCall call, Type resultType, out IDictionary<string, string> variables, out Uri? callUri, string? etag = null)
    {
        callUri = GetRequestUri(call);
        // Cache hits skip the request entirely, including the etag, and return the same object
        // instance each time.
        if (urlCache.TryGetValue(callUri, out var value))
        {
            // not expired yet
            if (!value.ValidUntil.IsExpired())
            {
                variables = value.Variables;
                return value.Value;
            }

            // Expired entries are removed first so that a failed refresh never leaves old data
            // behind.
            urlCache.Remove(callUri);
        }

        using var httpRequest = CreateRequest(call, callUri, etag);
        // This fixed 10-second argument replaces any retry parameters the base class would pass.
        using var response = SendRequest(httpRequest, 10.Seconds());
        // Variables are read before the status check so that they reflect this response even when
        // an error is thrown.
        variables = GetHttpVariables(response);

        if (response.StatusCode.IsError())
            throw RestClient.ToException(response, httpRequest);

        if (resultType == typeof(void))
            return null;

        // do not even check MIME type
        if (resultType == typeof(Stream))
            return response.OwnContentStream();

        // get the bytes and cache it
        var responseBytes = GetResponseBytes(response);
        var contentType = response["Content-Type"];
        var result = RestClient.GetResult(responseBytes, variables, contentType, resultType);
        var maxAge = response.CacheControl.MaxAge;

        // Only responses carrying max-age are cached; the expiry is measured in UTC from the time
        // the response was received.
        if (maxAge != null)
            urlCache[callUri] = (result, variables, Time.Now.DateTimeUtc + maxAge.Value);

        return result;
    }
}

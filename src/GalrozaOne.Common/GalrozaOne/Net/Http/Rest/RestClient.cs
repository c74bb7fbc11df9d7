namespace GalrozaOne.Net.Http.Rest;

using GalrozaOne.Async;
using GalrozaOne.Convert;
using GalrozaOne.Http;
using GalrozaOne.IO;
using GalrozaOne.Serialization;
using GalrozaOne.Text;
using GalrozaOne.Utility;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Authentication;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// RestClient.
/// </summary>
public static class RestClient
{
    private static readonly SerializationMapper _dataContractMapper = new DataContractSerializationMapper(DataContractSerializationMapperOptions.Default);

    /// <summary>
    /// Gets the REST call.
    /// </summary>
    /// <param name="instance">The instance.</param>
    /// <param name="methodInfo">The method information.</param>
    /// <param name="parameters">The parameters.</param>
    /// <param name="postProcessArgument">Argument post-processing</param>
    /// <returns></returns>
    public static RestCall GetCall(object instance, MethodInfo methodInfo, IList<object> parameters, Func<string, object, object> postProcessArgument=null)
        => GetCall(instance, methodInfo, parameters, null, postProcessArgument);

    /// <summary>
    /// Gets the REST call.
    /// </summary>
    /// <param name="instance">The instance.</param>
    /// <param name="methodInfo">The method information.</param>
    /// <param name="parameters">The parameters.</param>
    /// <param name="preferredMimeType">Type of the preferred MIME.</param>
    /// <param name="postProcessArgument">Argument post-processing</param>
    /// <returns></returns>
    public static RestCall GetCall(object instance, MethodInfo methodInfo, IList<object> parameters, string? preferredMimeType, 
        Func<string, object, object>? postProcessArgument = null)
    {
        postProcessArgument ??= (_, v) => v;
        return GetCall0(instance, methodInfo, parameters, preferredMimeType, postProcessArgument);
    }

    /// <summary>
    /// Gets the REST call.
    /// </summary>
    /// <param name="instance">The instance.</param>
    /// <param name="methodInfo">The method information.</param>
    /// <param name="parameters">The parameters.</param>
    /// <param name="preferredMimeType">Type of the preferred MIME.</param>
    /// <param name="postProcessArgument">Argument post-processing</param>
    /// <returns></returns>
    private static RestCall? GetCall0(object? instance, MethodInfo methodInfo, IList<object?> parameters, string? preferredMimeType, 
        Func<string, object?, object?> postProcessArgument)
    {
        var restMethod = RestMethod.FromWebMethod(instance, methodInfo);
        if (restMethod == null)
            return null;
        var nameParameterDictionary = methodInfo.GetParameters().
            SelectIndex((p, i) => (p, parameters[i]));
        var apiParameters = nameParameterDictionary.Where(t => RestParameter.IsInParameter(t.p)).
            ToImmutableDictionary(t => RestMethod.GetParameterName(t.p));
        var restCallParameters = new RestParameterBuilder { Parameters = apiParameters, Formatter = postProcessArgument, Method = restMethod };
        // Path placeholders are filled from the bound parameters, and each one used here is marked
        // as consumed, so it cannot also end up as the body.
        var relativeUri = String2.Format(CultureInfo.InvariantCulture, restMethod.Path,
            restCallParameters.TryGetLiteral);
        // The query is built after the path and before the headers and the body check, because
        // each step consumes parameters and the body is whatever none of them used.
        var uriParameters = GetUriParameters(restMethod, restCallParameters);
        var additionalHttpHeaders = GetAdditionalHttpHeaders(preferredMimeType, apiParameters, restCallParameters);
        // Only one bound parameter may be left over after the path, query and header placeholders
        // have consumed theirs; that leftover becomes the body. Two or more leftovers leave no way
        // to choose, so the call is rejected before any body is built.
        if (restCallParameters.UnusedParameters.Count() > 1)
            throw new InvalidOperationException("Can not use more than one parameter as body");
        (var bodyBytes, var bodyContentType) = GetBody(preferredMimeType, restCallParameters);
        var restCall = new RestCall(restMethod.Verb, relativeUri, uriParameters, bodyBytes, bodyContentType, restMethod.AuthenticationType);
        restCall.Headers.AddRange(additionalHttpHeaders);
        return restCall;
    }

    /// <summary>
    /// Gets the body.
    /// </summary>
    /// <param name="preferredMimeType">Type of the preferred.</param>
    /// <param name="restCallParameters">Call parameters.</param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException">When sending a body, the method must be PUT or POST</exception>
    private static (byte[]?, string?) GetBody(string? preferredMimeType, RestParameterBuilder restCallParameters)
    {
        byte[]? bodyValue = null;
        string? bodyContentType = null;
        if (restCallParameters.UnusedParameters.Count() == 1)
        {
            // A body can only go with verbs other than GET and DELETE; this is checked only when
            // exactly one leftover parameter exists.
            if (restCallParameters.Method.Verb == "GET" || restCallParameters.Method.Verb == "DELETE")
                throw new InvalidOperationException("When sending a body, the method must be PUT or POST");
            var bodyParameter = restCallParameters.UnusedParameters.Single().Value;
            // Raw types are sent unchanged as octet-stream and ignore the preferred MIME type.
            // Other values are serialized, with JSON as the default.
            if (RestMethod.IsRaw(bodyParameter.Item1.ParameterType))
            {
                bodyValue = GetRawBytes(bodyParameter.Item2);
                bodyContentType = "application/octet-stream";
            }
            else
            {
                bodyContentType = preferredMimeType ?? "application/json";
                bodyValue = SerializeToArray(bodyParameter.Item2, bodyParameter.Item1.ParameterType, bodyContentType);
            }
        }
        return (bodyValue, bodyContentType);
    }

    /// <summary>
    /// Gets the additional headers
    /// </summary>
    /// <param name="preferredMimeType">Type of the preferred.</param>
    /// <param name="apiParameters">The API parameters.</param>
    /// <param name="restCallParameters">Call parameters.</param>
    /// <returns></returns>
    private static Dictionary<string, string> GetAdditionalHttpHeaders(string? preferredMimeType, IReadOnlyDictionary<string, (ParameterInfo p, object? value)> apiParameters, RestParameterBuilder restCallParameters)
    {
        var client = new Dictionary<string, string>();
        foreach (var name in apiParameters.Keys.ToArray())
        {
            // Parameters whose name starts with the "http:" prefix are mapped to request headers;
            // the five characters of the prefix are removed to get the header name.
            if (!name.StartsWith("http:"))
                continue;
            var headerName = name.Substring(5);
            if (!restCallParameters.TryGetLiteral(name, null, out var headerValue))
                continue;
            // The "nocache$" pseudo-header is not sent as is. It only adds Cache-Control: no-cache
            // when its value converts to true, and false or an unconvertible value adds nothing.
            if (headerName == "nocache$")
            {
                if (MultiConverter.Default.TryConvert<bool>(headerValue, out var b) && b)
                    client["Cache-Control"] = "no-cache";
                continue;
            }
            // Any other name ending in '$' is a marker consumed here and never sent as a header.
            if (headerName.EndsWith("$"))
                continue;
            client[headerName] = headerValue.ToString();
        }
        if (preferredMimeType != null)
            client.Add("Accept", $"{preferredMimeType},*/*;q=0.9");
        return client;
    }

    /// <summary>
    /// Gets the URI parameters.
    /// </summary>
    /// <param name="restMethod">The rest method.</param>
    /// <param name="restCallParameters">Call parameters.</param>
    /// <returns></returns>
    private static string? GetUriParameters(RestMethod restMethod, RestParameterBuilder restCallParameters)
    {
        string? uriParameter = null;
        // query part: split by '&', then test each part, if ok then url-encode, and re-join
        if (restMethod.Query != null)
        {
            // Each '&' segment is handled alone. For example, "a={a}&b={b}" with only a set
            // produces "a=1" and no trailing "b=".
            var queryParameters = restMethod.Query.Split('&');
            var uriParameterList = new List<string>();
            foreach (var parameter in queryParameters)
            {
                var isOk = false;
                var formattedParameter = String2.Format(CultureInfo.InvariantCulture, parameter,
                    (string name, string? format, out object? value) =>
                    {
                        // isOk is set by the lookup itself, so a query segment whose placeholder
                        // has no usable value is dropped whole rather than emitted as an empty
                        // "name=" pair.
                        return restCallParameters.TryGetLiteral(name, format, out value, out isOk);
                    });
                if (isOk)
                    uriParameterList.Add(formattedParameter);
            }
            // With no segment kept, the result stays null rather than an empty string, so no bare
            // '?' is added to the URI.
            if (uriParameterList.Count > 0)
                uriParameter = string.Join("&", uriParameterList);
        }
        return uriParameter;
    }

    /// <summary>
    /// Gets the serializer.
    /// </summary>
    /// <returns></returns>
    private static MimeSerializer GetSerializer() => MimeSerializer.Default;

    /// <summary>
    /// Gets the byte array.
    /// </summary>
    /// <param name="body">The body.</param>
    /// <returns></returns>
    [CanBeNull]
    private static byte[]? GetRawBytes(object? body)
    {
        // A null raw body gives a null byte array, so the request carries no content while the
        // content type stays octet-stream.
        if (body == null)
            return null;
        var bytes = body as byte[];
        if (bytes != null)
            return bytes;
        var stream = body as Stream;
        // A stream body is read to the end and disposed here, so the caller's stream cannot be
        // reused after the call.
        if (stream != null)
            return stream.DisposeToBytes();
        throw new NotSupportedException("E0096");
    }

    /// <summary>
    /// Gets the bytes.
    /// </summary>
    /// <param name="value">The body.</param>
    /// <param name="bodyValueType">Type of the body value.</param>
    /// <param name="contentType">Type of the content.</param>
    /// <returns></returns>
    private static byte[] SerializeToArray(object? value, Type bodyValueType, string contentType)
    {
        using var memoryStream = new MemoryStream();
        // Plain text with a literal type is written as its literal form in UTF-8 without a BOM;
        // every other combination goes through the MIME serializer.
        if (LiteralParameter.IsLiteralizable(bodyValueType) && contentType == "text/plain")
        {
            using var streamWriter = new StreamWriter(memoryStream, Encodings.UTF8NoBom);
            streamWriter.Write(LiteralParameter.ToString(value, null, RestMethod.HttpConverter));
        }
        else
            GetSerializer().Serialize(memoryStream, value, bodyValueType, contentType);
        // ToArray runs after the writer's using scope has ended, so the writer has flushed; it
        // also works on the disposed MemoryStream.
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Gets the result.
    /// </summary>
    /// <param name="bytes">The bytes.</param>
    /// <param name="variables">The variables.</param>
    ///<param name="contentType">Response content type</param>
    /// <param name="resultType">The result type.</param>
    /// <returns></returns>
    public static object? GetResult(byte[] bytes, IDictionary<string, string> variables, string contentType, Type? resultType)
    {
        // For Task<T> the body is read as T and then wrapped in a completed task. A plain Task
        // unwraps to void, so no body is read.
        var isTask = RestType.IsTask(resultType, out var underlyingResultType);
        var result = GetBody(bytes, variables, contentType, underlyingResultType);
        return GetTaskResult(isTask, result, underlyingResultType);
    }

    /// <summary>
    /// Gets the body.
    /// </summary>
    /// <param name="bytes">The bytes.</param>
    /// <param name="variables">Variables</param>
    /// <param name="contentType">Type of the content.</param>
    /// <param name="resultType">Type of the result.</param>
    /// <returns></returns>
    private static object? GetBody(byte[] bytes, IDictionary<string, string> variables, string contentType, Type? resultType)
    {
        if (resultType == null || resultType == typeof(void))
            return null;
        // Stream results wrap the received bytes read-only, whatever the content type.
        if (typeof(Stream).IsAssignableFrom(resultType))
            return new MemoryStream(bytes, false);
        // Octet-stream responses are mapped onto the result type's members, not deserialized.
        if (contentType == "application/octet-stream")
            return DeserializeArray(bytes, variables, resultType);
        // The raw bytes come back unchanged only when the result type is byte[] and the content
        // type is none of JSON, XML or text/plain.
        if (!(contentType == "application/json" ||
              MimeType.IsXml(contentType) ||
              contentType == "text/plain" ||
              resultType != typeof(byte[])))
            return bytes;
        try
        {
            object? deserializedObject;
            if (LiteralParameter.IsLiteralizable(resultType) && contentType == "text/plain")
                deserializedObject = RestMethod.FromLiteral(Encoding.UTF8.GetString(bytes), resultType);
            else
            {
                using var memoryStream = new MemoryStream(bytes);
                deserializedObject = GetSerializer().Deserialize(memoryStream, resultType, contentType);
            }
            return deserializedObject;
        }
        catch (Exception)
        {
            // deserialization failed, so return just nothing
            return null;
        }
    }

    /// <summary>
    /// Deserializes the array.
    /// </summary>
    /// <param name="bytes">The bytes.</param>
    /// <param name="variables">Variables</param>
    /// <param name="resultType">Type of the result.</param>
    /// <returns></returns>
    private static object? DeserializeArray(byte[] bytes, IDictionary<string, string> variables, Type resultType)
    {
        if (resultType == typeof(byte[]))
            return bytes;
        // The result type needs a public parameterless constructor. The member mapped to the empty
        // key receives the whole payload, and every other member comes from the matching response
        // variable.
        var resultObject = Activator.CreateInstance(resultType);
        foreach (var mapping in _dataContractMapper.GetClassMapping(resultType))
        {
            if (mapping.Key == "")
            {
                mapping.Value.SetValue(resultObject, bytes);
                continue;
            }
            // A missing variable leaves variable null, and that null is still converted and
            // assigned.
            variables.TryGetValue(mapping.Key, out var variable);
            var value = RestMethod.FromLiteral(variable, mapping.Value.Type);;
            mapping.Value.SetValue(resultObject, value);
        }
        return resultObject;
    }

    /// <summary>
    /// Gets the result for tasks.
    /// </summary>
    /// <param name="isTask">if set to <c>true</c> [is task].</param>
    /// <param name="result">The result.</param>
    /// <param name="taskResultType">Type of the task result.</param>
    /// <returns></returns>
    private static object? GetTaskResult(bool isTask, object? result, Type? taskResultType)
    {
        if (!isTask)
            return result;
        // A non-generic Task result gets the shared completed task, and the body is ignored.
        if (taskResultType == null || taskResultType == typeof(void))
            return Task.CompletedTask;
        return TaskHelper.AsCompletedTask(result, taskResultType);
    }

    /// <summary>
    /// Gets the exception.
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="relatedHttpRequest">The related HTTP request, only used for setting data on exception.</param>
    /// <returns></returns>
    public static Exception ToException(this HttpResponse httpResponse, HttpRequest? relatedHttpRequest)
    {
        // GetException returns null for codes below 400, so calling this on a success response
        // throws a NullReferenceException when Data is set on the next line.
        var exception = GetException(httpResponse.StatusCode);
        exception.Data["StatusCode"] = httpResponse.StatusCode;
        exception.Data["Response"] = httpResponse.ToString();
        if (httpResponse.HasContent)
        {
            // The content stream is retained so that disposing the reader leaves it open. The full
            // content text is copied into the exception data for diagnostics.
            using var reader = new StreamReader(StreamRetainer.Retain(httpResponse.ContentStream));
            exception.Data["Content"] = reader.ReadToEnd();
        }

        exception.Data["Exception"] = HttpHeaderExtensions.GetLiteralException(httpResponse);
        if (relatedHttpRequest != null)
        {
            exception.Data["RequestMethod"] = relatedHttpRequest.Method;
            exception.Data["RequestUri"] = relatedHttpRequest.Uri;
            var authorization = relatedHttpRequest["Authorization"];
            // Only the scheme word of the Authorization header is recorded, such as "Bearer", so
            // the credential is kept out of the exception data.
            exception.Data["Authorization"] = authorization?.Split(' ')[0];
        }
        return exception;
    }

    /// <summary>
    /// Gets the exception.
    /// </summary>
    /// <param name="statusCode">The status code.</param>
    /// <returns></returns>
    public static Exception? GetException(this HttpStatusCode statusCode)
    {
        switch (statusCode)
        {
            case HttpStatusCode.BadRequest: //400 Request format or value is invalid.
                return new InvalidOperationException();
            case HttpStatusCode.Unauthorized: //401 Authentication/Authorization has failed.
                return new AuthenticationException();
            case HttpStatusCode.PaymentRequired: //402 Reserved for future use
                return new UnauthorizedAccessException();
            case HttpStatusCode.Forbidden: //403 Access to this resource is denied.
                return new UnauthorizedAccessException();
            case HttpStatusCode.NotFound: //404 Resource not found.
                return new FileNotFoundException();
            case HttpStatusCode.MethodNotAllowed: //405 Method used against a resource is not supported.
                return new InvalidOperationException();
            case HttpStatusCode.NotAcceptable: //406 Media types in content-type header is bad.
                return new InvalidOperationException();
            case HttpStatusCode.ProxyAuthenticationRequired: //407
                return new AuthenticationException();
            case HttpStatusCode.RequestTimeout: //408 Request operation has timed out.
                return new TimeoutException();
            case HttpStatusCode.Conflict: //409 Parameters passed are in conflict.
                return new InvalidOperationException();
            case HttpStatusCode.Gone: //410 Resource is no longer available.
                return new ObjectDisposedException("");
            case HttpStatusCode.LengthRequired: //411 Content length is required.
                return new ArgumentException("content-length");
            case HttpStatusCode.PreconditionFailed: //412 The precondition on the resource failed.
                return new InvalidOperationException();
            case HttpStatusCode.RequestEntityTooLarge: //413 Atom payload is too large.
                // 413 is reported as an out-of-range argument named after the status code
                // parameter, not after any request value.
                return new ArgumentOutOfRangeException(nameof(statusCode));
            case HttpStatusCode.RequestUriTooLong: //414 Request URI is too long.
                return new PathTooLongException();
            case HttpStatusCode.UnsupportedMediaType: //415 Atom payload is not a supported format.
                return new InvalidOperationException();
            case HttpStatusCode.RequestedRangeNotSatisfiable: //416 Range request is out of bounds.
                return new IndexOutOfRangeException();
            case HttpStatusCode.ExpectationFailed: //417 Expect header could not be satisfied.
                return new InvalidOperationException();
            case HttpStatusCode.InternalServerError: //500 Internal Exception
                return new Exception();
            case HttpStatusCode.NotImplemented: //501 Method is not implemented.
                return new NotImplementedException();
            case HttpStatusCode.BadGateway: //502 Bad gateway.
                return new Exception();
            case HttpStatusCode.ServiceUnavailable: //503 Service unavailable.
                return new Exception();
            case HttpStatusCode.GatewayTimeout: //504 Gateway timed out.
                return new TimeoutException();
            case HttpStatusCode.HttpVersionNotSupported: //505 HTTP version is not supported
                return new ArgumentException("HTTP");
            default:
                // Unlisted codes of 400 and above map to a plain Exception. Below 400 the result
                // is null, meaning the status is not an error.
                return (int)statusCode >= 400 ? new Exception() : default;
        }
    }
}

using System.IO;
using System.Reflection;
using GalrozaOne.Annotations;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Http;
using GalrozaOne.MrAdvice.Advice;
using GalrozaOne.Net.Http.Rest;
using GalrozaOne.Utility;

namespace GalrozaOne.Server.Client.Http;

/// <summary>
/// The advice serving a Prilanix API interface over REST (see <c>Handle&lt;T&gt;()</c>): each call becomes the HTTP
/// request its attributes describe, sent to a Prilanix server; the response becomes the return value and the out
/// arguments. The <c>{account}</c> placeholders left null are the client's account.
/// </summary>
public abstract class PrilanixApiRestClient : IMethodAdvice, IDisposable
{
    private static readonly string[] AccountParameterNames = [PrilanixObjects.AccountParameterName, "accountOrDelegate"];

    /// <summary>
    /// Initializes a new instance of the <see cref="PrilanixApiRestClient"/> class.
    /// </summary>
    /// <param name="accountName">The account the calls are made for, when they don't name one.</param>
    /// <param name="localApiServiceProvider">The local API service provider, if any.</param>
    protected PrilanixApiRestClient(AccountName? accountName, IServiceProvider? localApiServiceProvider)
    {
        AccountName = accountName;
        LocalApiServiceProvider = localApiServiceProvider;
    }

    /// <summary>
    /// Gets the account the calls are made for.
    /// </summary>
    public AccountName? AccountName { get; }

    /// <summary>
    /// Gets the local API service provider.
    /// </summary>
    protected IServiceProvider? LocalApiServiceProvider { get; }

    /// <inheritdoc />
    public void Advise(MethodAdviceContext context)
    {
        var targetMethod = (MethodInfo)context.TargetMethod;
        if (targetMethod.DeclaringType == typeof(IDisposable))
        {
            Dispose();
            return;
        }
        var preferredMimeType = targetMethod.GetCustomAttribute<PreferredMimeTypeAttribute>()?.MimeType;
        var result = Invoke(targetMethod, context.Arguments, preferredMimeType!);
        if (context.HasReturnValue)
            context.ReturnValue = result;
    }

    /// <summary>
    /// Invokes the specified target method.
    /// </summary>
    /// <param name="targetMethod">The target method.</param>
    /// <param name="arguments">The arguments (out arguments are set).</param>
    /// <param name="preferredMimeType">The preferred MIME type, if any.</param>
    protected abstract object? Invoke(MethodInfo targetMethod, IList<object?> arguments, string preferredMimeType);

    /// <summary>
    /// Sends the request.
    /// </summary>
    protected abstract HttpResponse SendRequest(HttpRequest httpRequest, HttpConnectionRetryParameters? retryParameters = null);

    /// <summary>
    /// Formats the arguments: an account left null is the client's account.
    /// </summary>
    protected object? PostProcessArgument(string name, object? value)
    {
        if (value == null && AccountName != null && AccountParameterNames.Contains(name))
            return AccountName;
        return value;
    }

    /// <summary>
    /// Sends a call to a server and gives its result; out arguments are set from the response headers.
    /// </summary>
    /// <param name="restCall">The call.</param>
    /// <param name="returnType">The method return type.</param>
    /// <param name="serverUri">The server URI.</param>
    /// <param name="parameters">The method parameters.</param>
    /// <param name="arguments">The arguments.</param>
    protected object? GetResult(RestCall? restCall, Type returnType, Uri serverUri, ParameterInfo[] parameters, IList<object?> arguments)
    {
        // a method with no REST mapping is local only
        if (restCall == null)
            throw new NotSupportedException("This method has no REST mapping");
        using var httpRequest = CreateRequest(restCall, GetRequestUri(restCall, serverUri));
        using var response = SendRequest(httpRequest);
        var variables = GetHttpVariables(response);
        if (response.StatusCode.IsError())
            throw RestClient.ToException(response, httpRequest);
        SetOutArguments(parameters, arguments, variables);
        if (returnType == typeof(void))
            return null;
        var bytes = GetResponseBytes(response);
        return RestClient.GetResult(bytes, variables!, GetMediaType(response["Content-Type"]), returnType);
    }

    private static string GetMediaType(string? contentType)
        => contentType?.Split(';')[0].Trim() ?? "application/octet-stream";

    private static Uri GetRequestUri(RestCall call, Uri serverUri)
    {
        var query = call.Query.IsNullOrEmpty() ? "" : "?" + call.Query;
        var path = call.Path.TrimStart('/').Replace("#", "%23");
        var basePath = serverUri.AbsolutePath.Trim('/');
        if (!basePath.IsNullOrEmpty())
            basePath = "/" + basePath;
        return new Uri($"{serverUri.Scheme}://{UriExtensions.JoinHostPort(serverUri.Host, serverUri.IsDefaultPort ? null : serverUri.Port)}{basePath}/{path}{query}");
    }

    private static HttpRequest CreateRequest(RestCall call, Uri uri)
    {
        var request = new HttpRequest(uri, call.RequestMethod);
        if (!call.OverrideMethod.IsNullOrEmpty())
            request.SetHeader("X-HTTP-Method-Override", call.OverrideMethod);
        foreach (var header in call.Headers)
            request.SetHeader(header.Key, header.Value);
        if (call.PostData != null)
        {
            request.SetHeader("Content-Type", call.PostDataType);
            request.ContentStream.Write(call.PostData, 0, call.PostData.Length);
        }
        if (call.RequestMethod is "POST" or "PUT" or "DELETE")
            request.SetHeader("ETag", $"W/\"g{Guid.NewGuid():N}\"");
        return request;
    }

    private static Dictionary<string, string?> GetHttpVariables(HttpResponse response)
    {
        var variables = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
        foreach (var tag in response.Tags)
            variables["http:" + tag] = response.GetHeaders(tag).FirstOrDefault();
        return variables;
    }

    private static void SetOutArguments(ParameterInfo[] parameters, IList<object?> arguments, IDictionary<string, string?> variables)
    {
        for (var index = 0; index < parameters.Length; index++)
        {
            var parameter = parameters[index];
            if (!RestParameter.IsOutParameter(parameter))
                continue;
            var type = parameter.ParameterType.IsByRef ? parameter.ParameterType.GetElementType()! : parameter.ParameterType;
            arguments[index] = variables.TryGetValue(RestMethod.GetParameterName(parameter), out var literal) && literal != null
                ? RestMethod.FromLiteral(literal, type)
                : TypeUtility.Default(type);
        }
    }

    private static byte[] GetResponseBytes(HttpResponse response)
    {
        if (!response.HasContent)
            return [];
        using var memoryStream = new MemoryStream();
        response.ContentStream.CopyTo(memoryStream);
        return memoryStream.ToArray();
    }

    /// <inheritdoc />
    public virtual void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}

using GalrozaOne.Annotations;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Http;
using GalrozaOne.Net.Http.Rest;
using GalrozaOne.Utility;
using System.Reflection;

namespace GalrozaOne.Server.Client.Http;

/// <summary>
/// Client bound to one server URI that skips calls the server's API level does not support.
/// </summary>
public class SinglePrilanixApiRestClient : PrilanixApiRestClient
{
    private readonly Uri _uri;
    private readonly PrilanixClient _prilanixClient;
    private readonly bool _throwWhenNotSupported;
    private Version? _serverApiLevel;

    /// <summary>
    /// Initializes a new instance of the <see cref="SinglePrilanixApiRestClient"/> class.
    /// </summary>
    /// <param name="accountName">Name of the account.</param>
    public SinglePrilanixApiRestClient(Uri uri, PrilanixClient prilanixClient, AccountName accountName, bool throwWhenNotSupported = false) : base(accountName, null)
    {
        _uri = uri;
        _prilanixClient = prilanixClient;
        _throwWhenNotSupported = throwWhenNotSupported;
    }

    /// <summary>
    /// The API level is fetched once on first use and then reused; the lookup is not guarded
    /// against concurrent first calls.
    /// </summary>
    private Version ServerApiLevel
        => _serverApiLevel ?? (_serverApiLevel = _prilanixClient.GetFeatures(_uri).ApiLevel);

    /// <summary>
    /// Invokes the specified target method.
    /// </summary>
    /// <param name="targetMethod">The target method.</param>
    /// <param name="arguments">The arguments.</param>
    /// <param name="preferredMimeType">Type of the preferred.</param>
    /// <returns></returns>
    /// <exception cref="System.NotSupportedException"></exception>
    protected override object? Invoke(MethodInfo targetMethod, IList<object?> arguments, string preferredMimeType)
    {
        // Unsupported calls never reach the server: they either throw or return a default value.
        if (!ApiLevelAttribute.Handle(targetMethod, ServerApiLevel))
        {
            if (_throwWhenNotSupported)
                throw new NotSupportedException();
            // A void method yields null; other methods get the default of their return type, for
            // example 0 for int or null for a reference type.
            return targetMethod.ReturnType == typeof(void) ? null : TypeUtility.Default(targetMethod.ReturnType);
        }
        var restCall = RestClient.GetCall(null, targetMethod, arguments, preferredMimeType, PostProcessArgument);
        return GetResult(restCall, targetMethod.ReturnType, _uri, targetMethod.GetParameters(), arguments);
    }

    /// <summary>
    /// Every request goes through the shared PrilanixClient, so its proxy, timeouts and certificate
    /// rules apply here too.
    /// </summary>
    protected override HttpResponse SendRequest(HttpRequest httpRequest, HttpConnectionRetryParameters? retryParameters = null)
        => _prilanixClient.SendRequest(httpRequest, null, retryParameters);
}

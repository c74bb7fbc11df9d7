namespace GalrozaOne.Http.Security;

/// <summary>
/// Base of the server modules that authenticate requests from their Authorization header
/// (or from other headers given to the constructor).
/// </summary>
public abstract class HttpServerAuthenticationModule : IHttpServerModule
{
    public const string AuthorizationHeader = "Authorization";

    private readonly string[] _authorizationHeaderTags;

    protected HttpServerAuthenticationModule(string[] extraAuthorizationHeaderTags)
    {
        _authorizationHeaderTags = new[] { AuthorizationHeader }.Concat(extraAuthorizationHeaderTags ?? []).ToArray();
    }

    public abstract void OnRequestReceived(HttpRequest httpRequest, HttpRequestContext httpRequestContext);

    public virtual void OnBeforeWriteResponse(HttpRequest httpRequest, HttpResponse httpResponse, HttpRequestContext httpRequestContext)
    {
    }

    /// <summary>
    /// The first authorization header found, split in scheme and parameters; null when there is none.
    /// </summary>
    protected string[]? GetAuthorizationHeader(HttpRequest httpRequest)
    {
        foreach (var tag in _authorizationHeaderTags)
        {
            var value = httpRequest.GetHeader(tag);
            if (StringExtensions.IsEmpty(value))
                continue;
            var parts = value.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length == 2 ? parts : [parts[0], ""];
        }
        return null;
    }
}

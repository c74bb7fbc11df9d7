using System.Net;
using System.Text;
using GalrozaOne.Http.IO;

namespace GalrozaOne.Http.Security;

/// <summary>
/// Authenticates requests carrying a "Basic" authorization, and asks for it on an unauthorized response.
/// </summary>
public class BasicHttpServerAuthenticationModule : HttpServerAuthenticationModule
{
    public const string Basic = "basic";

    private readonly IAccountCheckPasswordAuthentication _authentication;
    private readonly string _realm;

    public BasicHttpServerAuthenticationModule(IAccountCheckPasswordAuthentication authentication, string realm)
        : base(Array.Empty<string>())
    {
        _authentication = authentication;
        _realm = realm;
    }

    public override void OnRequestReceived(HttpRequest httpRequest, HttpRequestContext httpRequestContext)
    {
        var value = GetAuthorizationHeader(httpRequest);
        if (value == null || !StringExtensions.EqualsIgnoreCase(value[0], Basic))
            return;
        string literal;
        try
        {
            literal = Encoding.UTF8.GetString(Convert.FromBase64String(value[1].Trim()));
        }
        catch (FormatException)
        {
            return;
        }
        var separator = literal.IndexOf(':');
        if (separator < 0)
            return;
        var login = literal[..separator];
        var password = literal[(separator + 1)..];
        // the password is sent in clear, so the check is told whether the connection is secure
        var secureTransport = httpRequestContext.ConnectionStream?.IsSecure ?? false;
        if (_authentication.CheckPassword(login, password, secureTransport))
            httpRequestContext.SetAuthenticatedUser(login);
    }

    public override void OnBeforeWriteResponse(HttpRequest httpRequest, HttpResponse httpResponse, HttpRequestContext httpRequestContext)
    {
        if (httpResponse.StatusCode != HttpStatusCode.Unauthorized)
            return;
        httpResponse.AddHeader("WWW-Authenticate", $"Basic realm=\"{_realm}\", charset=\"UTF-8\"");
    }
}

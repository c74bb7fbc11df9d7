using System.Net;
using System.Text;

namespace GalrozaOne.Http.Security;

/// <summary>
/// Sends the "Basic" authorization of the credential known for the server.
/// </summary>
public class BasicClientAuthenticationModule : IHttpRequestClientModule
{
    public const string Basic = "Basic";
    public const string AuthorizationHeader = "Authorization";
    public const string ProxyAuthorizationHeader = "Proxy-Authorization";

    private readonly ICredentialsByHost? _credentialsByHost;

    public BasicClientAuthenticationModule(ICredentialsByHost? credentialsByHost) => _credentialsByHost = credentialsByHost;

    public string ID => nameof(BasicClientAuthenticationModule);

    public static string GetAuthorization(NetworkCredential credential) =>
        Basic + " " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credential.UserName + ":" + credential.Password));

    public void OnBeforeWriteRequest(HttpRequest request, IHttpClient httpClient, HttpEnvironment environment)
    {
        var credential = (_credentialsByHost ?? httpClient.CredentialsByHost)?.GetCredential(request.Host, request.Port, Basic);
        if (credential?.UserName != null)
            request.SetHeader(AuthorizationHeader, GetAuthorization(credential));
    }

    public bool ResendRequest(HttpRequest request, HttpResponse response, IHttpClient httpClient, HttpEnvironment environment) => false;
}

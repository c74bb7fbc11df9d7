using System.Net;
using GalrozaOne.Security.Credentials.Universal;

namespace GalrozaOne.IO.FS9.Http.WebDav;

/// <summary>
/// The credentials of a credentials set as the HTTP authentication modules ask for them: the password
/// credential set at the server's node (its host, with its port unless the scheme's default, under https or http).
/// </summary>
public sealed class CredentialsByHost(ICredentialsSet credentials) : ICredentialsByHost
{
    public NetworkCredential? GetCredential(string host, int port, string authenticationType)
        => credentials.GetPasswordCredential("https", port == 443 ? host : $"{host}:{port}")
           ?? credentials.GetPasswordCredential("http", port == 80 ? host : $"{host}:{port}");
}

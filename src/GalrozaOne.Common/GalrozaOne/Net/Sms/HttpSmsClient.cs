/*
 * Sends one SMS per call as an HTTP POST through a client built from the given proxy
 * configuration; subclasses add the headers and write the body.
 */
using GalrozaOne.Http;
using GalrozaOne.Net.Http.Rest;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Utility;
using HttpClient = GalrozaOne.Http.HttpClient;

namespace GalrozaOne.Net.Sms;

public abstract class HttpSmsClient : ISmsClient
{
    private readonly Uri _apiUri;
    private readonly IHttpClient _httpClient;

    protected HttpSmsClient(Uri apiUri, ProxyConfiguration proxyConfiguration)
    {
        _apiUri = apiUri;
        var parameters = proxyConfiguration.CreateHttpClientParameters();
        _httpClient = new HttpClient(parameters);
    }

    public void Send(Sms sms)
    {
        string filteredSender;
        // Credentials are stripped from the request URL. The raw user info is handed to SetHeaders
        // and WriteContent instead, where subclasses place it.
        var httpUri = new UriBuilder(_apiUri) { UserName = null, Password = null }.Uri;
        // The Sms is replaced only when the filter changed the sender.
        if ((filteredSender = FilterSender(sms.From)) != sms.From)
            sms = new Sms(filteredSender, sms.To, sms.Text);
        using var httpRequest = new HttpRequest(httpUri, "POST");
        SetHeaders(httpRequest, _apiUri.UserInfo);
        WriteContent(httpRequest, sms, _apiUri.UserInfo);
        using var httpResponse = _httpClient.SendRequest(httpRequest);
        // An error status is turned into an exception built from the response and the request.
        if (httpResponse.StatusCode.IsError())
            throw RestClient.ToException(httpResponse, httpRequest);
    }

    protected abstract void WriteContent(HttpRequest httpRequest, Sms sms, string userInfo);

    protected virtual string FilterSender(string sender)
    {
        // Cuts senders longer than 11 characters; for example, "MyCompanyAlerts" (15 characters)
        // becomes "MyCompanyAl".
        return sender.Length > 11 ? sender[.. 11] : sender;
    }

    protected virtual void SetHeaders(HttpRequest httpRequest, string userInfo)
    {
    }
}

/*
 * Posts an SMS as a JSON object with From, To and Text keys and authenticates with a bearer token,
 * for API URIs that CanHandle accepts by a case-sensitive substring test.
 */
using GalrozaOne.Http;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Utility;

namespace GalrozaOne.Net.Sms;

/// <summary>
/// Mailjet API client
/// https://dev.mailjet.com/sms/reference/send-message/
/// </summary>
/// <seealso cref="HttpJsonSmsClient" />
public class MailjetSmsClient : HttpJsonSmsClient
{
    public MailjetSmsClient(Uri apiUri, ProxyConfiguration proxyConfiguration) : base(apiUri, proxyConfiguration)
    {
    }

    public static bool CanHandle(Uri uri)
    {
        return uri.ToString().Contains("mailjet");
    }

    protected override void SetHeaders(HttpRequest httpRequest, string userInfo)
    {
        // The whole user info of the API URI is used as the token; when it is empty, no
        // Authorization header is sent.
        if (!userInfo.IsNullOrEmpty())
            httpRequest.SetHeader("Authorization", "Bearer " + userInfo);
    }

    protected override object GetSerializableSms(Sms sms)
    {
        return new Dictionary<string, object>
        {
            { "From", sms.From },
            { "To", sms.To },
            { "Text", sms.Text }
        };
    }
}

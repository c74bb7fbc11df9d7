using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Http;
using GalrozaOne.Net.Proxy;

namespace GalrozaOne.Net.Sms;

/// <summary>
/// Sendinblue SMS client.
/// API documented at https://developers.sendinblue.com/reference/sendtransacsms
/// </summary>
public class SendinblueSmsClient : HttpJsonSmsClient
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SendinblueSmsClient"/> class.
    /// </summary>
    /// <param name="apiUri">The API URI.</param>
    /// <param name="proxyConfiguration">The proxy configuration.</param>
    public SendinblueSmsClient(Uri apiUri, ProxyConfiguration proxyConfiguration) : base(apiUri, proxyConfiguration)
    {
    }

    /// <summary>
    /// Determines whether this instance can handle the specified URI.
    /// </summary>
    /// <param name="uri">The URI.</param>
    /// <returns></returns>
    public static bool CanHandle(Uri uri) => uri.ToString().Contains("sendinblue");

    /// <summary>
    /// Filters the sender.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <returns>Sender name in a format compatible with provider.
    /// For instance, AlphaNumeric must remove any non alphanumeric character.</returns>
    protected override string FilterSender(string sender)
    {
        // alphanumeric only
        return base.FilterSender(new string(sender.Where(char.IsLetterOrDigit).ToArray()));
    }

    /// <summary>
    /// Sets the headers.
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="userInfo">The user information. From is to be set in message.</param>
    protected override void SetHeaders(HttpRequest httpRequest, string? userInfo)
    {
        // The key header is only added when user info is present; an empty or null value sends the
        // request without authentication headers beyond Accept.
        if (!string.IsNullOrEmpty(userInfo))
            httpRequest.SetHeader("api-key", userInfo);
        // Accept is always set, so the provider is asked for a JSON reply whether or not a key was
        // supplied.
        httpRequest.SetHeader("Accept", "application/json");
    }

    /// <summary>
    /// Gets the serializable SMS.
    /// </summary>
    /// <param name="sms">The SMS.</param>
    /// <returns>An object like <see cref="Sms" /> serializable in JSON or XML</returns>
    protected override object GetSerializableSms(Sms sms)
    {
        // Keys here are the provider's field names; sender has already passed through
        // FilterSender, so "My-Shop 1" arrives as "MyShop1".
        return new Dictionary<string, object>
        {
            {"type", "transactional"},
            {"sender", sms.From},
            {"recipient", sms.To},
            {"content", sms.Text},
        };
    }

}

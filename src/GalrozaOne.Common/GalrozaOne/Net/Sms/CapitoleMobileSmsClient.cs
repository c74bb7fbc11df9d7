/*
 * Sends an SMS as an XML document placed in a single URL-encoded form field named XML, for API
 * URIs that CanHandle accepts by a case-sensitive substring test. Credentials come from the user
 * info of the API URI; the base class removes them from the request URL and passes them in here.
 */
using System.Security;
using System.Text;
using GalrozaOne.Http;
using GalrozaOne.IO;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Net.Utility;
using GalrozaOne.Utility;
using static GalrozaOne.Utility.StringEscaping;

namespace GalrozaOne.Net.Sms;

/// <summary>
/// Capitole mobile SMS client
/// http://www.capitolemobile.com/jcms/api_182891/fr/differents-formats-d-appel-aux-api
/// </summary>
/// <seealso cref="HttpSmsClient" />
public class CapitoleMobileSmsClient : HttpSmsClient
{
    public CapitoleMobileSmsClient(Uri apiUri, ProxyConfiguration proxyConfiguration) : base(apiUri, proxyConfiguration)
    {
    }

    public static bool CanHandle(Uri uri)
    {
        return uri.ToString().Contains("capitolemobile");
    }

    protected override void WriteContent(HttpRequest httpRequest, Sms sms, string userInfo)
    {
        // Splits on the first colon only, so a password may contain colons. For example,
        // "user:pa:ss" gives "user" and "pa:ss", and each part is then URL-unescaped.
        var userPassword = userInfo.Split(':', 2);
        var username = Url.Unescape(userPassword[0]);
        var password = Url.Unescape(userPassword[1]);
        var xml = GetXml(sms, username, password);
        httpRequest.SetHeader("Content-Type", "application/x-www-form-urlencoded");
        // Uses ISO-8859-15 when the platform provides it, and ASCII otherwise.
        using var streamWriter = new StreamWriter(httpRequest.ContentStream.Retain(), EncodingUtility.GetSafeEncoding("ISO-8859-15") ?? Encoding.ASCII);
        // The XML is query-escaped so that its markup and line breaks survive form encoding.
        streamWriter.WriteLine("XML={0}", UrlQuery.Escape(xml));
    }

    private static string GetXml(Sms smsRecord, string username, string password)
    {
        // Every value is passed through SecurityElement.Escape, so characters such as < and & in
        // the text become XML entities.
        using var stringWriter = new StringWriter();
        stringWriter.WriteLine("<SMS>");
        stringWriter.WriteLine("    <authentification>");
        stringWriter.WriteLine("        <username>{0}</username>", SecurityElement.Escape(username));
        stringWriter.WriteLine("        <password>{0}</password>", SecurityElement.Escape(password));
        stringWriter.WriteLine("    </authentification>");
        stringWriter.WriteLine("    <message>");
        stringWriter.WriteLine("        <text>{0}</text>", SecurityElement.Escape(smsRecord.Text));
        stringWriter.WriteLine("        <sender>{0}</sender>", SecurityElement.Escape(smsRecord.From));
        stringWriter.WriteLine("    </message>");
        stringWriter.WriteLine("    <recipients>");
        stringWriter.WriteLine("        <gsm>{0}</gsm>", SecurityElement.Escape(smsRecord.To));
        stringWriter.WriteLine("    </recipients>");
        stringWriter.WriteLine("</SMS>");
        return stringWriter.ToString();
    }
}

/*
 * Turns an Email into a Mailjet v3.1 message and posts it through a REST client whose credentials
 * come from the URI's user info. The constructor removes the user name and password from the base
 * URI and hands the credential to the client and a basic authentication module. Send builds one
 * message with CreateMessage and posts it as a one-message batch. CreateMessage maps sender,
 * recipients, body and attachments, replaces any attachment of 10 MiB or more with a short text
 * notice, and then adds headers that ask receivers not to send automatic replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GalrozaOne.Cache;
using GalrozaOne.Http;
using GalrozaOne.Http.Security;
using GalrozaOne.Information.Platform;
using GalrozaOne.MrAdvice.Advice;
using GalrozaOne.Net.Email;
using GalrozaOne.Net.Email.Mailjet;
using GalrozaOne.Net.Http;
using GalrozaOne.Net.Http.Rest;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Net.Utility;
using GalrozaOne.Utility;

/// <summary>
/// Sends e-mails using the Mailjet v3.1 API
/// </summary>
internal sealed partial class MailjetEmailClient : IEmailClient
{
    private readonly IMailjetV31Api _api;
    /// <summary>
    /// GetOwnerId reads owner ids from this cache and passes LoadOwnerId as the loader.
    /// </summary>
    private readonly ICache<string, long> _ownerIdCache = new MemoryCache<string, long>(100, true, null);

    private static readonly IMimeTypeProvider MimeTypeProviderInstance = PlatformProvider.GetImplementation<IMimeTypeProvider>();

    private static IMimeTypeProvider MimeTypeProvider => MimeTypeProviderInstance;

    public MailjetEmailClient(Uri uri, ProxyConfiguration proxyConfiguration)
    {
        // User info is cleared so the credentials are not part of the base address; they reach the
        // server through the credential and the authentication module instead.
        var uriBuilder = new UriBuilder(uri)
        {
            UserName = null,
            Password = null
        };
        var credential = UriUtility.GetCredential(uri);
        var httpClientParameters = proxyConfiguration.CreateHttpClientParameters();
        var restClient = new HttpClientRestClient(uriBuilder.Uri, httpClientParameters, credential,
            HttpModule.DefaultAnd(new IHttpModule[] { new BasicClientAuthenticationModule(credential) }));
        _api = restClient.Handle<IMailjetV31Api>(null, null);
    }

    /// <summary>
    /// Determines whether the given URI targets the Mailjet API
    /// </summary>
    public static bool IsMailjetUri(Uri uri)
    {
        // Scheme and host are compared without regard to case, and port and path are ignored, so
        // plain http to the same host does not match.
        return uri.Scheme.NoCaseEquals("https") && uri.Host.NoCaseEquals("api.mailjet.com");
    }

    /// <summary>
    /// An InvalidOperationException while building or sending is passed on to the caller, so the
    /// caller learns that the message was not sent.
    /// </summary>
    public void Send(Email email)
    {
        try
        {
            var message = CreateMessage(email);
            // Each call posts a batch that holds exactly one message.
            _api.Send(new MailjetSend { Messages = new[] { message } });
        }
        catch (InvalidOperationException)
        {
            throw;
        }
    }

    private static IEnumerable<IReadOnlyCollection<TStatistic>> EnumerateStatistics<TStatistic>(Func<int, int, IMailjetStatistics<TStatistic>> getStatistics)
    {
        const int pageSize = 100;
        var offset = 0;
        // Requests pages of 100 until Data is null or a page comes back short. For example, pages
        // of 100, 100 and 37 are requested at offsets 0, 100 and 200, and paging stops after the
        // third. A final page of exactly 100 causes one more request.
        for (; ; )
        {
            var statistics = getStatistics(offset, pageSize);
            if (statistics.Data == null)
                yield break;
            yield return statistics.Data;
            if (statistics.Data.Length != pageSize)
                yield break;
            offset += statistics.Data.Length;
        }
    }

    private long GetOwnerId(string key)
    {
        return _ownerIdCache.Get(key, LoadOwnerId);
    }

    private static MailjetMessage CreateMessage(Email email)
    {
        var attachments = email.Attachments;
        // IsBodyHtml decides which one of HtmlPart and TextPart is set, and only the text body
        // gets Windows newlines. An empty sender name is sent as null, and open and click tracking
        // are turned off. Attachments with a ContentID go to InlinedAttachments and the rest to
        // Attachments; both are null when there are no attachments.
        var message = new MailjetMessage
        {
            Headers = new Dictionary<string, object>(),
            From = new MailjetEmailRecipient { Email = email.SenderAddress, Name = email.SenderName.EmptyAsNull() },
            To = email.TargetMailAddresses.Select(address => new MailjetEmailRecipient { Email = address.Address, Name = address.DisplayName }).ToArray(),
            Priority = (int)email.Priority,
            Subject = email.Subject,
            CustomID = email.ID,
            HtmlPart = email.IsBodyHtml ? email.Body : null,
            TextPart = email.IsBodyHtml ? null : email.Body.ToWindowsNewLines(),
            TrackOpens = "disabled",
            TrackClicks = "disabled",
            ReplyTo = email.ReplyToAddress.IsNullOrEmpty() ? null : new MailjetEmailRecipient { Email = email.ReplyToAddress },
            Attachments = attachments != null && attachments.Length > 0
                ? attachments.Where(attachment => attachment.ContentID == null)
                    .Select(attachment => CreateAttachment(attachment, attachment.Data.Length >= UnitsUtility.MiB(10))).ToArray()
                : null,
            InlinedAttachments = attachments != null && attachments.Length > 0
                ? attachments.Where(attachment => attachment.ContentID != null)
                    .Select(attachment => CreateAttachment(attachment, attachment.Data.Length >= UnitsUtility.MiB(10))).ToArray()
                : null,
        };

        AddAutoResponseHeaders(message);
        return message;
    }

    private static MailjetEmailAttachment CreateAttachment(EmailAttachment attachment, bool tooBig)
    {
        if (tooBig)
        {
            // The size is shown in KiB by shifting right ten bits. For example, 12,582,912 bytes
            // gives 12288KiB. The original data and ContentID are not sent.
            var notice = $"Due to limitations in your mailbox quota, the attached file \"{attachment.Name}\" (size {attachment.Data.Length >> 10}KiB) was too big to fit.";
            return new MailjetEmailAttachment
            {
                Content = Encoding.UTF8.GetBytes(notice),
                Filename = "File.txt",
                ContentType = "text/plain"
            };
        }

        return new MailjetEmailAttachment
        {
            Content = attachment.Data,
            Filename = attachment.Name,
            ContentType = attachment.Type ?? MimeTypeProvider.GetMimeTypeByName(attachment.Name),
            ContentID = attachment.ContentID
        };
    }

    private static void AddAutoResponseHeaders(MailjetMessage message)
    {
        // Assigning through the indexer overwrites existing values, so these headers are never
        // duplicated.
        message.Headers["X-Auto-Response-Suppress"] = "DR, OOF, AutoReply";
        message.Headers["Precedence"] = "list";
    }
}

/*
 * Declares mail endpoints: Send posts an Email body to /s9/mail, and GetStatistics reads
 * statistics for one recipient, optionally limited to the period after since.
 */
using GalrozaOne.Annotations;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Net.Email;

namespace GalrozaOne.Server;

[WebNamespace("/s9/mail")]
[DynamicHandle]
public interface IEmailPrilanixApi9
{
    [WebInvoke(UriTemplate = "/s9/mail", Method = "POST")]
    void Send(Email email);

    [WebGet(UriTemplate = "/s9/mail/{recipientAddress}/statistics?since={since}")]
    [ApiLevel(MinimumVersion = "9.13")]
    EmailRecipientStatistics GetStatistics(string recipientAddress, DateTimeOffset? since = null);
}

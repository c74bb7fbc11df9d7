/*
 * Sends an Email over SMTP with System.Net.Mail, taking host, port, TLS and credentials from a
 * URI. Send checks the sender and recipients, builds a MailMessage with headers, body and
 * attachments, and sends it. On the first SMTP failure it resends once, either to all targets or
 * to each failed recipient separately. The resent message replaces every attachment with a short
 * text note about the attachment's size. Statistics return null, and a non-null proxy
 * configuration is rejected when the client is constructed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Text;
using GalrozaOne.Information.Platform;
using GalrozaOne.Log;
using GalrozaOne.Net.Http;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Net.Utility;
using GalrozaOne.Time;
using GalrozaOne.Utility;

namespace GalrozaOne.Net.Email;


/// <summary>
/// Sends Email through SMTP servers
/// </summary>
public class SmtpEmailClient : IEmailClient
{
    private readonly Uri _smtpServer;
    /// <summary>
    /// Only the server URI is kept. Passing any proxy configuration throws ArgumentException, so
    /// callers must pass null.
    /// </summary>
    public SmtpEmailClient(Uri smtpServer, ProxyConfiguration? proxyConfiguration)
    {
        _smtpServer = smtpServer;
        if (proxyConfiguration != null)
            throw new ArgumentException("Proxy not supported here (will this ever happen?)");
    }

    /// <summary>
    /// Resolved once at type initialization and shared by all instances. It is consulted only for
    /// attachments without an explicit type.
    /// </summary>
    private static readonly IMimeTypeProvider MimeTypeProvider = PlatformProvider.GetImplementation<IMimeTypeProvider>();

    private static IMimeTypeProvider GetMimeTypeProvider() => MimeTypeProvider;

    /// <summary>
    /// In Send, only plain smtp leaves SSL off, so both smtps and smtpes turn it on.
    /// </summary>
    public static bool CanHandle(Uri uri)
    {
        if (uri.Scheme.NoCaseEquals("smtp")) return true;
        if (uri.Scheme.NoCaseEquals("smtps")) return true;
        return uri.Scheme.NoCaseEquals("smtpes");
    }

    void IEmailClient.Send(Email email) =>
        Send(email, _smtpServer);

    /// <summary>
    /// SMTP gives no delivery statistics, so this always returns null.
    /// </summary>
    EmailRecipientStatistics? IEmailClient.GetStatistics(string id, DateTimeOffset since)
    {
        return null;
    }

    /// <summary>
    /// Checks run before any connection is made: an empty sender, or a null or empty target list,
    /// throws ArgumentException. The list read once here is reused by the retry.
    /// </summary>
    private static void Send(Email email, Uri endpoint)
    {
        if (email.SenderAddress.IsNullOrEmpty())
            throw new ArgumentException("There must be a sender address");
        var targets = email.TargetMailAddresses?.Read();
        if (targets is null or { Count: 0 })
            throw new ArgumentException("There must be a target address (subject is " + email.Subject + ")");
        Send(email, endpoint, targets, 0);
    }

    private static void Send(Email email, Uri uri, IReadOnlyCollection<MailAddress> targets, int retryCount)
    {
        // Falls back to port 25 when GetPort returns null. A fresh client is created and disposed
        // for each attempt, including the retry.
        var smtpClient = new SmtpClient(uri.Host, uri.GetPort() ?? 25);
        try
        {
            smtpClient.EnableSsl = !uri.Scheme.NoCaseEquals("smtp");
            // add credentials if there are any
            smtpClient.Credentials = uri.GetCredential();
            // avoid hanging if servers ignore connections
            smtpClient.Timeout = (int)UnitsUtility.Minutes(3).TotalMilliseconds;
            // retryCount > 0 becomes tooBig, so only the retried message carries size notes
            // instead of files. Hosts ending in .mailjet.com get the tracking-disable headers.
            var mailMessage = GetMailMessage(email, targets, retryCount > 0, uri.Host.EndsWith(@".mailjet.com"));
            try
            {
                smtpClient.Send(mailMessage);
            }
            catch (SmtpFailedRecipientsException se)
            {
                // SmtpFailedRecipientsException derives from SmtpException, so this catch must
                // stay before the SmtpException one. If the per-recipient resends fail, the
                // AggregateException thrown by AddException escapes. Otherwise the original
                // exception is rethrown, even when every resend succeeded.
                AddException(email, uri, retryCount, se);
                // receipts will be resilient upon retry failure
                throw;
            }
            catch (AggregateException ae) when (ae.InnerException is SmtpFailedRecipientsException se)
            {
                // Same handling when the recipient failure arrives as the inner exception of an
                // AggregateException.
                AddException(email, uri, retryCount, se);
                // receipts will be resilient upon retry failure
                throw;
            }
            catch (SmtpException se)
            {
                // On the first attempt, CatchException resends to all targets. A failing resend
                // throws from inside it; a successful one still ends in this rethrow.
                CatchException(email, uri, targets, retryCount, se);
                throw;
            }
            catch (AggregateException ae) when (ae.InnerException is SmtpException se)
            {
                CatchException(email, uri, targets, retryCount, se);
                throw;
            }
            finally
            {
                // Disposing the message also disposes its attachments and their memory streams,
                // whether or not the send succeeded.
                mailMessage?.Dispose();
            }
        }
        finally
        {
            smtpClient.Dispose();
        }
    }

    private static void AddDefaultHeaders(MailMessage mailMessage)
    {
        // Asks receivers to suppress delivery reports, out-of-office replies and auto-replies. The
        // List-Id holds a fresh GUID and the UTC two-digit month followed by the four-digit year;
        // together with Precedence list it marks the mail as bulk.
        mailMessage.Headers["X-Auto-Response-Suppress"] = "DR, OOF, AutoReply";
        var now = Time.Now.DateTimeUtc;
        mailMessage.Headers["List-Id"] = $"Galroza One automated email <arxone.{Guid.NewGuid():N}.{now.Month:D2}{now.Year:D4}.localhost>";
        mailMessage.Headers["Precedence"] = "list";
    }

    private static Attachment GetAttachment(EmailAttachment ea, bool tooBig)
    {
        if (tooBig)
        {
            // The shift converts bytes to KiB, rounding down: 5000 >> 10 gives 4. The note is sent
            // in place of the file as File.txt.
            var text = $"Due to limitations in your mailbox quota, the attached file \"{ea.Name}\" (size {ea.Data.Length >> 10}KiB) was too big to fit.";
            return new Attachment(new MemoryStream(Encoding.UTF8.GetBytes(text)), "File.txt", "text/plain");
        }

        var attachment = new Attachment(new MemoryStream(ea.Data), ea.Name, GetMimeType(ea));
        // A ContentID makes the attachment inline so an HTML body can reference it. This step
        // relies on ContentDisposition being non-null.
        if (ea.ContentID != null)
        {
            attachment.ContentId = ea.ContentID;
            attachment.ContentDisposition!.DispositionType = "inline";
        }

        return attachment;
    }

    private static string? GetMimeType(EmailAttachment emailAttachment)
    {
        // An explicit Type always wins, and octet-stream is only logged. Otherwise the type is
        // looked up from the file name and returned as is.
        if (!emailAttachment.Type.IsNullOrEmpty())
        {
            if (emailAttachment.Type == "application/octet-stream")
                LogDebug($"MIME type for {emailAttachment.Name} is binary");
            return emailAttachment.Type;
        }
        var mimeType = GetMimeTypeProvider().GetMimeTypeByName(emailAttachment.Name);
        LogDebug($"Getting MIME type for {emailAttachment.Name} --> {mimeType}");
        return mimeType;
    }

    private static void CatchException(Email email, Uri uri, IReadOnlyCollection<MailAddress> mailAddresses, int retryCount, SmtpException se)
    {
        // Only the first attempt resends, to the same targets with retryCount 1. A failure in that
        // resend propagates out of here, so a retry is never retried.
        if (retryCount == 0)
        {
            LogDebug($"SMTP exception (code {(int)se.StatusCode}) while sending e-mail: {se}");
            Send(email, uri, mailAddresses, retryCount + 1);
        }
        LogDebug($"SMTP exception (code {(int)se.StatusCode}) while sending e-mail: {se}");
    }

    /// <summary>
    /// Logging, too
    /// </summary>
    private static void LogDebug(FormattableString value) =>
        Log9.WriteDebug(value);

    private static void AddException(Email email, Uri uri, int retryCount, SmtpFailedRecipientsException se)
    {
        // Each failed recipient is resent on its own with retryCount 1, and errors are collected
        // so every recipient is tried before one AggregateException is thrown. Recipients that did
        // not fail are not resent.
        if (retryCount == 0)
        {
            LogDebug($"SMTP recipients had errors: {se}");
            var exceptions = new List<Exception>();
            foreach (var failed in se.InnerExceptions)
            {
                try
                {
                    Send(email, uri, new MailAddress(failed.FailedRecipient).ToReadOnlySingleton(), retryCount + 1);
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }
            // throw exception if there is any
            if (exceptions.Count > 0)
                throw new AggregateException(exceptions);
        }
        // Reached on a retry, or on the first attempt when every per-recipient resend succeeded.
        foreach (var failed in se.InnerExceptions)
        {
            LogDebug($"SMTP recipient had error {failed.StatusCode}: {failed.FailedRecipient} {se}");
        }
    }

    /// <summary>
    /// The Headers indexer replaces earlier values. availableFooter only decides whether the
    /// Mailjet tracking headers are added.
    /// </summary>
    private static MailMessage GetMailMessage(Email email, IEnumerable<MailAddress> targets, bool tooBig, bool availableFooter)
    {
        var mailMessage = new MailMessage();
        mailMessage.From = new MailAddress(email.SenderAddress!, email.SenderName);
        mailMessage.To.AddRange(targets);
        if (!email.ReplyToAddress.IsNullOrEmpty())
            mailMessage.ReplyToList.Add(email.ReplyToAddress);
        mailMessage.Priority = email.Priority;
        // subject
        mailMessage.Subject = email.Subject;
        // body
        mailMessage.IsBodyHtml = email.IsBodyHtml;
        mailMessage.Headers["Content-Encoding"] = email.IsBodyHtml ? "text/html" : "text/plain";
        mailMessage.Headers["Message-ID"] = email.ID;
        mailMessage.Body = GetBody(email);

        if (availableFooter)
            DisableMailjetFooters(mailMessage);

        AddDefaultHeaders(mailMessage);

        // attachments
        if (email.Attachments != null)
            mailMessage.Attachments.AddRange(email.Attachments.Select(ea => GetAttachment(ea, tooBig)));

        return mailMessage;
    }

    private static void DisableMailjetFooters(MailMessage mailMessage)
    {
        // Headers.Add appends rather than replaces; GetMailMessage calls this once per message.
        mailMessage.Headers.Add(@"X-Mailjet-TrackOpen", @"disable");
        mailMessage.Headers.Add(@"X-Mailjet-TrackClick", @"disable");
    }

    /// <summary>
    /// Gets the body.
    /// </summary>
    /// <param name="email">The email.</param>
    /// <returns></returns>
    private static string GetBody(Email email)
    {
        // HTML bodies pass through unchanged; plain text goes through ToWindowsNewLines.
        if (email.IsBodyHtml)
            return email.Body;
        return email.Body.ToWindowsNewLines();
    }
}

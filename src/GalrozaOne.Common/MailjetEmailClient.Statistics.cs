using System;
using System.Linq;
using GalrozaOne.Net.Email;
using GalrozaOne.Net.Email.Mailjet;

/// <summary>
/// Recipient statistics read back from the Mailjet API
/// </summary>
internal sealed partial class MailjetEmailClient
{
    /// <summary>
    /// Counts the messages sent to the recipient since the given date, by their Mailjet status.
    /// </summary>
    public EmailRecipientStatistics GetStatistics(string email, DateTimeOffset since)
    {
        var contactId = GetOwnerId(email);
        var messages = EnumerateStatistics((offset, limit) => _api.GetMessagesStatistics(contactId, since.UtcDateTime, offset, limit))
            .SelectMany(page => page).ToList();
        int Count(params MailjetStatus[] statuses) => messages.Count(message => statuses.Contains(message.Status));
        return new EmailRecipientStatistics
        {
            EmailAddress = email,
            Since = since,
            Pending = Count(MailjetStatus.Queued, MailjetStatus.Deferred, MailjetStatus.Unknown),
            SentTotal = messages.Count,
            SentSuccess = Count(MailjetStatus.Sent, MailjetStatus.Opened, MailjetStatus.Clicked, MailjetStatus.Unsub),
            SentSoftBounce = Count(MailjetStatus.SoftBounced),
            SentHardBounce = Count(MailjetStatus.HardBounced, MailjetStatus.Bounce),
            SentSpam = Count(MailjetStatus.Spam),
            SentBlocked = messages.Count(message => message.Status == MailjetStatus.Blocked && message.StateID != MailjetStateID.Blacklisted),
            SentBlacklist = messages.Count(message => message.StateID == MailjetStateID.Blacklisted),
            SentTargetError = messages.Count(message => message.StateID is MailjetStateID.UserUnknown or MailjetStateID.MailboxInactive
                or MailjetStateID.InvalidDomain or MailjetStateID.NoMailHost),
        };
    }

    /// <summary>
    /// Mailjet accepts the e-mail address in place of the contact ID and returns the contact's ID.
    /// </summary>
    private long LoadOwnerId(string email)
    {
        var contact = _api.GetContactStatistics(email).Data?.FirstOrDefault()
                      ?? throw new ArgumentException($"Unknown Mailjet contact {email}", nameof(email));
        return contact.ContactID;
    }
}

/*
 * Two enums name Mailjet message states and statuses; members take implicit values counting up
 * from zero in declared order, so inserting or reordering members shifts every later value.
 */
namespace GalrozaOne.Net.Email.Mailjet;

/// <summary>
///     Mailjet message state
/// </summary>
public enum MailjetStateID
{
    /// <summary>
    /// OK is 0, so a default MailjetStateID reads as OK.
    /// </summary>
    OK,
    UserUnknown,
    MailboxInactive,
    QuotaExceeded,
    InvalidDomain,
    NoMailHost,
    RelayOrAccessDenied,
    SenderBlocked,
    ContentBlocked,
    PolicyIssue,
    SystemIssue,
    ProtocolIssue,
    ConnectionIssue,
    GreyListed,
    PreBlocked,
    DuplicateInCampaign,
    SpamPreBlocked,
    BadOrEmptyTemplate,
    ErrorInTemplateLanguage,
    TypoFix,
    Blacklisted,
    SpamReporter
}

/// <summary>
///     Mailjet message status
/// </summary>
public enum MailjetStatus
{
    /// <summary>
    /// Unknown is 0, so an unset MailjetStatus reads as Unknown.
    /// </summary>
    Unknown,
    Queued,
    Sent,
    Opened,
    Clicked,
    Bounce,
    Spam,
    Unsub,
    Blocked,
    HardBounced,
    SoftBounced,
    Deferred
}

/*
 * Holds one message's statistics record as a data contract, mapping serialized names such as Delay
 * and FilterTime onto unit-suffixed properties. The raw status text is kept in LiteralStatus, and
 * Status turns it into a MailjetStatus value on demand.
 */
using System.Runtime.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Net.Email.Mailjet;

[DataContract(Name = "MailjetMessageStatistics")]
public class MailjetMessageStatistics
{
    [DataMember(Name = "ArrivedAt")]
    public string? ArrivedAt { get; init; }

    [DataMember(Name = "AttachmentCount")]
    public int AttachmentCount { get; init; }

    [DataMember(Name = "AttemptCount")]
    public int AttemptCount { get; init; }

    [DataMember(Name = "CampaignID")]
    public int CampaignID { get; init; }

    [DataMember(Name = "ContactAlt")]
    public string? ContactAlt { get; init; }

    [DataMember(Name = "ContactID")]
    public long ContactID { get; init; }

    [DataMember(Name = "Delay")]
    public decimal Delay_ms { get; init; }

    [DataMember(Name = "DestinationID")]
    public int DestinationID { get; init; }

    [DataMember(Name = "FilterTime")]
    public int FilterTime_ms { get; init; }

    [DataMember(Name = "ID")]
    public long ID { get; init; }

    [DataMember(Name = "StateID")]
    public MailjetStateID StateID { get; init; }

    [DataMember(Name = "StatePermanent")]
    public bool StatePermanent { get; init; }

    [DataMember(Name = "Status")]
    public string LiteralStatus { get; init; } = null!;

    /// <summary>
    /// Parsed again on every read, not cached. When EnumUtility.TryParse fails, for example on text
    /// naming no MailjetStatus member, Unknown is returned.
    /// </summary>
    public MailjetStatus Status => 
#pragma warning disable CS8604,CA1806
        EnumUtility.TryParse<MailjetStatus>(LiteralStatus, true, out var ms) ? ms : MailjetStatus.Unknown;
#pragma warning restore CA1806

    [DataMember(Name = "UUID")]
    public string? UUID { get; init; }
}

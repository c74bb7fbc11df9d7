/*
 * A count plus the array of per-message statistics records, exposed through IMailjetStatistics.
 */
using System.Runtime.Serialization;

namespace GalrozaOne.Net.Email.Mailjet;

[DataContract(Name = "MailjetMessagesStatistics")]
public class MailjetMessagesStatistics : IMailjetStatistics<MailjetMessageStatistics>
{
    [DataMember(Name = "Count")]
    public int Count { get; init; }

    [DataMember(Name = "Data")]
    public MailjetMessageStatistics[] Data { get; init; } = null!;
}

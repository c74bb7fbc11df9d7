/*
 * Result for one sent message: its status text and the MailjetSentError entries reported for it.
 * Null members are not emitted.
 */
using System.Runtime.Serialization;

namespace GalrozaOne.Net.Email.Mailjet;

[DataContract(Name = "MailjetSentMessage")]
public class MailjetSentMessage
{
    [DataMember(Name = "Status", EmitDefaultValue = false)]
    public string Status { get; init; } = null!;
        
    [DataMember(Name = "Errors", EmitDefaultValue = false)]
    public MailjetSentError[] Errors { get; init; } = null!;
}

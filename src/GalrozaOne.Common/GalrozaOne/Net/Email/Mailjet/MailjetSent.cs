/*
 * Response body with one result entry per sent message; a null array is not emitted.
 */
using System.Runtime.Serialization;

namespace GalrozaOne.Net.Email.Mailjet;

[DataContract(Name = "MailjetSent")]
public class MailjetSent
{
    [DataMember(Name = "Messages", EmitDefaultValue = false)]
    public MailjetSentMessage[] Messages { get; init; } = null!;
}

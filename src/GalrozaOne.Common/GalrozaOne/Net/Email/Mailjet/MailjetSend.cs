/*
 * Request body that carries the messages to send in one call; a null array is not emitted.
 */
using System.Runtime.Serialization;

namespace GalrozaOne.Net.Email.Mailjet;

[DataContract(Name = "MailjetSend")]
public class MailjetSend
{
    [DataMember(Name = "Messages", EmitDefaultValue = false)]
    public MailjetMessage[] Messages { get; init; } = null!;
}

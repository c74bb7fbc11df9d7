/*
 * Describes one error reported for a sent message: its identifier, code, numeric status, text and
 * a map of what it relates to. Members left at their default values are dropped when serializing.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalrozaOne.Net.Email.Mailjet;

[DataContract(Name = "MailjetSentError")]
public class MailjetSentError
{
    [DataMember(Name = "ErrorIdentifier", EmitDefaultValue = false)]
    public string? ErrorIdentifier { get; init; }

    [DataMember(Name = "ErrorCode", EmitDefaultValue = false)]
    public string? ErrorCode { get; init; }

    /// <summary>
    /// Because EmitDefaultValue is false, a StatusCode of 0 is omitted on output, just as null
    /// strings are.
    /// </summary>
    [DataMember(Name = "StatusCode", EmitDefaultValue = false)]
    public int StatusCode { get; init; }

    [DataMember(Name = "ErrorMessage", EmitDefaultValue = false)]
    public string? ErrorMessage { get; init; }

    [DataMember(Name = "ErrorRelatedTo", EmitDefaultValue = false)]
    public IDictionary<string, object> ErrorRelatedTo { get; init; } = null!;
}

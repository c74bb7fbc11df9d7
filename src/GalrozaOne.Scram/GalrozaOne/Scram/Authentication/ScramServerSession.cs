/*
 * Serializable progress record of one server-side SCRAM exchange, replaced with updated copies by
 * ScramServerAuthenticator at each step.
 */
using System.Collections.Immutable;
using System.Runtime.Serialization;

namespace GalrozaOne.Scram.Authentication;

[DataContract(Name = "ScramServerSession")]
public record ScramServerSession(ScramServerSessionStep Step = ScramServerSessionStep.ClientFirstMessage)
{
    [DataMember(Name = "Step")]
    public ScramServerSessionStep Step { get; init; } = Step;

    /// <summary>
    /// EmitDefaultValue false leaves null messages out of the serialized form.
    /// </summary>
    [DataMember(Name = "ClientFirstMessage", EmitDefaultValue = false)]
    public ScramData? ClientFirstMessage { get; init; }

    [DataMember(Name = "ServerFirstMessage", EmitDefaultValue = false)]
    public ScramData? ServerFirstMessage { get; init; }
    
    /// <summary>
    /// Null while the exchange is unfinished; true or false only once a final step is reached.
    /// </summary>
    public bool? IsAuthenticated
    {
        get
        {
            switch (Step)
            {
                case ScramServerSessionStep.Authenticated:
                    return true;
                case ScramServerSessionStep.NotAuthenticated:
                    return false;
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Set only when the session becomes Authenticated.
    /// </summary>
    [DataMember(Name = "ServerSignature", EmitDefaultValue = false)]
    public ImmutableArray<byte>? ServerSignature { get; init; }
}

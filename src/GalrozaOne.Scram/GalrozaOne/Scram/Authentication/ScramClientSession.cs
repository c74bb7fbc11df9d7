namespace GalrozaOne.Scram.Authentication;

using System.Runtime.Serialization;

/// <summary>
/// Holds session information.
/// </summary>
[DataContract(Name = "ScramClientSession")]
public record ScramClientSession
{
    /// <summary>
    /// Gets the step
    /// </summary>
    [DataMember(Name = "Step")]
    public ScramClientSessionStep Step { get; init; }

    /// <summary>
    /// Gets the keys
    /// </summary>
    [DataMember(Name = "Keys")]
    public ScramKeys? Keys { get; init; }

    /// <summary>
    /// Gets the client first message
    /// </summary>
    [DataMember(Name = "ClientFirstMessage")]
    public ScramData? ClientFirstMessage { get; init; }

    /// <summary>
    /// Gets the server first message
    /// </summary>
    [DataMember(Name = "ServerFirstMessage")]
    public ScramData? ServerFirstMessage { get; init; }

    /// <summary>
    /// Gets the client final message
    /// </summary>
    [DataMember(Name = "ClientFinalMessage")]
    public ScramData? ClientFinalMessage { get; init; }

    /// <summary>
    /// Gets a value indicating whether this instance is authenticated.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is authenticated; otherwise, <c>false</c>.
    /// </value>
    public bool? IsAuthenticated => Step switch
    {
        ScramClientSessionStep.Authenticated => true,
        ScramClientSessionStep.NotAuthenticated => false,
        _ => null
    };
}

namespace GalrozaOne.Information;

using System;
using System.Runtime.Serialization;

/// <summary>
/// System fundamental support information
/// </summary>
[DataContract(Name = "")]
public class SystemSupportInformation
{
    /// <summary>
    /// System end of life (sees is not patched for known/eligible exploits)
    /// </summary>
    [DataMember(Name = "EndOfLife", EmitDefaultValue = false)]
    public readonly DateTime? EndOfLife;

    /// <summary>
    /// Initializes a new instance of the <see cref="SystemSupportInformation"/> class.
    /// </summary>
    /// <param name="endOfLife">The end of life.</param>
    /// <param name="longTermSupport">The long term support.</param>
    /// <param name="supportOptions">The support options.</param>
    public SystemSupportInformation(DateTime? endOfLife, DateTime? longTermSupport, SystemSupportOptions supportOptions = default)
    {
        // Fields are readonly, so they are set only here; the serializer fills them directly on
        // deserialization, bypassing this constructor.
        EndOfLife = endOfLife;
        // When set, LongTermSupport takes precedence over EndOfLife in End, since extended support
        // outlasts the base end of life.
        LongTermSupport = longTermSupport;
        // Defaults to the zero value; with EmitDefaultValue false that value is left out of the
        // serialized form.
        SupportOptions = supportOptions;
    }

    /// <summary>
    /// System long term support (advanced support included)
    /// </summary>
    [DataMember(Name = "LongTermSupport", EmitDefaultValue = false)]
    public readonly DateTime? LongTermSupport;

    /// <summary>
    /// System support options.
    /// </summary>
    [DataMember(Name = "SupportOptions", EmitDefaultValue = false)]
    public readonly SystemSupportOptions SupportOptions;

    /// <summary>
    /// System end
    /// </summary>
    public DateTime? End => LongTermSupport ?? EndOfLife;
}

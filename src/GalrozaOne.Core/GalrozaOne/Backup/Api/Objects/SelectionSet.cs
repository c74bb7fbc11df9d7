using System.ComponentModel;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace GalrozaOne.Backup.Api.Objects;

/// <summary>
/// Defines a selection set
/// </summary>
[PublicAPI]
[DataContract(Name = "SelectionSet")]
[Description("Defines a selection set with its options")]
public record SelectionSet
{
    /// <summary>
    /// Gets the identifier.
    /// </summary>
    [DataMember(Name = "ID", EmitDefaultValue = false), Description("Unique ID")]
    public string ID { get; init; }
    /// <summary>
    /// Gets or sets the label.
    /// </summary>
    [DataMember(Name = "Label", EmitDefaultValue = false), Description("Display label")]
    public string Label { get; set; }
    /// <summary>
    /// Gets or sets the color.
    /// </summary>
    [DataMember(Name = "Color", EmitDefaultValue = false), Description("Display color")]
    public string Color { get; set; }
    /// <summary>
    /// Gets the options.
    /// </summary>
    [DataMember(Name = "Options", EmitDefaultValue = false), Description("Selection set options")]
    public SelectionSetOptions Options { get; init; }
}

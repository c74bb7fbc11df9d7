using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using GalrozaOne.Drawing;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Objects.Configuration;

/// <summary>
/// Selection set information (that a user can use to tag contacts/users)
/// </summary>
[DataContract(Name = nameof(SelectionSetSummary))]
[DebuggerDisplay("{ID}: {Label}")]
public class SelectionSetSummary : IEquatable<SelectionSetSummary>, ICloneable
{
    /// <summary>
    /// Color may be null, meaning the set has no colour.
    /// </summary>
    public SelectionSetSummary(string id, string label, RgbColor? color)
    {
        ID = id;
        Label = label;
        Color = color;
    }
    /// <summary>
    /// Gets the unique ID of selection set.
    /// </summary>
    [DataMember(Name = nameof(ID))] public string ID { get; init; }

    /// <summary>
    /// Gets the human readable label the selection set.
    /// </summary>
    [DataMember(Name = nameof(Label), EmitDefaultValue = false)] public string Label { get; init; }

    /// <summary>
    /// Color of the selection set
    /// </summary>
    public RgbColor? Color { get; init; }

    /// <summary>
    /// Gets or sets the color of the selection set.
    /// </summary>
    /// <value>
    /// The color of the selection set.
    /// </value>
    [DataMember(Name = nameof(Color), EmitDefaultValue = false)]
    public string SerializableColor { get => Color?.ToHexString(); init => Color = RgbColor.FromString(value); }

    /// <summary>
    /// Gives an empty string instead of null when there is no colour, unlike SerializableColor.
    /// </summary>
    public string HexColor => Color == null ? "" : Color.Value.ToHexString();

    #region equality
    /// <summary>
    /// ID, Label and Color all take part; two sets with the same ID but different labels are not
    /// equal.
    /// </summary>
    public bool Equals(SelectionSetSummary other)
    {
        if (other == null)
            return false;
        return ID == other.ID
               && Label == other.Label
               && Color == other.Color
            ;
    }

    public override bool Equals(object obj) => Equals(obj as SelectionSetSummary);

    /// <summary>
    /// GetSafeHashCode is used because ID or Label may be null; the nullable Color hashes as 0 when
    /// it has no value.
    /// </summary>
    public override int GetHashCode() => ID.GetSafeHashCode() ^ Label.GetSafeHashCode() ^ Color.GetHashCode();
    #endregion

    object ICloneable.Clone() => Clone();

    /// <summary>
    /// The copy is shallow: the strings and the colour value are shared.
    /// </summary>
    public SelectionSetSummary Clone()
        => new SelectionSetSummary(ID, Label, Color);
}

using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Data;

/// <summary>
/// CDP selection set
/// </summary>
[DataContract(Name = "CDPSelectionSet")]
public class CDPSelectionSet
{
    /// <summary>
    /// SelectionSetID is the key that ties these flags to a selection set. CDP is the requested
    /// state, and IsCDPReadOnly tells whether that state may be changed.
    /// </summary>
    private string _selectionSetID;
    private bool _cdp;
    /// <summary>
    /// Serialized with EmitDefaultValue = false, so a false value is left out of the payload.
    /// Readers must treat a missing IsCDPReadOnly as false.
    /// </summary>
    private bool _isCDPReadOnly;

    /// <summary>
    /// Gets the selection set identifier.
    /// </summary>
    /// <value>
    /// The selection set identifier.
    /// </value>
    [Description("The selection set ID")]
    [DataMember(Name = "SelectionSetID")]
    public string SelectionSetID { get => _selectionSetID; set => _selectionSetID = value; }

    /// <summary>
    /// Gets or sets a value indicating whether [cdp].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [cdp]; otherwise, <c>false</c>.
    /// </value>
    [Description("Indicates whether CDP is enabled for this selection set")]
    [DataMember(Name = "CDP")]
    public bool CDP { get => _cdp; set => _cdp = value; }

    /// <summary>
    /// Gets a value indicating whether this instance is CDP read only.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is CDP read only; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "IsCDPReadOnly", EmitDefaultValue = false)]
    public bool IsCDPReadOnly { get => _isCDPReadOnly; set => _isCDPReadOnly = value; }
}

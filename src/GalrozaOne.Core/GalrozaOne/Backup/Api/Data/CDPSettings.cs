using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Data;

/// <summary>
/// Data contract for continuous data protection. Names in DataMember are the wire names, so
/// renaming a property is safe but changing a Name breaks clients. Each Is...ReadOnly flag uses
/// EmitDefaultValue = false, so it is left out when false and a missing flag must be read as
/// editable. MaximumSaveSize is nullable, so null stays distinct from zero on the wire.
/// </summary>
[DataContract(Name = "CDPSettings")]
[Description("CDP settings")]
public class CDPSettings
{
    /// <summary>
    /// Gets or sets the type.
    /// </summary>
    /// <value>
    /// The type.
    /// </value>
    [DataMember(Name = "Type")]
    [Description("After modification, type of save")]
    public ContinuousDataProtectionType Type { get; set; }

    /// <summary>
    /// Gets or sets the delay before save.
    /// </summary>
    /// <value>
    /// The delay before save.
    /// </value>
    [DataMember(Name = "DelayBeforeSave")]
    [Description("Delay after modification before file is saved, in seconds")]
    public int DelayBeforeSave { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether is delay before save read only.
    /// </summary>
    /// <value>
    ///   <c>true</c> if is delay before save read only; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "IsDelayBeforeSaveReadOnly", EmitDefaultValue = false)]
    public bool IsDelayBeforeSaveReadOnly { get; set; }

    /// <summary>
    /// Gets or sets the save interval.
    /// </summary>
    /// <value>
    /// The save interval.
    /// </value>
    [DataMember(Name = "SaveInterval")]
    [Description("After modification, fixed interval before file is saved, in seconds")]
    public int SaveInterval { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether is save interval read only.
    /// </summary>
    /// <value>
    ///   <c>true</c> if is save interval read only; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "IsSaveIntervalReadOnly", EmitDefaultValue = false)]
    public bool IsSaveIntervalReadOnly { get; set; }

    /// <summary>
    /// Gets or sets the maximum size of the save.
    /// </summary>
    /// <value>
    /// The maximum size of the save.
    /// </value>
    [DataMember(Name = "MaximumSaveSize")]
    [Description("Maximum file save size above which the file is ignored by CDP")]
    public long? MaximumSaveSize { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether is maximum size of the save read only.
    /// </summary>
    /// <value>
    ///   <c>true</c> if is maximum save size read only; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "IsMaximumSaveSizeReadOnly", EmitDefaultValue = false)]
    public bool IsMaximumSaveSizeReadOnly { get; set; }
}

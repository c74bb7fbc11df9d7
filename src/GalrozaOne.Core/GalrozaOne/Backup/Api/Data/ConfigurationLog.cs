using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Data;

/// <summary>
/// Data contract for logging options. Unlike the other settings contracts, IsLogEnabledReadonly
/// does not set EmitDefaultValue = false, so it is always serialized, false included. The
/// DataMember names are the wire names, so changing them breaks existing clients.
/// </summary>
[DataContract(Name = "ConfigurationLog")]
[Description("Log settings")]
public class ConfigurationLog
{
    /// <summary>
    /// Gets or sets a value indicating whether [log enabled].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [log enabled]; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "LogEnabled")]
    public bool LogEnabled { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [is log enabled readonly].
    /// </summary>
    /// <value>
    /// <c>true</c> if [is log enabled readonly]; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "IsLogEnabledReadonly")]
    public bool IsLogEnabledReadonly { get; set; }
}

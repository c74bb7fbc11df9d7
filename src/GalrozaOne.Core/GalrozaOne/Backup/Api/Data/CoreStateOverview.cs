using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Data;

/// <summary>
/// Status summary read by desktop notifiers. SRC only carries meaning alongside Operation, per its
/// description. ShowNotification and LastBackupStartTime are nullable, so a missing value stays
/// distinct from false or a default time. NotifiersRunning counts live notifiers so each one can
/// back off when many are running.
/// </summary>
[DataContract(Name = "CoreStateOverview")]
public class CoreStateOverview
{
    /// <summary>
    /// Gets or sets a value indicating whether no account is configured.
    /// </summary>
    /// <value>
    ///   <c>true</c> if no account is configured; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "NoAccount")]
    [Description("Set to true when no account is configured")]
    public bool NoAccount { get; set; }

    /// <summary>
    /// Gets or sets the operation.
    /// </summary>
    /// <value>
    /// The operation.
    /// </value>
    [DataMember(Name = "Operation")]
    public CoreStateOperation Operation { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether SRC is enabled
    /// </summary>
    [DataMember(Name = "SRC")]
    [Description("When Operation==Backup, SRC may also be enabled")]
    public bool SRC { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this operation is scheduled.
    /// </summary>
    /// <value><c>true</c> if scheduled; otherwise, <c>false</c>.</value>
    [DataMember(Name = "Scheduled")]
    [Description("Indicates whether the operation was scheduled")]
    public bool Scheduled { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether there are any warning.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this warnings; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "Warnings")]
    public bool Warnings { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether errors asked for attention.
    /// </summary>
    /// <value>
    ///   <c>true</c> if [errors]; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "Errors")]
    public bool Errors { get; set; }

    /// <summary>
    /// Gets or sets the number of notifiers running
    /// </summary>
    [DataMember(Name = "NotifiersRunning")]
    [Description("The number of notifiers being currently running. Notifiers have to be nice and wait a bit when they are many.")]
    public int NotifiersRunning { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the backup console can be opened
    /// </summary>
    [DataMember(Name = "CanOpenConsole")]
    public bool CanOpenConsole { get; set; }

    /// <summary>
    /// Gets or sets a value indicating that the backup console can accept an immediate backup
    /// </summary>
    [DataMember(Name = "CanBackupNow")]
    public bool CanBackupNow { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to show notification.
    /// </summary>
    /// <value>
    ///   <c>true</c> if [show notification]; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "ShowNotification")]
    public bool? ShowNotification { get; set; }

    /// <summary>
    /// Last backup start time
    /// </summary>
    [DataMember(Name = "LastBackupStartTime")]
    public DateTimeOffset? LastBackupStartTime { get; set; }

}

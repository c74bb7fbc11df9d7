using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Data;

/// <summary>
/// Data contract for e-mail report options. Every Is...Readonly flag except
/// IsBackupDetailedReportPasswordReadonly sets EmitDefaultValue = false, so those are omitted when
/// false and a reader must treat absence as false. The password lock flag is always written, even
/// when false. EmailTo is an array with no initializer, so it deserializes as null when absent, and
/// callers must handle null as well as empty.
/// </summary>
[DataContract(Name = "ConfigurationEmail")]
[Description("E-mail configuration")]
public class ConfigurationEmail
{
    /// <summary>
    /// Gets or sets the email to.
    /// </summary>
    /// <value>
    /// The email to.
    /// </value>
    [DataMember(Name = "EmailTo")]
    [Description("E-mail targets for sending reports")]
    public string[] EmailTo { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [is email to readonly].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [is email to readonly]; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "IsEmailToReadonly", EmitDefaultValue = false)]
    public bool IsEmailToReadonly { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [send session report].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [send session report]; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "SendSessionReport")]
    [Description("Tells if session reports must be sent")]
    public bool SendSessionReport { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [is send session report readonly].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [is send session report readonly]; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "IsSendSessionReportReadonly", EmitDefaultValue = false)]
    public bool IsSendSessionReportReadonly { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [send session report on error only].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [send session report on error only]; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "SendSessionReportOnErrorOnly")]
    [Description("Tells if session reports must be sent only when an error occurs")]
    public bool SendSessionReportOnErrorOnly { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [is send session report on error only readonly].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [is send session report on error only readonly]; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "IsSendSessionReportOnErrorOnlyReadonly", EmitDefaultValue = false)]
    public bool IsSendSessionReportOnErrorOnlyReadonly { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [join backup detailed report].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [join backup detailed report]; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "JoinBackupDetailedReport")]
    [Description("Tells if backup detailed report has to be joined in email report")]
    public bool JoinBackupDetailedReport { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [is join backup detailed report readonly].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [is join backup detailed report readonly]; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "IsJoinBackupDetailedReportReadonly", EmitDefaultValue = false)]
    public bool IsJoinBackupDetailedReportReadonly { get; set; }

    /// <summary>
    /// Gets or sets the backup detailed report password.
    /// </summary>
    /// <value>
    /// The backup detailed report password.
    /// </value>
    [DataMember(Name = "BackupDetailedReportPassword")]
    [Description("Encryption password to detailed reports")]
    public string BackupDetailedReportPassword { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [is backup detailed report password readonly].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [is backup detailed report password readonly]; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "IsBackupDetailedReportPasswordReadonly")]
    public bool IsBackupDetailedReportPasswordReadonly { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [send administrative report].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [send administrative report]; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "SendAdministrativeReport")]
    [Description("Tells if administrative reports must be sent (at 8 am each day)")]
    public bool SendAdministrativeReport { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [is send administrative report readonly].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [is send administrative report readonly]; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "IsSendAdministrativeReportReadonly", EmitDefaultValue = false)]
    public bool IsSendAdministrativeReportReadonly { get; set; }
}

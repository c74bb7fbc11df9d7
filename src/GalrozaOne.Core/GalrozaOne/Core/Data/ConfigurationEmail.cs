using System.Runtime.Serialization;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// E-mail configuration
    /// </summary>
    [System.ComponentModel.Description("E-mail configuration")]
    [DataContract]
    public class ConfigurationEmail
    {
        /// <summary>
        /// The e-mail to
        /// </summary>
        private string[] _emailTo;
        /// <summary>
        /// The e-mail to is readonly
        /// </summary>
        private bool _isEmailToReadonly;
        /// <summary>
        /// The send session report
        /// </summary>
        private bool _sendSessionReport;
        /// <summary>
        /// The send session report readonly
        /// </summary>
        private bool _isSendSessionReportReadonly;
        /// <summary>
        /// The send session report on error only
        /// </summary>
        private bool _sendSessionReportOnErrorOnly;
        /// <summary>
        /// The is send session report on error only readonly
        /// </summary>
        private bool _isSendSessionReportOnErrorOnlyReadonly;
        /// <summary>
        /// The join backup detailed report
        /// </summary>
        private bool _joinBackupDetailedReport;
        /// <summary>
        /// The is join backup detailed report readonly
        /// </summary>
        private bool _isJoinBackupDetailedReportReadonly;
        /// <summary>
        /// The backup detailed report password
        /// </summary>
        private string _backupDetailedReportPassword;
        /// <summary>
        /// The is backup detailed report password readonly
        /// </summary>
        private bool _isBackupDetailedReportPasswordReadonly;
        /// <summary>
        /// The send administrative report
        /// </summary>
        private bool _sendAdministrativeReport;
        /// <summary>
        /// The is send administrative report readonly
        /// </summary>
        private bool _isSendAdministrativeReportReadonly;

        /// <summary>
        /// Gets or sets the e-mail adresses to.
        /// </summary>
        /// <value>
        /// The e-mail to.
        /// </value>
        [System.ComponentModel.Description("E-mail targets for sending reports")]
        [DataMember(Name = "EmailTo")]
        public string[] EmailTo { get => _emailTo; set => _emailTo = value; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigurationEmail"/> is e-mail to readonly, that is, set by an internal configuration file.
        /// </summary>
        /// <value>
        ///   <c>true</c> if e-mail to readonly; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "IsEmailToReadonly", EmitDefaultValue = false)]
        public bool IsEmailToReadonly { get => _isEmailToReadonly; set => _isEmailToReadonly = value; }

        /// <summary>
        /// Gets or sets a value indicating whether session report must be sent (at the end of each backup strategy run).
        /// </summary>
        /// <value>
        ///   <c>true</c> if session report must be sent; otherwise, <c>false</c>.
        /// </value>
        [System.ComponentModel.Description("Tells if session reports must be sent")]
        [DataMember(Name = "SendSessionReport")]
        public bool SendSessionReport { get => _sendSessionReport; set => _sendSessionReport = value; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigurationEmail"/> is send session report readonly, that is, set by an internal configuration file.
        /// </summary>
        /// <value>
        ///   <c>true</c> if send session report readonly; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "IsSendSessionReportReadonly", EmitDefaultValue = false)]
        public bool IsSendSessionReportReadonly { get => _isSendSessionReportReadonly; set => _isSendSessionReportReadonly = value; }

        /// <summary>
        /// Gets or sets a value indicating whether session report must be sent only when an error occurs..
        /// </summary>
        /// <value>
        ///   <c>true</c> if session report must be sent only when an error occurs; otherwise, <c>false</c>.
        /// </value>
        [System.ComponentModel.Description("Tells if session reports must be sent only when an error occurs")]
        [DataMember(Name = "SendSessionReportOnErrorOnly")]
        public bool SendSessionReportOnErrorOnly { get => _sendSessionReportOnErrorOnly; set => _sendSessionReportOnErrorOnly = value; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigurationEmail"/> is send session report on error only readonly, that is, set by an internal configuration file.
        /// </summary>
        /// <value>
        ///   <c>true</c> if send session report on error only readonly; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "IsSendSessionReportOnErrorOnlyReadonly", EmitDefaultValue = false)]
        public bool IsSendSessionReportOnErrorOnlyReadonly { get => _isSendSessionReportOnErrorOnlyReadonly; set => _isSendSessionReportOnErrorOnlyReadonly = value; }


        /// <summary>
        /// Gets or sets a value indicating whether backup detailed report has to be joined in email report.
        /// </summary>
        /// <value>
        ///   <c>true</c> if backup detailed report has to be joined in email report; otherwise, <c>false</c>.
        /// </value>
        [System.ComponentModel.Description("Tells if backup detailed report has to be joined in email report")]
        [DataMember(Name = "JoinBackupDetailedReport")]
        public bool JoinBackupDetailedReport { get => _joinBackupDetailedReport; set => _joinBackupDetailedReport = value; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigurationEmail"/> is join backup detailed report readonly, that is, set by an internal configuration file.
        /// </summary>
        /// <value>
        ///   <c>true</c> if join backup detailed report readonly; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "IsJoinBackupDetailedReportReadonly", EmitDefaultValue = false)]
        public bool IsJoinBackupDetailedReportReadonly { get => _isJoinBackupDetailedReportReadonly; set => _isJoinBackupDetailedReportReadonly = value; }

        /// <summary>
        /// Gets or sets the backup detailed report password.
        /// </summary>
        /// <value>
        /// The backup detailed report password.
        /// </value>
        [System.ComponentModel.Description("Encryption password to detailed reports")]
        [DataMember(Name = "BackupDetailedReportPassword")]
        public string BackupDetailedReportPassword { get => _backupDetailedReportPassword; set => _backupDetailedReportPassword = value; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigurationEmail"/> is backup detailed report password readonly.
        /// </summary>
        /// <value>
        ///   <c>true</c> if backup detailed report password readonly; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "IsBackupDetailedReportPasswordReadonly")]
        public bool IsBackupDetailedReportPasswordReadonly { get => _isBackupDetailedReportPasswordReadonly; set => _isBackupDetailedReportPasswordReadonly = value; }

        /// <summary>
        /// Gets or sets a value indicating whether administrative report must be sent (at 8 am each day).
        /// </summary>
        /// <value>
        ///   <c>true</c> if administrative report must be sent; otherwise, <c>false</c>.
        /// </value>
        [System.ComponentModel.Description("Tells if administrative reports must be sent (at 8 am each day)")]
        [DataMember(Name = "SendAdministrativeReport")]
        public bool SendAdministrativeReport { get => _sendAdministrativeReport; set => _sendAdministrativeReport = value; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigurationEmail" /> is send administrative report readonly, that is, set by an internal configuration file.
        /// </summary>
        /// <value>
        ///   <c>true</c> if send administrative report readonly; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "IsSendAdministrativeReportReadonly", EmitDefaultValue = false)]
        public bool IsSendAdministrativeReportReadonly { get => _isSendAdministrativeReportReadonly; set => _isSendAdministrativeReportReadonly = value; }
    }
}

/*
 * Serializable request describing a session report: its kind, a reference to the report, target
 * email addresses, the key for the session's logs and an optional attachment password. The log key
 * can travel either wrapped in an InSecret or as a plain LogEncryptionKey, and nothing in this
 * class enforces that exactly one of them is set. Members marked with EmitDefaultValue false are
 * left out of the serialized output when they are null.
 */
using GalrozaOne.Core.Objects.Report;
using GalrozaOne.Log;
using GalrozaOne.Security.Secret;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Server.Objects
{
    [DataContract(Name = "SessionReport")]
    public class SessionReport
    {
        [DataMember(Name = "Kind")]
        public SessionReportKind Kind { get; init; }

        [DataMember(Name = "ReportReference")]
        public ReportReference ReportReference { get; init; }

        [DataMember(Name = "TargetEmails")]
        public string[] TargetEmails { get; init; }

        /// <summary>
        /// Gets an encrypted log encryption key.
        /// </summary>
        [Description("Use either this or LogEncryptionKey")]
        [DataMember(Name = "LogEncryptionKeySecret", EmitDefaultValue = false)]
        public InSecret<LogEncryptionKey>? LogEncryptionKeySecret { get; init; }

        /// <summary>
        /// Gets the log encryption key.
        /// </summary>
        [Description("Use either this or LogEncryptionKeySecret")]
        [DataMember(Name = "LogEncryptionKey", EmitDefaultValue = false)]
        public LogEncryptionKey? LogEncryptionKey { get; init; }

        /// <summary>
        /// Gets the optional attachment password.
        /// </summary>
        [DataMember(Name = "AttachmentPassword", EmitDefaultValue = false)]
        public string? AttachmentPassword { get; init; }
    }
}

using System;
using System.Runtime.Serialization;

namespace GalrozaOne.Net.Email
{
    /// <summary>
    /// Recipient statistics.
    /// </summary>
    [DataContract(Name = "EmailRecipientStatistics")]
    public class EmailRecipientStatistics
    {
        /// <summary>
        /// Gets the email address.
        /// </summary>
        [DataMember(Name = "EmailAddress")]
        public string EmailAddress { get; init; }

        /// <summary>
        /// Gets the since.
        /// </summary>
        [DataMember(Name = "Since")]
        public DateTimeOffset Since { get; init; }

        /// <summary>
        /// Gets the pending.
        /// </summary>
        [DataMember(Name = "Pending")]
        public int Pending { get; init; }

        /// <summary>
        /// Gets the sent total.
        /// </summary>
        [DataMember(Name = "SentTotal")]
        public int SentTotal { get; init; }

        /// <summary>
        /// Gets the sent success.
        /// </summary>
        [DataMember(Name = "SentSuccess")]
        public int SentSuccess { get; init; }

        /// <summary>
        /// Gets the sent soft bounce.
        /// </summary>
        [DataMember(Name = "SentSoftBounce")]
        public int SentSoftBounce { get; init; }

        /// <summary>
        /// Gets the sent hard bounce.
        /// </summary>
        [DataMember(Name = "SentHardBounceBounce")]
        public int SentHardBounce { get; init; }

        /// <summary>
        /// Gets the sent spam.
        /// </summary>
        [DataMember(Name = "SentSpam")]
        public int SentSpam { get; init; }

        /// <summary>
        /// Gets the sent target error.
        /// </summary>
        [DataMember(Name = "SentTargetError")]
        public int SentTargetError { get; init; }

        /// <summary>
        /// Gets the sent blacklist.
        /// </summary>
        [DataMember(Name = "SentBlacklist")]
        public int SentBlacklist { get; init; }

        /// <summary>
        /// Gets the sent blocked.
        /// </summary>
        [DataMember(Name = "SentBlocked")]
        public int SentBlocked { get; init; }

        /// <summary>
        /// Gets the sent warnings.
        /// </summary>
        public int SentWarnings => SentSoftBounce;

        /// <summary>
        /// Gets the sent errors.
        /// </summary>
        public int SentErrors => SentHardBounce + SentSpam + SentBlacklist;

        /// <summary>
        /// Gets the sent failures.
        /// </summary>
        public int SentFailures => SentTargetError + SentBlocked;
    }
}

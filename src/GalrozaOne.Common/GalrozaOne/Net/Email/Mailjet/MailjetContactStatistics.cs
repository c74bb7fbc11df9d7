using System.Runtime.Serialization;

namespace GalrozaOne.Net.Email.Mailjet
{
    /// <summary>
    /// Mailjet contact statistics
    /// </summary>
    [DataContract(Name = "MailjetContactStatistics")]
    public class MailjetContactStatistics
    {
        /// <summary>
        /// Gets or sets the blocked count.
        /// </summary>
        /// <value>
        /// The blocked count.
        /// </value>
        [DataMember(Name = "BlockedCount")]
        public int BlockedCount { get; init; }

        /// <summary>
        /// Gets or sets the bounced count.
        /// </summary>
        /// <value>
        /// The bounced count.
        /// </value>
        [DataMember(Name = "BouncedCount")]
        public int BouncedCount { get; init; }

        /// <summary>
        /// Gets or sets the clicked count.
        /// </summary>
        /// <value>
        /// The clicked count.
        /// </value>
        [DataMember(Name = "ClickedCount")]
        public int ClickedCount { get; init; }

        /// <summary>
        /// Gets or sets the contact identifier.
        /// </summary>
        /// <value>
        /// The contact identifier.
        /// </value>
        [DataMember(Name = "ContactID")]
        public long ContactID { get; init; }

        /// <summary>
        /// Gets or sets the deferred count.
        /// </summary>
        /// <value>
        /// The deferred count.
        /// </value>
        [DataMember(Name = "DeferredCount")]
        public int DeferredCount { get; init; }

        /// <summary>
        /// Gets or sets the delivered count.
        /// </summary>
        /// <value>
        /// The delivered count.
        /// </value>
        [DataMember(Name = "DeliveredCount")]
        public int DeliveredCount { get; init; }

        /// <summary>
        /// Gets or sets the hardbounced count.
        /// </summary>
        /// <value>
        /// The hardbounced count.
        /// </value>
        [DataMember(Name = "HardbouncedCount")]
        public int HardbouncedCount { get; init; }

        /// <summary>
        /// Gets or sets the last activity at.
        /// </summary>
        /// <value>
        /// The last activity at.
        /// </value>
        [DataMember(Name = "LastActivityAt")]
        public string? LastActivityAt { get; init; }

        /// <summary>
        /// Gets or sets the marketing contacts.
        /// </summary>
        /// <value>
        /// The marketing contacts.
        /// </value>
        [DataMember(Name = "MarketingContacts")]
        public int MarketingContacts { get; init; }

        /// <summary>
        /// Gets or sets the opened count.
        /// </summary>
        /// <value>
        /// The opened count.
        /// </value>
        [DataMember(Name = "OpenedCount")]
        public int OpenedCount { get; init; }

        /// <summary>
        /// Gets or sets the processed count.
        /// </summary>
        /// <value>
        /// The processed count.
        /// </value>
        [DataMember(Name = "ProcessedCount")]
        public int ProcessedCount { get; init; }

        /// <summary>
        /// Gets or sets the queued count.
        /// </summary>
        /// <value>
        /// The queued count.
        /// </value>
        [DataMember(Name = "QueuedCount")]
        public int QueuedCount { get; init; }

        /// <summary>
        /// Gets or sets the softbounced count.
        /// </summary>
        /// <value>
        /// The softbounced count.
        /// </value>
        [DataMember(Name = "SoftbouncedCount")]
        public int SoftbouncedCount { get; init; }

        /// <summary>
        /// Gets or sets the spam complaint count.
        /// </summary>
        /// <value>
        /// The spam complaint count.
        /// </value>
        [DataMember(Name = "SpamComplaintCount")]
        public int SpamComplaintCount { get; init; }

        /// <summary>
        /// Gets or sets the unsubscribed count.
        /// </summary>
        /// <value>
        /// The unsubscribed count.
        /// </value>
        [DataMember(Name = "UnsubscribedCount")]
        public int UnsubscribedCount { get; init; }

        /// <summary>
        /// Gets or sets the user marketing contacts.
        /// </summary>
        /// <value>
        /// The user marketing contacts.
        /// </value>
        [DataMember(Name = "UserMarketingContacts")]
        public int UserMarketingContacts { get; init; }

        /// <summary>
        /// Gets or sets the work flow exited count.
        /// </summary>
        /// <value>
        /// The work flow exited count.
        /// </value>
        [DataMember(Name = "WorkFlowExitedCount")]
        public int WorkFlowExitedCount { get; init; }
    }
}

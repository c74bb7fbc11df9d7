using System.Runtime.Serialization;

namespace GalrozaOne.Net.Email.Mailjet
{
    /// <summary>
    /// Mailjet bounce statistics
    /// </summary>
    [DataContract(Name = "MailjetBounceStatistics")]
    public class MailjetBounceStatistics
    {
        /// <summary>
        /// Gets or sets the bounced on.
        /// </summary>
        /// <value>
        /// The bounced on.
        /// </value>
        [DataMember(Name = "BouncedAt")]
        public string? BouncedAt { get; init; }

        /// <summary>
        /// Gets or sets the campaign ID.
        /// </summary>
        /// <value>
        /// The campaign ID.
        /// </value>
        [DataMember(Name = "CampaignID")]
        public int CampaignID { get; init; }

        /// <summary>
        /// Gets or sets the contact ID.
        /// </summary>
        /// <value>
        /// The contact ID.
        /// </value>
        [DataMember(Name = "ContactID")]
        public long ContactID { get; init; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [DataMember(Name = "ID")]
        public int ID { get; init; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is blocked.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is blocked; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "IsBlocked")]
        public bool IsBlocked { get; init; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is state permanent.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is state permanent; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "IsStatePermanent")]
        public bool IsStatePermanent { get; init; }

        /// <summary>
        /// Gets or sets the state identifier.
        /// </summary>
        /// <value>
        /// The state identifier.
        /// </value>
        [DataMember(Name = "StateID")]
        public int StateID { get; init; }
    }
}

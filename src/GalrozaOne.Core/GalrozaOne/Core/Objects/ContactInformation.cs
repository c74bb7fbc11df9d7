using System;
using System.Runtime.Serialization;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Objects
{
    /// <summary>
    /// Contact information
    /// </summary>
    [Serializable]
    public class ContactInformation : ISerializable
    {
        /// <summary>
        /// Gets a value indicating whether we send incidents/support information/quota etc. to the user.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show support]; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "ShowSupport")]
        public bool ShowSupport { get; }
        /// <summary>
        /// Gets the support e-mail address.
        /// </summary>
        /// <value>
        /// The support email.
        /// </value>
        [DataMember(Name = "SupportEmail", EmitDefaultValue = false)]
        public string SupportEmail { get; }
        /// <summary>
        /// Gets the support phone.
        /// </summary>
        /// <value>
        /// The support phone.
        /// </value>
        [DataMember(Name = "SupportPhone", EmitDefaultValue = false)]
        public string SupportPhone { get; }
        /// <summary>
        /// Gets the support site.
        /// </summary>
        /// <value>
        /// The support site.
        /// </value>
        public string SupportSite { get; }
        /// <summary>
        /// Gets a value indicating whether [show quota].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show quota]; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "ShowQuota", EmitDefaultValue = false)]
        public bool ShowQuota { get; }

        /// <summary>
        /// The show argument is stored only after being combined with the contact check below.
        /// </summary>
        public ContactInformation(bool show, string supportEmail, string supportPhone, string supportSite, bool showQuota)
        {
            SupportEmail = supportEmail;
            SupportPhone = supportPhone;
            SupportSite = supportSite;
            // Support is shown only when requested and at least one contact channel exists; a site
            // alone is not enough. For example, show=true with a null email and phone gives false.
            ShowSupport = show && (!supportEmail.IsNullOrEmpty() || !SupportPhone.IsNullOrEmpty());
            ShowQuota = showQuota;
        }

        protected ContactInformation(SerializationInfo info, StreamingContext context)
        {
            // Missing values default to true, so data written without these entries shows support
            // and quota.
            ShowSupport = info.GetValueOrDefault("ShowSupport", true);
            SupportEmail = info.GetValueOrDefault("SupportEmail", default(string));
            SupportPhone = info.GetValueOrDefault("SupportPhone", default(string));
            SupportSite = info.GetValueOrDefault("SupportSite", default(string));
            ShowQuota = info.GetValueOrDefault("ShowQuota", true);
        }

        /// <summary>
        /// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> to populate with data.</param>
        /// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext" />) for this serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Null strings are skipped rather than written, which the reading constructor turns
            // back into null.
            info.AddValue("ShowSupport", ShowSupport);
            if (SupportEmail != null)
                info.AddValue("SupportEmail", SupportEmail);
            if (SupportPhone != null)
                info.AddValue("SupportPhone", SupportPhone);
            if (SupportSite != null)
                info.AddValue("SupportSite", SupportSite);
            // ShowQuota is written only when false; since the reader defaults it to true, a true
            // value round-trips without being stored.
            if (!ShowQuota)
                info.AddValue("ShowQuota", ShowQuota);
        }
    }
}

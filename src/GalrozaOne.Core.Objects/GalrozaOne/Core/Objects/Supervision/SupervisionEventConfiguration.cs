/*
 * A per-account priority override for a supervision event id, stored with the account name and id
 * held by the base record. Each property is init-only and backed by a readonly field, so values
 * are fixed once construction and any object initializer finish.
 */
using System;
using System.Runtime.Serialization;
using GalrozaOne.Core.Objects.Security;

namespace GalrozaOne.Core.Objects.Supervision
{
    /// <summary>
    /// Event configuration
    /// </summary>
    [DataContract(Name = "SupervisionEventConfiguration")]
    public record SupervisionEventConfiguration : SupervisionEventID
    {
        private readonly bool _inherit;
        private readonly PriorityLevel _newPriority;
        private readonly DateTimeOffset? _expiry;
        /// <summary>
        /// The initializer runs in both constructors before their bodies, so Creation holds the
        /// construction time unless an object initializer replaces it.
        /// </summary>
        private readonly DateTimeOffset? _creation = Time.Now.DateTimeOffset;

        public SupervisionEventConfiguration(AccountName accountName, bool inherit, string id, PriorityLevel newPriority,
            DateTimeOffset? expiry = default)
            : base(accountName, id)
        {
            Inherit = inherit;
            NewPriority = newPriority;
            // Left null when not passed.
            Expiry = expiry;
        }

        /// <summary>
        /// Callable only from derived types; null! silences nullable warnings for the base
        /// arguments, and Inherit stays false, NewPriority default and Expiry null.
        /// </summary>
        protected SupervisionEventConfiguration() : base(null!, null!)
        {
        }

        /// <summary>
        /// Whether this configuration is inherited
        /// </summary>
        [DataMember(Name = "Inherit", EmitDefaultValue = false)]
        public bool Inherit
        {
            get => _inherit;
            init => _inherit = value;
        }

        /// <summary>
        /// Extra priority level
        /// </summary>
        [DataMember(Name = "NewPriority")]
        public PriorityLevel NewPriority
        {
            get => _newPriority;
            init => _newPriority = value;
        }

        /// <summary>
        /// Expiry date of the extra priority
        /// </summary>
        [DataMember(Name = "Expiry", EmitDefaultValue = false)]
        public DateTimeOffset? Expiry
        {
            get => _expiry;
            init => _expiry = value;
        }

        /// <summary>
        /// Creation date of this object
        /// </summary>
        [DataMember(Name = "Creation", EmitDefaultValue = false)]
        public DateTimeOffset? Creation
        {
            get => _creation;
            init => _creation = value;
        }
    }
}

using System.ComponentModel;
using System.Runtime.Serialization;
using GalrozaOne.Security.Secret;

namespace GalrozaOne.Backup.Api.Data
{
    /// <summary>
    /// File details
    /// </summary>
    [DataContract(Name = "FileOptions")]
    public class FileOptions
    {
        #region Selection sets
        /// <summary>
        /// With EmitDefaultValue off, a null array is omitted from the payload, so a reader cannot
        /// tell null from never sent; an empty array is still written.
        /// </summary>
        [Description("Selection sets that are being added at this file")]
        [DataMember(Name = "IncludedSelectionSets", EmitDefaultValue = false)]
        public string[]? IncludedSelectionSets { get; set; }

        /// <summary>
        /// Same null handling as IncludedSelectionSets; listing one name here and in
        /// IncludedSelectionSets is not rejected by this type.
        /// </summary>
        [Description("Selection sets that are being removed at this file")]
        [DataMember(Name = "ExcludedSelectionSets", EmitDefaultValue = false)]
        public string[]? ExcludedSelectionSets { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether selection sets list is read-only.
        /// </summary>
        /// <value><c>true</c> if read only; otherwise, <c>false</c>.</value>
        [DataMember(Name = "AreSelectionSetsReadOnly", EmitDefaultValue = false)]
        public bool AreSelectionSetsReadOnly { get; set; }
        #endregion

        #region Filters
        /// <summary>
        /// If set, all filters from parent will be ignored
        /// </summary>
        [DataMember(Name = "ClearFilters", EmitDefaultValue = false)]
        public bool ClearFilters { get; set; }
        /// <summary>
        /// Filters coming from parents; kept apart from InclusionFilters so local edits never
        /// rewrite them, and meant to be ignored when ClearFilters is set.
        /// </summary>
        [DataMember(Name = "InheritedInclusionFilters", EmitDefaultValue = false)]
        public string[]? InheritedInclusionFilters { get; set; }
        [DataMember(Name = "InheritedExclusionFilters", EmitDefaultValue = false)]
        public string[]? InheritedExclusionFilters { get; set; }
        /// <summary>
        /// Filters set at this file itself; null is omitted on the wire, so it reads back as null
        /// rather than empty.
        /// </summary>
        [DataMember(Name = "InclusionFilters", EmitDefaultValue = false)]
        public string[]? InclusionFilters { get; set; }
        [DataMember(Name = "ExclusionFilters", EmitDefaultValue = false)]
        public string[]? ExclusionFilters { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether filters are read-only
        /// </summary>
        /// <value><c>true</c> if filters are read only; otherwise, <c>false</c>.</value>
        [DataMember(Name = "AreFiltersReadOnly", EmitDefaultValue = false)]
        public bool AreFiltersReadOnly { get; set; }
        #endregion

        #region Symlinks
        /// <summary>
        /// <value>null, true or false</value>
        /// </summary>
        [DataMember(Name = "FollowSymlinks", EmitDefaultValue = false)]
        public bool? FollowSymlinks { get; set; }
        /// <summary>
        /// A false value is never emitted, so an absent member means not read-only.
        /// </summary>
        [DataMember(Name = "IsFollowSymlinksReadonly", EmitDefaultValue = false)]
        public bool IsFollowSymlinksReadonly { get; set; }
        /// <summary>
        /// <value>null, true or false</value>
        /// </summary>
        [DataMember(Name = "OpenSymlinks", EmitDefaultValue = false)]
        public bool? OpenSymlinks { get; set; }
        /// <summary>
        /// Same omission rule as IsFollowSymlinksReadonly: absent reads back as false.
        /// </summary>
        [DataMember(Name = "IsOpenSymlinksReadonly", EmitDefaultValue = false)]
        public bool IsOpenSymlinksReadonly { get; set; }
        #endregion

        /// <summary>
        /// Nullable so that null, left unset and omitted from the payload, stays distinct from an
        /// explicit false, which is written.
        /// </summary>
        [DataMember(Name = "UseRct", EmitDefaultValue = false)]
        public bool? UseRct { get; set; }

        /// <summary>
        /// Tri-state like UseRct: null is left out of the payload, while true and false are both
        /// sent.
        /// </summary>
        [DataMember(Name = "UseArchiveBit", EmitDefaultValue = false)]
        public bool? UseArchiveBit { get; set; }

        #region Retention and credentials
        /// <summary>
        /// Gets or sets the inherited retention.
        /// </summary>
        /// <value>The inherited retention.</value>
        [DataMember(Name = "InheritedRetention", EmitDefaultValue = false)]
        public RetentionStep[]? InheritedRetention { get; set; }

        /// <summary>
        /// Gets or sets the retention.
        /// </summary>
        /// <value>The retention.</value>
        [DataMember(Name = "Retention", EmitDefaultValue = false)]
        public RetentionStep[]? Retention { get; set; }

        /// <summary>
        /// Applies to both Retention and InheritedRetention; false is never serialized.
        /// </summary>
        [DataMember(Name = "IsRotationReadOnly", EmitDefaultValue = false)]
        public bool IsRotationReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the user account.
        /// </summary>
        [DataMember(Name = "UserAccount", EmitDefaultValue = false)]
        public string? UserAccount { get; set; }

        /// <summary>
        /// Gets or sets the user account password.
        /// </summary>
        /// <value>The user account password.</value>
        [DataMember(Name = "InUserPassword", EmitDefaultValue = false)]
        public InSecret<string>? InUserPassword { get; set; }

        /// <summary>
        /// When UserAccount is not set, InheritedUserAccount is where the backup user is set up.
        /// Note: this should not contain the password in any circumstance.
        /// </summary>
        [DataMember(Name = "InheritedUserAccount", EmitDefaultValue = false)]
        public string? InheritedUserAccount { get; set; }

        /// <summary>
        /// Covers UserAccount and InUserPassword; like every bool here, false is dropped from the
        /// payload.
        /// </summary>
        [DataMember(Name = "IsSecurityReadOnly", EmitDefaultValue = false)]
        public bool IsSecurityReadOnly { get; set; }

        /// <summary>
        /// Hide security (and security for children)
        /// </summary>
        [DataMember(Name = "HideSecurity", EmitDefaultValue = false)]
        public bool HideSecurity { get; set; }
        #endregion

        /// <summary>
        /// Allows to know if there are some children files
        /// with at least one of the below item set.
        /// </summary>
        [DataMember(Name = "HasSubOptions", EmitDefaultValue = false)]
        public bool HasSubOptions { get; set; }

        /// <summary>
        /// This and the flags below are written only when true, so a missing member must be read as
        /// false.
        /// </summary>
        [DataMember(Name = "IsFavorite", EmitDefaultValue = false)]
        public bool IsFavorite { get; set; }

        [DataMember(Name = "MustSave", EmitDefaultValue = false)]
        public bool MustSave { get; set; }

        [DataMember(Name = "IsFilteredOut", EmitDefaultValue = false)]
        public bool IsFilteredOut { get; set; }

        [DataMember(Name = "SelectionOnly", EmitDefaultValue = false)]
        public bool SelectionOnly { get; set; }

        [DataMember(Name = "LocalReplicationOnly", EmitDefaultValue = false)]
        public bool LocalReplicationOnly { get; set; }

        /// <summary>
        /// Emitted only when true; an older payload without it reads back as false.
        /// </summary>
        [DataMember(Name = "HasProductionCheckpoint", EmitDefaultValue = false)]
        public bool HasProductionCheckpoint { get; set; }
    }
}

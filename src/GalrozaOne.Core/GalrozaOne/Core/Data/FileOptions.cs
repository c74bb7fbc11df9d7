using System.ComponentModel;
using System.Runtime.Serialization;
using GalrozaOne.Security.Secret;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// File options
    /// </summary>
    [DataContract]
    public class FileOptions
    {
        /// <summary>
        /// Gets or sets the included selection sets.
        /// </summary>
        /// <value>
        /// The included selection sets.
        /// </value>
        [Description("Selection sets that are being added at this file")]
        [DataMember(EmitDefaultValue = false)]
        public string[] IncludedSelectionSets { get;set; }

        /// <summary>
        /// Gets or sets the excluded selection sets.
        /// </summary>
        /// <value>
        /// The excluded selection sets.
        /// </value>
        [Description("Selection sets that are being removed at this file")]
        [DataMember(EmitDefaultValue = false)]
        public string[] ExcludedSelectionSets { get;set; }

        /// <summary>
        /// Gets or sets a value indicating whether the selection sets are read only.
        /// </summary>
        /// <value>
        /// <c>true</c> if those selection sets are read only; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public bool AreSelectionSetsReadOnly { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether filters should be cleared.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [clear filters]; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public bool ClearFilters { get; set; }

        /// <summary>
        /// Gets or sets the inherited inclusion filters.
        /// </summary>
        /// <value>
        /// The inherited inclusion filters.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public string[] InheritedInclusionFilters { get; set; }

        /// <summary>
        /// Gets or sets the inherited exclusion filters.
        /// </summary>
        /// <value>
        /// The inherited exclusion filters.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public string[] InheritedExclusionFilters { get; set; }

        /// <summary>
        /// Gets or sets the inclusion filters.
        /// </summary>
        /// <value>
        /// The inclusion filters.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public string[] InclusionFilters { get; set; }

        /// <summary>
        /// Gets or sets the exclusion filters.
        /// </summary>
        /// <value>
        /// The exclusion filters.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public string[] ExclusionFilters { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [filters ar read only].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [filters ar read only]; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public bool AreFiltersReadOnly { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether symlinks should be followed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [follow symlinks]; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public bool? FollowSymlinks { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether follow symlinks is read only.
        /// </summary>
        /// <value>
        ///   <c>true</c> if follow symlinks is read only; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public bool IsFollowSymlinksReadonly { get; set; }


        /// <summary>
        /// Gets or sets a value indicating if we should not close/reopen symlinks at reading.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [open symlinks]; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public bool? OpenSymlinks { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether open symlinks is readonly.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is open symlinks readonly; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public bool IsOpenSymlinksReadonly { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether rct should be used.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use rct]; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public bool? UseRct { get; set; }

        /// <summary>
        /// Gets or sets the inherited rotation.
        /// </summary>
        /// <value>
        /// The inherited rotation.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public RetentionStep[] InheritedRetention { get; set; }

        /// <summary>
        /// Gets or sets the rotation.
        /// </summary>
        /// <value>
        /// The rotation.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public RetentionStep[] Retention { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [is rotation read only].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is rotation read only]; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public bool IsRotationReadOnly { get; set; }


        /// <summary>
        /// Gets or sets the user account.
        /// </summary>
        /// <value>
        /// The user account.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public string UserAccount { get; set; }

        /// <summary>
        /// Gets or sets the user password.
        /// </summary>
        /// <value>
        /// The user password.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public OutSecret<string> OutUserPassword { get;set; }

        /// <summary>
        /// Gets or sets the user password.
        /// </summary>
        /// <value>
        /// The user password.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public InSecret<string> InUserPassword { get; set; }

        /// <summary>
        /// Gets or sets the inherited user account.
        /// </summary>
        /// <value>
        /// The inherited user account.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public string InheritedUserAccount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is security read only.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is security read only; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public bool IsSecurityReadOnly { get;  set; }


        /// <summary>
        /// Gets or sets a value indicating whether [hide security].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [hide security]; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public bool HideSecurity { get;  set; }


        /// <summary>
        /// Gets or sets a value indicating whether this instance has sub options.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has sub options; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public bool HasSubOptions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is favorite.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is favorite; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public bool IsFavorite { get;set; }

        /// <summary>
        /// Gets or sets a value indicating whether [must save].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [must save]; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public bool MustSave { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether this instance is filtered out.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is filtered out; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public bool IsFilteredOut { get;  set; }


        /// <summary>
        /// Gets or sets a value indicating whether this file only appears if selection sets.
        /// </summary>
        /// <value>
        ///   <c>true</c> if selection sets only; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public bool SelectionOnly { get;  set; }


        /// <summary>
        /// Gets or sets a value indicating whether this file should only be processed for local backups (and default to none if it is not a local backup)
        /// </summary>
        /// <value>
        ///   <c>true</c> if local replication only; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public bool LocalReplicationOnly { get;  set; }

    }
}

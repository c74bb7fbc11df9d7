using GalrozaOne.Core.Backup.Rotation;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Filter;
using GalrozaOne.Security.Credentials.Universal;
using System.Collections.Generic;

namespace GalrozaOne.Core.Backup9.State
{
    /// <summary>
    /// Backup state for an entry
    /// </summary>
    public interface IEntryBackupState
    {
        /// <summary>
        /// Gets the selection.
        /// </summary>
        /// <value>
        /// The selection.
        /// </value>
        IConfigurationValue<IReadOnlySet<string>> Selection { get; }

        /// <summary>
        /// Gets the inclusion filters.
        /// </summary>
        /// <value>
        /// The inclusion filters.
        /// </value>
        IConfigurationValue<IReadOnlyCollection<FileFilter9>> InclusionFilters { get;}

        /// <summary>
        /// Gets the exclusion filters.
        /// </summary>
        /// <value>
        /// The exclusion filters.
        /// </value>
        IConfigurationValue<IReadOnlyCollection<FileFilter9>> ExclusionFilters { get; }

        /// <summary>
        /// Gets the retention rules.
        /// </summary>
        /// <value>
        /// The retention rules.
        /// </value>
        IConfigurationValue<IReadOnlyCollection<RetentionRule>> RetentionRules { get; }

        /// <summary>
        /// Current credential
        /// </summary>
        IConfigurationValue<ICredential> Credential { get; }

        /// <summary>
        /// Gets the raw children names.
        /// </summary>
        /// <value>
        /// The raw children names.
        /// </value>
        IReadOnlyCollection<ConfigurationNodeName> RawChildrenNames { get; }

        /// <summary>
        /// Gets a value indicating whether [follow sym links].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [follow sym links]; otherwise, <c>false</c>.
        /// </value>
        IConfigurationValue<bool> FollowSymlinks { get; }

        /// <summary>
        /// Gets a value indicating whether [use RCT].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use RCT]; otherwise, <c>false</c>.
        /// </value>
        IConfigurationValue<bool> UseRct { get; }

        /// <summary>
        /// Gets a value indicating whether [open symlinks].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [open symlinks]; otherwise, <c>false</c>.
        /// </value>
        IConfigurationValue<bool> OpenSymlinks { get; }

        /// <summary>
        /// Gets a value indicating whether [use archive bit].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use archive bit]; otherwise, <c>false</c>.
        /// </value>
        IConfigurationValue<bool> UseArchiveBit { get; }

        /// <summary>
        /// Gets if an entry is inherited from parent.
        /// </summary>
        bool IsInherited { get; }

        /// <summary>
        /// Gets the remaining children.
        /// </summary>
        /// <param name="exclude">The exclude.</param>
        /// <returns></returns>
        IEnumerable<ConfigurationNodeName> GetRemainingChildren(IEnumerable<ConfigurationNodeName> exclude);

        /// <summary>
        /// Determines whether this entry has the specified child name.
        /// </summary>
        /// <param name="childName">Name of the child.</param>
        /// <returns></returns>
        bool HasChild(ConfigurationNodeName childName);

        /// <summary>
        /// Gets the child.
        /// </summary>
        /// <param name="childName">Name of the child.</param>
        /// <returns></returns>
        IEntryBackupState GetChild(ConfigurationNodeName childName);
    }
}

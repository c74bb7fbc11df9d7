using GalrozaOne.Core.Backup.Rotation;
using GalrozaOne.Security.Credentials.Universal;
using System.Collections.Generic;

namespace GalrozaOne.Core.Configuration
{
    /// <summary>
    /// Configuration of a folder or a directory
    /// </summary>
    /// <remarks>
    /// This will feed <see cref="GalrozaOne.Core.Backup9.State.IEntryBackupState"/>
    /// </remarks>
    public interface IEntryConfiguration
    {
        /// <summary>
        /// Gets the addittions.
        /// </summary>
        /// <value>
        /// The addittions.
        /// </value>
        IConfigurationValue<IReadOnlyCollection<string>> AddSelection { get; }
        /// <summary>
        /// Gets the removals.
        /// </summary>
        /// <value>
        /// The removals.
        /// </value>
        IConfigurationValue<IReadOnlyCollection<string>> RemoveSelection { get; }

        /// <summary>
        /// Gets the clear filters.
        /// </summary>
        /// <value>
        /// The clear filters.
        /// </value>
        IConfigurationValue<bool> ClearFilters { get; }

        /// <summary>
        /// Gets the inclusion filters.
        /// </summary>
        /// <value>
        /// The inclusion filters.
        /// </value>
        IConfigurationValue<IReadOnlyCollection<string>> InclusionFilters { get; }

        /// <summary>
        /// Gets the exclusion filters.
        /// </summary>
        /// <value>
        /// The exclusion filters.
        /// </value>
        IConfigurationValue<IReadOnlyCollection<string>> ExclusionFilters { get; }

        /// <summary>
        /// Gets the retention rules.
        /// </summary>
        /// <value>
        /// The retention rules.
        /// </value>
        IConfigurationValue<IReadOnlyCollection<RetentionRule>> RetentionRules { get; }

        /// <summary>
        /// Credential
        /// </summary>
        IConfigurationValue<ICredential> Credential { get; }

        /// <summary>
        /// Gets raw children. This should not be used, except for testing purposes only!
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
        /// Tries to get a child
        /// </summary>
        /// <param name="childName">Name of the child.</param>
        /// <returns>Child, null if it does not exist</returns>
        IEntryConfiguration TryGetChild(ConfigurationNodeName childName);

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <param name="cloneContent">If set to <c>true</c>, [clone content].</param>
        /// <returns></returns>
        IEntryConfiguration Clone(bool cloneContent = true);

        ///<summary>
        ///Gets the remaining children.
        ///</summary>
        ///<param name = "exclude" > The exclude.</param>
        ///<returns></returns>
        IEnumerable<ConfigurationNodeName> GetRemainingChildren(IEnumerable<ConfigurationNodeName> exclude);
    }
}

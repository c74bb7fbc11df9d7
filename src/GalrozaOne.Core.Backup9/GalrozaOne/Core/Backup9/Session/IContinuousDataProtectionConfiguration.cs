using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Filter;
using GalrozaOne.Values;
using System;
using System.Collections.Generic;


namespace GalrozaOne.Core.Backup9.Session
{
    /// <summary>
    /// What is necessary for a CDP session
    /// </summary>
    public interface IContinuousDataProtectionConfiguration : ICoreAccountConfiguration, IChangeNotificationConfiguration
    {
        /// <summary>
        /// Gets the enabled selection.
        /// </summary>
        /// <value>
        /// The enabled selection.
        /// </value>
        IDictionary<string, ConfigurationSelectionSetBool> ContinuousDataProtectionEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether [continuous data protection share write].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [continuous data protection share write]; otherwise, <c>false</c>.
        /// </value>
        bool ContinuousDataProtectionShareWrite { get; }

        /// <summary>
        /// Gets the continuous data protection maximum save size.
        /// </summary>
        /// <value>
        /// The continuous data protection maximum save size.
        /// </value>
        SizeValue ContinuousDataProtectionMaximumSaveSize { get; }

        /// <summary>
        /// Gets the type of the continuous data protection.
        /// </summary>
        /// <value>
        /// The type of the continuous data protection.
        /// </value>
        ContinuousDataProtectionType ContinuousDataProtectionType { get; }

        /// <summary>
        /// Gets the continuous data protection delay before save.
        /// </summary>
        /// <value>
        /// The continuous data protection delay before save.
        /// </value>
        TimeSpan ContinuousDataProtectionDelayBeforeSave { get; }

        /// <summary>
        /// Gets the continuous data protection save interval.
        /// </summary>
        /// <value>
        /// The continuous data protection save interval.
        /// </value>
        TimeSpan ContinuousDataProtectionSaveInterval { get; }

        /// <summary>
        /// Gets the selection sets.
        /// </summary>
        /// <value>
        /// The selection sets.
        /// </value>
        IDictionary<string, ConfigurationSelectionSetDefinition> SelectionSets { get; }

        /// <summary>
        /// Gets the root node of the entry configuration tree. Its children are reached through
        /// TryGetChild, which returns null for a missing child, and GetRemainingChildren. The tree
        /// carries selections, inclusion and exclusion filters, retention rules, credentials and
        /// symlink, RCT and archive bit flags, which feed IEntryBackupState. A CDP session reads it
        /// next to SelectionSets and ContinuousDataProtectionEnabled, both keyed by name, so the
        /// root node and those dictionaries describe the same set of protected entries.
        /// </summary>
        IEntryConfiguration GetRootNode();
    }
}

using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Core.Backup9;
using GalrozaOne.Core.Backup9.Session;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Scheduler;
using GalrozaOne.IO.FS9;
using GalrozaOne.Values;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography;

namespace GalrozaOne.Agent.Configuration
{
    /// <summary>
    /// Agent configuration
    /// </summary>
    public partial class AgentConfiguration : AgentBootConfiguration,
        // continuous data protection
        IContinuousDataProtectionConfiguration,
        ICoreAccountConfiguration,
        IChangeNotificationConfiguration,
        IBackupScheduleConfiguration
    {
        /// <summary>
        /// <see cref="ShowLocalhostDefault"/>
        /// </summary>
        public const bool ShowLocalhostDefault = true;
        /// <summary>
        /// <see cref="AllowFirewallDefault"/>
        /// </summary>
        public const bool AllowFirewallDefault = true;
        /// <summary>
        /// <see cref="ParallelizeTransfersDefault"/>
        /// </summary>
        public const bool ParallelizeTransfersDefault = true;
        /// <summary>
        /// <see cref="ReverseProxyDefault"/>
        /// </summary>
        public const bool ReverseProxyDefault = true;
        /// <summary>
        /// <see cref="ContinuousDataProtectionEnabledDefault"/>
        /// </summary>
        public const IDictionary<string, ConfigurationSelectionSetBool> ContinuousDataProtectionEnabledDefault = null;
        /// <summary>
        /// <see cref="ContinuousDataProtectionShareWriteDefault"/>
        /// </summary>
        public const bool ContinuousDataProtectionShareWriteDefault = false;
        /// <summary>
        /// <see cref="SmartRestoreCheckEnabledDefault"/>
        /// </summary>
        public const IDictionary<string, ConfigurationSelectionSetBool> SmartRestoreCheckEnabledDefault = null;
        /// <summary>
        /// <see cref="BackupStartCommandDefault"/>
        /// </summary>
        public const IDictionary<string, ConfigurationSelectionSetCommand> BackupStartCommandDefault = null;
        /// <summary>
        /// <see cref="BackupEndCommandDefault"/>
        /// </summary>
        public const IDictionary<string, ConfigurationSelectionSetCommand> BackupEndCommandDefault = null;
        /// <summary>
        /// <see cref="BackupFileErrorCommandDefault"/>
        /// </summary>
        public const IDictionary<string, ConfigurationSelectionSetCommand> BackupFileErrorCommandDefault = null;
        /// <summary>
        /// <see cref="MergeUserFiltersDefault"/>
        /// </summary>
        public const bool MergeUserFiltersDefault = false;
        /// <summary>
        /// <see cref="MergeUserSecurityDefault"/>
        /// </summary>
        public const bool MergeUserSecurityDefault = false;
        /// <summary>
        /// <see cref="MergeUserRetentionDefault"/>
        /// </summary>
        public const bool MergeUserRetentionDefault = false;
        /// <summary>
        /// <see cref="FavoritesDefault"/>
        /// </summary>
        public const ISet<EntryPath> FavoritesDefault = null;
        /// <summary>
        /// <see cref="SelectionDefault"/>
        /// </summary>
        public const ISet<ConfigurationNodeSelection> SelectionDefault = null;
        /// <summary>
        /// <see cref="MuteSelectionNotFoundDefault"/>
        /// </summary>
        public const bool MuteSelectionNotFoundDefault = false;
        /// <summary>
        /// <see cref="FiltersDefault"/>
        /// </summary>
        public const ISet<ConfigurationNodeFilter> FiltersDefault = null;
        /// <summary>
        /// <see cref="UseRctDefault"/>
        /// </summary>
        public const IDictionary<ConfigurationNodePath, ConfigurationNodeBool> UseRctDefault = null;
        /// <summary>
        /// <see cref="UseArchiveBitDefault"/>
        /// </summary>
        public const IDictionary<ConfigurationNodePath, ConfigurationNodeBool> UseArchiveBitDefault = null;
        /// <summary>
        /// <see cref="FollowSymlinksDefault"/>
        /// </summary>
        public const IDictionary<ConfigurationNodePath, ConfigurationNodeBool> FollowSymlinksDefault = null;
        /// <summary>
        /// <see cref="OpenSymlinksDefault"/>
        /// </summary>
        public const IDictionary<ConfigurationNodePath, ConfigurationNodeBool> OpenSymlinksDefault = null;
        /// <summary>
        /// <see cref="SecurityDefault"/>
        /// </summary>
        public const IDictionary<ConfigurationNodePath, ConfigurationNodeSecurity> SecurityDefault = null;
        /// <summary>
        /// <see cref="SmartRestoreCheckUseStatisticalDefault"/>
        /// </summary>
        public const bool SmartRestoreCheckUseStatisticalDefault = false;
        /// <summary>
        /// <see cref="SmartRestoreCheckLatestOnlyDefault"/>
        /// </summary>
        public const bool SmartRestoreCheckLatestOnlyDefault = false;

        /// <summary>
        /// Content of <see cref="SmartRestoreCheckFindValidNeighborVersionsDefault" />
        /// </summary>
        public const bool SmartRestoreCheckFindValidNeighborVersionsDefault
            = false;

        /// <summary>
        /// <see cref="ShowNotificationDefault"/>
        /// </summary>
        public const bool ShowNotificationDefault = true;

        /// <summary>
        /// The object to lock when reading/writing configurations
        /// </summary>
        private readonly object lockObject = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="AgentConfiguration"/> class.
        /// </summary>
        /// <param name="configurationStack">The configuration stack.</param>
        public AgentConfiguration(ConfigurationStack configurationStack)
            : base(configurationStack)
        {
        }

        /// <summary>
        /// <see cref="MaximumParallelThreadsDefault"/>
        /// </summary>
        public static readonly int? MaximumParallelThreadsDefault = null;
        /// <summary>
        /// <see cref="AnalysisQueuesDefault"/>
        /// </summary>
        public static readonly int AnalysisQueuesDefault = 20;
        /// <summary>
        /// <see cref="AnalysisQueuesBatchSizeDefault"/>
        /// </summary>
        public static readonly int AnalysisQueuesBatchSizeDefault = 1000;
        /// <summary>
        /// <see cref="CachePreloadDepthDefault"/>
        /// </summary>
        public static readonly int CachePreloadDepthDefault = 2;
        /// <summary>
        /// <see cref="ScanNetworkDefault"/>
        /// </summary>
        public static readonly bool? ScanNetworkDefault = null;
        /// <summary>
        /// <see cref="RestoreStartCommandDefault"/>
        /// </summary>
        public static readonly ConfigurationCommand RestoreStartCommandDefault = null;
        /// <summary>
        /// <see cref="RestoreEndCommandDefault"/>
        /// </summary>
        public static readonly ConfigurationCommand RestoreEndCommandDefault = null;
        /// <summary>
        /// <see cref="DiskQueueSizeDefault"/>
        /// </summary>
        public static readonly int DiskQueueSizeDefault = 100000;
        /// <summary>
        /// <see cref="ContinuousDataProtectionTypeDefault"/>
        /// </summary>
        public static readonly ContinuousDataProtectionType ContinuousDataProtectionTypeDefault = ContinuousDataProtectionType.Disabled;
        /// <summary>
        /// <see cref="ContinuousDataProtectionDelayBeforeSaveDefault"/>
        /// </summary>
        public static readonly TimeSpan ContinuousDataProtectionDelayBeforeSaveDefault = TimeSpan.FromSeconds(30);
        /// <summary>
        /// <see cref="ContinuousDataProtectionSaveIntervalDefault"/>
        /// </summary>
        public static readonly TimeSpan ContinuousDataProtectionSaveIntervalDefault = TimeSpan.FromSeconds(15);
        /// <summary>
        /// Configuration keys of <see cref="ContinuousDataProtectionMaximumSaveSize"/>
        /// </summary>
        private static readonly string[] MaximumSaveSizePath = new[] { "Configuration.ContinuousDataProtectionMaximumSaveSize", "Configuration.ContinuousDataProtectionMaximumContinuousSaveSize" };
        /// <summary>
        /// <see cref="ContinuousDataProtectionMaximumSaveSizeDefault"/>
        /// </summary>
        public static readonly SizeValue ContinuousDataProtectionMaximumSaveSizeDefault = null;
        /// <summary>
        /// Configuration keys of <see cref="SmartRestoreCheckEnabled"/>
        /// </summary>
        private static readonly string[] SmartRestoreCheckEnabledPath = new[] { "Configuration.Selection.SmartRestoreCheckEnabled", "Configuration.Selection.SmartRestoreCheckEnable" };
        /// <summary>
        /// Nullable default for the merge-user setting. Unlike MergeUserFiltersDefault,
        /// MergeUserSecurityDefault and MergeUserRetentionDefault, which are plain false, a null
        /// here lets a lookup tell "never configured" apart from an explicit false.
        /// </summary>
        private static readonly bool? MergeUserDefault = null;
        /// <summary>
        /// Configuration keys for merging user retention. Two keys name the same setting, the
        /// Retention form first and the Rotation form second, in the same order as retentionKeys. A
        /// value stored only under a name that is removed from this array is no longer covered by
        /// it, so keep both entries together. MaximumSaveSizePath, SmartRestoreCheckEnabledPath and
        /// neighborVersionsPath work the same way.
        /// </summary>
        private static readonly string[] mergeUserRetentionKeys = new[] { "Configuration.Node.Retention.MergeUser", "Configuration.Node.Rotation.MergeUser" };
        /// <summary>
        /// Configuration keys of <see cref="Retention"/>
        /// </summary>
        private static readonly string[] retentionKeys = new[] { "Configuration.Node.Retention", "Configuration.Node.Rotation", "Configuration.Rotation.Rules" };
        /// <summary>
        /// <see cref="RetentionDefault"/>: a new empty set each time, as what is read is changed and written back
        /// </summary>
        public static ConfigurationGroupedSets<ConfigurationNodePath, ConfigurationNodeRetention> RetentionDefault => ConfigurationNodeRetention.Default;
        /// <summary>
        /// Configuration keys of <see cref="SmartRestoreCheckFindValidNeighborVersions"/>
        /// </summary>
        private static readonly string[] neighborVersionsPath = new[] { "Configuration.SmartRestoreCheckFindValidNeighborVersions", "Configuration.SmartRestoreCheckFindValidNeighboorVersions" };
        /// <summary>
        /// Default for the legacy schedule list. It is null, not an empty list, so a reader that
        /// falls back to this default gets null and has to check for it before iterating.
        /// UpdateSchedulesDefault uses the same ConfigurationScheduleLegacy element type but is
        /// built by CreateUpdateSchedulesDefault instead.
        /// </summary>
        private static readonly IList<ConfigurationScheduleLegacy> legacySchedulesDefault = null;
        /// <summary>
        /// Default for the backup schedule list, using ConfigurationSchedule rather than the legacy
        /// element type. As with legacySchedulesDefault, it is null rather than empty, so "nothing
        /// configured" reaches callers as null.
        /// </summary>
        private static readonly IList<ConfigurationSchedule> backupSchedulesDefault = null;

        /// <summary>
        /// The version for the scheduler "engine".
        /// To use the new engine, you must change this value and published new <see cref="UpdateSchedules"/>
        /// </summary>
        public static readonly int SchedulerVersionDefault = 3;

        /// <summary>
        /// Content of <see cref="UpdateSchedulesDefault" />
        /// </summary>
        public static readonly IList<ConfigurationScheduleLegacy> UpdateSchedulesDefault = CreateUpdateSchedulesDefault();

        /// <summary>
        /// Gets a value indicating whether to show agent in localhost.
        /// </summary>
        /// <value>
        ///   <c>true</c> if show agent in localhost; otherwise, <c>false</c>.
        /// </value>
        public ConfigurationSourcedValue<bool> GetShowLocalhost(ConfigurationGetFlags flags = ConfigurationGetFlags.None)
            => ConfigurationStack.Get("Configuration.Node.ShowLocalhost", ShowLocalhostDefault, flags);

        /// <summary>
        /// Gets or sets a value indicating whether to show agent in localhost.
        /// </summary>
        /// <value>
        ///   <c>true</c> if show agent in localhost; otherwise, <c>false</c>.
        /// </value>
        public bool ShowLocalhost
        {
            // Each read goes back to the configuration stack with ConfigurationGetFlags.None and
            // keeps only the value, dropping the source reported by GetShowLocalhost. No result is
            // cached in this class, so a change made through the stack shows up on the next read.
            // CanShutdownDefault and CanRunScriptsDefault are both this value. While
            // "AccessControl.CanShutdown" or "AccessControl.CanRunScripts" has no value of its
            // own, the outcome follows ShowLocalhost. With the default of true, shutdown and
            // script execution are allowed.
            get => GetShowLocalhost().Value;
            // The key literal is repeated in GetShowLocalhost and must stay identical to it.
            // Otherwise a written value would never be read back through ShowLocalhost. Writing
            // false here also turns off CanShutdown and CanRunScripts wherever those keys have no
            // value of their own, because both defaults read ShowLocalhost.
            set => ConfigurationStack.Set("Configuration.Node.ShowLocalhost", value);
        }

        /// <summary>
        /// can the agent be closed/restarted/exited?
        /// Defaults to <see cref="ShowLocalhost"/>
        /// </summary>
        public bool CanShutdownDefault => ShowLocalhost;
        /// <summary>
        /// can the agent be closed/restarted/exited?
        /// Defaults to <see cref="ShowLocalhost"/>
        /// </summary>
        public ConfigurationSourcedValue<bool> GetCanShutdown(ConfigurationGetFlags flags = ConfigurationGetFlags.None)
            => ConfigurationStack.Get("AccessControl.CanShutdown", CanShutdownDefault, flags);
        /// <summary>
        /// can the agent be closed/restarted/exited?
        /// Defaults to <see cref="ShowLocalhost"/>
        /// </summary>
        public bool CanShutdown { get => GetCanShutdown().Value; set => ConfigurationStack.Set("AccessControl.CanShutdown", value); }

        /// <summary>
        /// can scripts be executed?
        /// </summary>
        public bool CanRunScriptsDefault => ShowLocalhost;
        /// <summary>
        /// can scripts be executed?
        /// </summary>
        public ConfigurationSourcedValue<bool> GetCanRunScripts(ConfigurationGetFlags flags = ConfigurationGetFlags.None)
            => ConfigurationStack.Get("AccessControl.CanRunScripts", CanRunScriptsDefault, flags);
        /// <summary>
        /// can scripts be executed?
        /// </summary>
        public bool CanRunScripts { get => GetCanRunScripts().Value; set => ConfigurationStack.Set("AccessControl.CanRunScripts", value); }

        /// <summary>
        /// Gets a value indicating whether to allow agent to interact with firewall.
        /// </summary>
        /// <value>
        ///   <c>true</c> if allow agent to interact with firewall; otherwise, <c>false</c>.
        /// </value>
        public ConfigurationSourcedValue<bool> GetAllowFirewall(ConfigurationGetFlags flags = ConfigurationGetFlags.None)
            => ConfigurationStack.Get("Configuration.AllowFirewall", AllowFirewallDefault, flags);

        /// <summary>
        /// Gets or sets a value indicating whether to allow agent to interact with firewall.
        /// </summary>
        /// <value>
        ///   <c>true</c> if allow agent to interact with firewall; otherwise, <c>false</c>.
        /// </value>
        public bool AllowFirewall { get => GetAllowFirewall().Value; set => ConfigurationStack.Set("Configuration.AllowFirewall", value); }

        /// <summary>
        /// Gets a value indicating whether to parallelize transfer operations or run serially.
        /// </summary>
        /// <value>
        ///   <c>true</c> if parallelize transfers; otherwise, <c>false</c>.
        /// </value>
        public ConfigurationSourcedValue<bool> GetParallelizeTransfers(ConfigurationGetFlags flags = ConfigurationGetFlags.None)
            => ConfigurationStack.Get("Configuration.ParallelizeTransfers", ParallelizeTransfersDefault, flags);

        /// <summary>
        /// Gets or sets a value indicating whether to parallelize transfer operations or run serially.
        /// </summary>
        /// <value>
        ///   <c>true</c> if parallelize transfers; otherwise, <c>false</c>.
        /// </value>
        public bool ParallelizeTransfers { get => GetParallelizeTransfers().Value; set => ConfigurationStack.Set("Configuration.ParallelizeTransfers", value); }

        /// <summary>
        /// Gets maximum number of threads in the transfer runtime pool.
        /// </summary>
        /// <value>
        /// The number of threads.
        /// </value>
        public ConfigurationSourcedValue<int?> GetMaximumParallelThreads(ConfigurationGetFlags flags = ConfigurationGetFlags.None)
            => ConfigurationStack.Get("Configuration.MaximumParallelThreads", MaximumParallelThreadsDefault, flags);

        /// <summary>
        /// Gets or sets the maximum number of threads in the transfer runtime pool.
        /// </summary>
        /// <value>
        /// The number of threads.
        /// </value>
        public int? MaximumParallelThreads { get => GetMaximumParallelThreads().Value; set => ConfigurationStack.Set("Configuration.MaximumParallelThreads", value); }

        /// <summary>
        /// Gets the analysis queues.
        /// </summary>
        /// <value>
        /// The analysis queues.
        /// </value>
        public ConfigurationSourcedValue<int> GetAnalysisQueues(ConfigurationGetFlags flags = ConfigurationGetFlags.None)
            => ConfigurationStack.Get("Configuration.AnalysisQueues", AnalysisQueuesDefault, flags);

        /// <summary>
        /// Gets or sets the analysis queues.
        /// </summary>
        /// <value>
        /// The analysis queues.
        /// </value>
        public int AnalysisQueues { get => GetAnalysisQueues().Value; set => ConfigurationStack.Set("Configuration.AnalysisQueues", value); }

        /// <summary>
        /// Gets analysis queues load batch size.
        /// </summary>
        /// <value>
        /// The analysis queues.
        /// </value>
        public ConfigurationSourcedValue<int> GetAnalysisQueuesBatchSize(ConfigurationGetFlags flags = ConfigurationGetFlags.None)
            => ConfigurationStack.Get("Configuration.AnalysisQueuesBatchSize", AnalysisQueuesBatchSizeDefault, flags);

        /// <summary>
        /// Gets or sets analysis queues load batch size.
        /// </summary>
        /// <value>
        /// The analysis queues.
        /// </value>
        public int AnalysisQueuesBatchSize { get => GetAnalysisQueuesBatchSize().Value; set => ConfigurationStack.Set("Configuration.AnalysisQueuesBatchSize", value); }

        /// <summary>
        /// Gets the size of the cache preload in depth (0 means only the entry). Negative value means don't preload.
        /// </summary>
        /// <value>
        /// The size of the cache preload in depth.
        /// </value>
        public ConfigurationSourcedValue<int> GetCachePreloadDepth(ConfigurationGetFlags flags = ConfigurationGetFlags.None)
            => ConfigurationStack.Get("Configuration.CachePreloadDepth", CachePreloadDepthDefault, flags);
        /// <summary>
        /// Gets or sets the size of the cache preload in depth (0 means only the entry). Negative value means don't preload.
        /// </summary>
        /// <value>
        /// The size of the cache preload in depth.
        /// </value>
        public int CachePreloadDepth { get => GetCachePreloadDepth().Value; set => ConfigurationStack.Set("Configuration.CachePreloadDepth", value); }

        /// <summary>
        /// Gets the reverse proxy.
        /// </summary>
        /// <value>
        /// <c>true</c> if reverse proxy; otherwise, <c>false</c>.
        /// </value>
        public ConfigurationSourcedValue<bool> GetReverseProxy(ConfigurationGetFlags flags = ConfigurationGetFlags.None)
            => ConfigurationStack.Get("Configuration.ReverseProxy", ReverseProxyDefault, flags);
        /// <summary>
        /// Gets or sets the reverse proxy.
        /// </summary>
        /// <value>
        /// <c>true</c> if reverse proxy; otherwise, <c>false</c>.
        /// </value>
        public bool ReverseProxy { get => GetReverseProxy().Value; set => ConfigurationStack.Set("Configuration.ReverseProxy", value); }

        /// <summary>
        /// Gets the <see cref="ScanNetwork"/> configuration entry
        /// </summary>
        /// <value>
        /// True: the scanner will attempt to find / scan network; False, it will not, null let the engine choose.
        /// </value>
        public ConfigurationSourcedValue<bool?> GetScanNetwork(ConfigurationGetFlags flags = ConfigurationGetFlags.None)
            => ConfigurationStack.Get("Configuration.ScanNetwork", ScanNetworkDefault, flags);
        /// <summary>
        /// True: the scanner will attempt to find / scan network; False, it will not, null let the engine choose.
        /// </summary>
        public bool? ScanNetwork { get => GetScanNetwork().Value; set => ConfigurationStack.Set("Configuration.ScanNetwork", value); }

        /// <summary>
        /// When and where to change/revert settings prior to a restore operation?
        /// </summary>
        public ConfigurationSourcedValue<ConfigurationCommand> GetRestoreStartCommand(ConfigurationGetFlags flags = ConfigurationGetFlags.None)
            => ConfigurationStack.Get("Configuration.RestoreStartCommand", RestoreStartCommandDefault, flags);
        /// <summary>
        /// When and where to change/revert settings prior to a restore operation?
        /// </summary>
        public ConfigurationCommand RestoreStartCommand { get => GetRestoreStartCommand().Value; set => ConfigurationStack.Set("Configuration.RestoreStartCommand", value); }
        /// <summary>
        /// When and where to change/revert settings after to a restore operation?
        /// </summary>
        public ConfigurationSourcedValue<ConfigurationCommand> GetRestoreEndCommand(ConfigurationGetFlags flags = ConfigurationGetFlags.None)
            => ConfigurationStack.Get("Configuration.RestoreEndCommand", RestoreEndCommandDefault, flags);
        /// <summary>
        /// When and where to change/revert settings after to a restore operation?
        /// </summary>
        public ConfigurationCommand RestoreEndCommand { get => GetRestoreEndCommand().Value; set => ConfigurationStack.Set("Configuration.RestoreEndCommand", value); }
    }
}

using System;

namespace GalrozaOne.Backup.Api
{
    /// <summary>
    /// Versions at which each agent feature first appeared, compared through SupportsAgentFeature.
    /// Two-part and four-part values share one ordering.
    /// </summary>
    public static class Core
    {
        /// <summary>
        /// Revision number for the agent
        /// </summary>
        public const int AgentRevisionNumber = 0;

        /// <summary>
        /// The API version
        /// </summary>
        public static readonly Version ApiVersion = new Version(2026, 4, 28, 0);

        /// <summary>
        /// GetFileFlags now returns a second component (probably includes offline); after 9.136
        /// </summary>
        public static readonly Version GetFileFlagsComponentFeature = new Version(10, 0);

        /// <summary>
        /// Remove node support
        /// after 9.38
        /// </summary>
        public static readonly Version RemoveNodeFeature = new Version(10, 1);

        /// <summary>
        /// Newer rct support
        /// after 9.44
        /// </summary>
        public static readonly Version UseRctFeature = new Version(10, 2);

        /// <summary>
        /// Local time support
        /// after 9.70
        /// </summary>
        public static readonly Version LocalTimeFeature = new Version(10, 3);

        /// <summary>
        /// Can unplug device
        /// after 9.77
        /// </summary>
        public static readonly Version CanUnplugFeature = new Version(10, 4);

        /// <summary>
        /// Backup share
        /// 9.80
        /// </summary>
        public static readonly Version ShareKeyFeature = new Version(10, 5);

        /// <summary>
        /// Use archive bit
        /// after 9.82
        /// </summary>
        public static readonly Version UseArchiveBitFeature = new Version(10, 6);

        /// <summary>
        /// Auth key as password
        /// 9.83
        /// </summary>
        public static readonly Version AuthKeyAsPassword = new Version(10, 7);

        /// <summary>
        /// Deconfigure
        /// 9.85
        /// </summary>
        public static readonly Version Deconfigure = new Version(10, 8);

        /// <summary>
        /// Version of the agent that supports TOTP
        /// after 9.104
        /// </summary>
        public static readonly Version TwoFactorAuth = new Version(10, 9);

        /// <summary>
        /// Version of the agent that supports target selection
        /// after 9.107
        /// </summary>
        public static readonly Version TargetSelectionFeature = new Version(10, 10);

        /// <summary>
        /// Version of the agent that supports Backups2 (IServerBackup2...)
        /// after 9.113
        /// </summary>
        public static readonly Version Backups2Feature = new Version(10, 11);

        /// <summary>
        /// Version of the agent that supports session data in BackupSteInfo (IServerBackup2...)
        /// after 9.124
        /// </summary>
        public static readonly Version SessionDataFeature = new Version(10, 13);

        /// <summary>
        /// Version of the agent that supports MaxCdpInterval in BackupSetInfo (IServerBackup2...)
        /// after 9.125
        /// </summary>
        public static readonly Version CdpIntervalFeature = new Version(10, 14);

        /// <summary>
        /// Version of the agent that supports LoadTargetSelector (returns GUID)
        /// after 9.126
        /// </summary>
        public static readonly Version ReloadConfigurationFeature = new Version(2026, 3, 19, 0);

        /// <summary>
        /// Version of the agent that supports GetDefaultRetention
        /// after 9.138
        /// </summary>
        public static readonly Version GetDefaultRetentionFeature = new Version(2026, 4, 9, 0);

        /// <summary>
        /// Version of the agent that supports exact hour (not 24H only)
        /// after 9.138
        /// </summary>
        public static readonly Version SetRetentionStepInHours = new Version(2026, 4, 9, 0);

        /// <summary>
        /// Version of the agent that supports setting selection sets in bulk
        /// after 9.140
        /// </summary>
        public static readonly Version SetSelectionSetBulk = new Version(2026, 4, 28, 0);

        /// <summary>
        /// Version of the agent that supports writing on a component
        /// after 9.149
        /// </summary>
        public static readonly Version CanWriteOnComponent = new Version(2026, 11, 12, 0);

        /// <summary>
        /// Returns true when the agent version is at least the feature version. Two-part features
        /// (10.x) always sort below four-part date versions because their majors are smaller. So an
        /// agent reporting 2026.4.9.0 supports every 10.x feature and GetDefaultRetentionFeature,
        /// but not SetSelectionSetBulk (2026.4.28.0). requestedFeature must not be null.
        /// </summary>
        public static bool SupportsAgentFeature(this Version currentAgentVersion, Version requestedFeature)
        {
            // An unknown agent version supports no feature.
            if (currentAgentVersion == null)
                return false;
            // Two-part features have Revision -1, so the revision check applies only to the
            // four-part date versions.
            if (requestedFeature.Revision != -1)
            {
                // An agent version with three or fewer components skips the check and goes
                // straight to the comparison.
                if (currentAgentVersion.Revision != -1)
                {
                    // This is reached only when both versions have four components. Any agent
                    // revision other than AgentRevisionNumber (0) throws instead of returning
                    // false.
                    if (currentAgentVersion.Revision != AgentRevisionNumber)
                        throw new InvalidOperationException("Mismatch agent/server API version on " + requestedFeature);
                }
            }
            return currentAgentVersion >= requestedFeature;
        }
    }
}

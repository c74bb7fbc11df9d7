/*
 * Exposes the agent's settings through the core API. Getters read values from the agent, report,
 * presentation and account configurations. Each value goes into a transfer object next to a
 * read-only flag, which is the negation of whether that value's configuration source is writable.
 * Setters write proxy, smart restore check and schedule settings back, and schedule writes are
 * skipped when their source is not writable. A per-core-account configuration is built lazily and
 * cached under a lock. The constructor primes the storage units cache once all fields are
 * initialized.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using System.Security;
using System.Security.Cryptography;
using GalrozaOne;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Backup.Api;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Cache;
using GalrozaOne.Core.Backup;
using GalrozaOne.Core.Backup.Rotation;
using GalrozaOne.Core.Backup9.Session;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Filter;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Remoting.CoreApi;
using GalrozaOne.Core.Scheduler;
using GalrozaOne.Core.Strategy;
using GalrozaOne.Core.Update;
using GalrozaOne.Information;
using GalrozaOne.MetaAssembly.One;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Partial;
using GalrozaOne.Security;
using GalrozaOne.Server.Client.Http;
using JetBrains.Annotations;
using GalrozaOne.Time;
using GalrozaOne.Utility;
using GalrozaOne.Values;
using GalrozaOne.Agent;
using GalrozaOne.Dimensional;
using GalrozaOne.IO.FS9;
using ProductInformation = GalrozaOne.Backup.Api.Objects.ProductInformation;
using Schedule = GalrozaOne.Backup.Api.Data.Schedule;
using Schedules = GalrozaOne.Backup.Api.Data.Schedules;

[CoreApiExceptionWrapper]
internal sealed partial class AgentCoreApi : CoreApi9, IAgentCoreApi9, ICoreApi9, IAgentCoreVersionApi9
{
    /// <summary>
    /// These three are stored exactly as passed to the constructor, so each is null when the caller
    /// omits it; the private getters below return them unchanged.
    /// </summary>
    private readonly AgentConfiguration agentConfiguration;
    private readonly ReportConfiguration reportConfiguration;
    private readonly IBackupScheduleProvider backupScheduleProvider;
    /// <summary>
    /// Static, so one value is shared by every instance of this class.
    /// </summary>
    private static int lastOverviewHash;
    /// <summary>
    /// Keyed by core account name, each entry keeps the account's configuration together with the
    /// in-memory source behind it; reads and writes happen only inside the lock in
    /// GetAgentConfigurationFor.
    /// </summary>
    private readonly IDictionary<string, (AgentConfiguration, MemoryConfigurationSource)> memoryConfigurations = new Dictionary<string, (AgentConfiguration, MemoryConfigurationSource)>();
    private readonly FilterEngine9 filterEngine = new FilterEngine9();
    /// <summary>
    /// This and the next one-minute lifetime are returned by the FileSystemsCacheLifeTime and
    /// ServerNodesCacheFileTime overrides below.
    /// </summary>
    private readonly TimeSpan fileSystemsCacheLifeTime = UnitsUtility.Minutes(1);
    private readonly TimeSpan serverNodesCacheFileTime = UnitsUtility.Minutes(1);
    /// <summary>
    /// Persisted under the key "CoreStateOverview".
    /// </summary>
    private readonly PersistentValue<CoreStateOverview> cachedOverview = new PersistentValue<CoreStateOverview>("CoreStateOverview");
    private readonly IDictionary<string, DateTime> expiryByKey = new Dictionary<string, DateTime>();
    private readonly ICache<string, PartialLoader<EntryPath, SelectionSizeTable>> loaderCache = new MemoryCache<string, PartialLoader<EntryPath, SelectionSizeTable>>(UnitsUtility.Minutes(10), true, 0, true, null);
    /// <summary>
    /// Keyed by a bool with a five-second lifetime, and wrapped by CacheFactory.AsThreadSafe so
    /// concurrent callers share it.
    /// </summary>
    private readonly ICache<bool, IReadOnlyList<StorageUnit>> storageUnitsCache = CacheFactory.AsThreadSafe<bool, IReadOnlyList<StorageUnit>>(new MemoryCache<bool, IReadOnlyList<StorageUnit>>(UnitsUtility.Seconds(5), false, 0, true, null));

    [UsedImplicitly]
    public AgentCoreApi(AgentConfiguration? agentConfiguration = default, ReportConfiguration? reportConfiguration = default, IBackupScheduleProvider? backupScheduleProvider = default,
        INetworkConfiguration? networkConfiguration = default, ICoreAccountConfiguration? coreAccountConfiguration = default, IStrategiesConfigurationSources? strategiesConfigurationSources = default,
        BrandingConfiguration? brandingConfiguration = default, PresentationConfiguration? presentationConfiguration = default, AccessControlConfiguration? accessControlConfiguration = default,
        AccountConfiguration? accountConfiguration = default, TransferSessionsProvider? sessionsProvider = default, ConfigurationStack? configurationStack = default, IOneFactory? factory = default)
        : base(networkConfiguration, coreAccountConfiguration, strategiesConfigurationSources, brandingConfiguration, presentationConfiguration,
            accessControlConfiguration, accountConfiguration, sessionsProvider, configurationStack, factory)
    {
        this.agentConfiguration = agentConfiguration;
        this.reportConfiguration = reportConfiguration;
        this.backupScheduleProvider = backupScheduleProvider;
        // Runs last, after the three fields are assigned; the field initializers, including
        // storageUnitsCache, have already run by then.
        LoadStorageUnits();
    }

    private AgentConfiguration GetAgentConfiguration() => agentConfiguration;
    private ReportConfiguration GetReportConfiguration() => reportConfiguration;
    private IBackupScheduleProvider GetBackupScheduleProvider() => backupScheduleProvider;

    /// <summary>
    /// Always taken from the shared agent configuration, never from a per-account one.
    /// </summary>
    protected override PrilanixClientParameters PrilanixClientParameters => GetAgentConfiguration().PrilanixClientParameters;


    private void LoadStorageUnits()
    {
        // ToImmutableArray forces the full enumeration so the results land in the cache, and the
        // empty catch swallows any exception so construction still completes.
        try
        {
            // Just force loading into cache
            var _ = GetStorageUnits(null).ToImmutableArray();
        }
        catch
        {
        }
    }

    protected override TimeSpan FileSystemsCacheLifeTime => fileSystemsCacheLifeTime;
    protected override TimeSpan ServerNodesCacheFileTime => serverNodesCacheFileTime;


    /// <summary>
    /// A null account returns the shared configuration. Otherwise the first call for an account
    /// builds a configuration whose stack has that account's MemoryConfigurationSource prepended as
    /// writer. Later calls return the same instance, and the lock makes the check and the add
    /// atomic across threads.
    /// </summary>
    private AgentConfiguration GetAgentConfigurationFor(string? coreAccount)
    {
        if (coreAccount == null)
            return GetAgentConfiguration();
        {
            lock (memoryConfigurations)
            {
                if (memoryConfigurations.TryGetValue(coreAccount, out var existing))
                    return existing.Item1;
                var source = new MemoryConfigurationSource(coreAccount);
                var configuration = new AgentConfiguration(ConfigurationStack.WithPrependWriter(source));
                memoryConfigurations[coreAccount] = (configuration, source);
                return configuration;
            }
        }
    }

    /// <summary>
    /// Both spans are truncated to whole hours, and an Every of zero hours becomes null. Example:
    /// After of 36h with Every of 30 minutes gives TotalHours 0.5, cast to 0, so the step is (36,
    /// null); an Every of 1.5 days gives 36.
    /// </summary>
    private static RetentionStep ToRetentionStep(RetentionRule retentionRule)
    {
        var everyHours = (int)retentionRule.Every.TotalHours;
        return new RetentionStep((int)retentionRule.After.TotalHours, everyHours == 0 ? (int?)null : everyHours);
    }

    ProductInformation IAgentCoreApi9.GetProductInformation()
    {
        // The channel is resolved for the running version through a Download built from the shared
        // agent configuration and the branding's download server root.
        var currentVersion = GalrozaOne.Information.ProductInformation.Get().Version;
        var productChannel = Download.Create(default(ChannelProduct), GetAgentConfiguration(), BrandingConfiguration.DownloadServerRoot).ForVersion(currentVersion).ProductChannel;
        {
            return new ProductInformation(BrandingConfiguration.BrandName, BrandingConfiguration.ProductName, currentVersion, productChannel);
        }
    }

    SystemInformation IAgentCoreApi9.GetSystemInformation() => OSInformation.System;

    [Log]
    [BackupTraceBeginEnd]
    public AgentInformation GetAgentInformation() => CollectAgentInformation();


    [Log]
    [BackupTraceBeginEnd]
    public bool IsAgentElevated() => IsUserElevated();


    string IAgentCoreApi9.GetHostName() => OSInformation.MachineName;

    /// <summary>
    /// Values are read on every call rather than cached, so changes to the presentation
    /// configuration show up immediately.
    /// </summary>
    PresentationPreferences IAgentCoreApi9.GetPresentationConfiguration()
    {
        var displayBinaryPrefixes = PresentationConfiguration.GetDisplayBinaryPrefixes();
        var displayUtcTimes = PresentationConfiguration.GetDisplayUtcTimes();
        var cultureName = PresentationConfiguration.GetLanguage();
        return new PresentationPreferences
        {
            CultureName = cultureName.Value,
            IsCultureNameReadonly = !cultureName.Source.IsWritable,
            DisplayBinaryPrefixes = displayBinaryPrefixes.Value,
            IsDisplayBinaryPrefixesReadonly = !displayBinaryPrefixes.Source.IsWritable,
            DisplayUtcTimes = displayUtcTimes.Value,
            IsDisplayUtcTimesReadonly = !displayUtcTimes.Source.IsWritable,
        };
    }

    ProxyDescription IAgentCoreApi9.GetProxyConfiguration() => GetAgentConfiguration().ProxyDescription;
    void IAgentCoreApi9.SetProxyConfiguration(ProxyDescription proxyDescription) => GetAgentConfiguration().ProxyDescription = proxyDescription;
    ConfigurationEmail IAgentCoreApi9.GetTransferReportConfiguration()
    {
        // Each getter returns a value with its source. The attachments password is looked up for
        // the current CoreAccount, while the other values are not account-specific here.
        var emailTo = GetReportConfiguration().GetEmailTransferReportsTo();
        var sendTransferReport = GetReportConfiguration().GetEmailTransferReports();
        var emailOnlyOnError = GetReportConfiguration().GetEmailOnlyOnError();
        var emailSupervisions = GetReportConfiguration().GetEmailSupervisionReports();
        var joinBackupReports = GetReportConfiguration().GetJoinBackupDetailsReport();
        var attachmentsPassword = GetReportConfiguration().GetAttachmentsPassword(CoreAccount);
        var configurationEmail = new ConfigurationEmail
        {
            EmailTo = emailTo.Value.ToArray(),
            IsEmailToReadonly = !emailTo.Source.IsWritable,
            SendSessionReport = sendTransferReport.Value,
            IsSendSessionReportReadonly = !sendTransferReport.Source.IsWritable,
            SendSessionReportOnErrorOnly = emailOnlyOnError.Value,
            IsSendSessionReportOnErrorOnlyReadonly = !emailOnlyOnError.Source.IsWritable,
            JoinBackupDetailedReport = joinBackupReports.Value,
            IsJoinBackupDetailedReportReadonly = !joinBackupReports.Source.IsWritable,
        };
        // The secure password becomes a plain string, and a null password stays null through the
        // ?. operator.
        configurationEmail.BackupDetailedReportPassword = attachmentsPassword.Value?.ToInsecureString();
        configurationEmail.IsBackupDetailedReportPasswordReadonly = !attachmentsPassword.Source.IsWritable;
        // Administrative report sending reuses the supervision-report setting read above.
        configurationEmail.SendAdministrativeReport = emailSupervisions.Value;
        configurationEmail.IsSendAdministrativeReportReadonly = !emailSupervisions.Source.IsWritable;
        return configurationEmail;
    }

    PermissionedSupervisionReportConfiguration IAgentCoreApi9.GetSupervisionReportConfiguration()
    {
        var sendReport = GetReportConfiguration().GetEmailSupervisionReports();
        var emailTo = GetReportConfiguration().GetEmailSupervisionReportsTo();
        var daysOfWeek = GetReportConfiguration().GetSupervisionReportsDays();
        var hourOfDay = GetReportConfiguration().GetSupervisionReportsHourOfDay();
        // The time zone has no source attached, so it is returned without a read-only flag.
        var timeZoneInfo = PresentationConfiguration.TimeZoneInfo;
        var brandName = AccountConfiguration.GetAgentBrandName();
        var supervisionReportConfiguration = new PermissionedSupervisionReportConfiguration
        {
            Send = sendReport.Value,
            IsSendReadonly = !sendReport.Source.IsWritable,
            EmailTo = emailTo.Value.ToArray(),
            IsEmailToReadonly = !emailTo.Source.IsWritable,
            DaysOfWeek = daysOfWeek.Value.ToArray(),
            IsDaysOfWeekReadonly = !daysOfWeek.Source.IsWritable,
            HourOfDay = hourOfDay.Value,
            IsHourOfDayReadonly = !hourOfDay.Source.IsWritable,
            TimeZoneInfo = timeZoneInfo,
            BrandName = brandName.Value,
            IsBrandNameReadonly = !brandName.Source.IsWritable,
        };
        return supervisionReportConfiguration;
    }

    /// <summary>
    /// Both durations are truncated to whole seconds, for example 2.7 seconds becomes 2.
    /// MaximumSaveSize is null when no size is configured. Type is returned without a read-only
    /// flag.
    /// </summary>
    CDPSettings IAgentCoreApi9.GetContinuousSchedulesSettings()
    {
        var type = GetAgentConfiguration().GetContinuousDataProtectionType();
        var delayBeforeSave = GetAgentConfiguration().GetContinuousDataProtectionDelayBeforeSave();
        var saveInterval = GetAgentConfiguration().GetContinuousDataProtectionSaveInterval();
        var maximumSaveSize = GetAgentConfiguration().GetContinuousDataProtectionMaximumSaveSize();

        return new CDPSettings
        {
            Type = type.Value,
            DelayBeforeSave = (int)delayBeforeSave.Value.TotalSeconds,
            IsDelayBeforeSaveReadOnly = !delayBeforeSave.Source.IsWritable,
            SaveInterval = (int)saveInterval.Value.TotalSeconds,
            IsSaveIntervalReadOnly = !saveInterval.Source.IsWritable,
            MaximumSaveSize = maximumSaveSize.Value?.Value,
            IsMaximumSaveSizeReadOnly = !maximumSaveSize.Source.IsWritable
        };
    }

    SRCSettings IAgentCoreApi9.GetSmartRestoreCheckSettings()
    {
        var checkOnlyLatestVersion = GetAgentConfiguration().GetSmartRestoreCheckLatestOnly();
        var findValidNeighborVersions = GetAgentConfiguration().GetSmartRestoreCheckFindValidNeighborVersions();

        return new SRCSettings()
        {
            CheckOnlyLatestVersion = checkOnlyLatestVersion.Value,
            IsCheckOnlyLatestVersionReadOnly = !checkOnlyLatestVersion.Source.IsWritable,
            FindValidNeighborVersions = findValidNeighborVersions.Value,
            IsFindValidNeighborVersionsReadOnly = !findValidNeighborVersions.Source.IsWritable
        };
    }

    /// <summary>
    /// Writes into the shared configuration keyed by selection set name, replacing any earlier
    /// entry for that name.
    /// </summary>
    void IAgentCoreApi9.SetSmartRestoreCheckEnable(string selectionSet, bool enabled) =>
        GetAgentConfiguration().SmartRestoreCheckEnabled[selectionSet] = new ConfigurationSelectionSetBool(selectionSet, enabled);


    /// <summary>
    /// The schedules come from the schedule provider, but the read-only flag comes from the agent
    /// configuration's schedules source.
    /// </summary>
    Schedules IAgentCoreApi9.GetSchedules()
    {
        var backupSchedules = GetBackupScheduleProvider().EnumerateSchedules();
        var isReadonly = !GetAgentConfiguration().GetSchedules().Source.IsWritable;
        return new Schedules
        {
            WeekSchedules = backupSchedules.Select(ToScheduleData).ToArray(),
            IsWeekSchedulesReadonly = isReadonly,
        };
    }

    /// <summary>
    /// When the schedules source is not writable, the call returns without storing anything and
    /// reports nothing to the caller.
    /// </summary>
    void IAgentCoreApi9.SetSchedules(Schedule[] schedules)
    {
        var stopwatch = Stopwatch.StartNew();
        if (!GetAgentConfiguration().GetSchedules().Source.IsWritable)
            return;

        {
            // Runs before the provider is updated. Null volumes are dropped and duplicates are
            // removed, so each local replication volume's encryption key is stored once. ToArray
            // finishes the query before any key is stored.
            foreach (var volume in schedules.Select(GetLocalReplicationVolume).Where(IsNotNull).Distinct().ToArray())
                StoreVolumeEncryptionKey(volume);
        }
        // Replaces the provider's whole schedule set with the converted list.
        GetBackupScheduleProvider().Set(schedules.Select(ToBackupSchedule).ToList());

    }

    /// <summary>
    /// Field-for-field mapping; the schedule's StartHourOfWeek becomes the BackupSchedule's
    /// hour-of-week argument.
    /// </summary>
    private static BackupSchedule ToBackupSchedule(Schedule s)
    {
        return new BackupSchedule(s.StartHourOfWeek, s.Duration, s.SelectionSets, s.TargetsSet, s.Shutdown);
    }

    /// <summary>
    /// Null SelectionSets stay null, and TargetsSet is copied into a new array through the
    /// collection spread.
    /// </summary>
    private static Schedule ToScheduleData(BackupSchedule s)
    {
        return new Schedule()
        {
            SelectionSets = s.SelectionSets == null ? null : s.SelectionSets.Value.ToArray(),
            StartHourOfWeek = s.HourOfWeek,
            Duration = s.Duration,
            TargetsSet = [.. s.TargetsSet],
            Shutdown = s.Shutdown,
        };
    }

}

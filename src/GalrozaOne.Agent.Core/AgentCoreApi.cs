/*
 * Agent-side operations behind explicit interface members: account credentials, backup script
 * hooks, listing a selection set's entries, a cached core-state summary, log toggling, update
 * discovery and install, and reporting a service stop. Wrapped secrets are unwrapped with
 * SessionCertificate before being written to agent configuration. The core state is rebuilt from
 * the server's supervision events only when the hash of running transfer sessions changes or
 * nothing is cached. Otherwise the cached object is returned with a fresh count of polling
 * clients. Each server call creates a client from CoreAccount and CoreAccountServerNodes and
 * disposes it after one request.
 */
using System.Collections.Immutable;
using System.Runtime.Versioning;
using GalrozaOne;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Backup.Api;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Aspect;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Supervision;
using GalrozaOne.Core.Remoting.CoreApi;
using GalrozaOne.Core.Update;
using GalrozaOne.Information;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Secret;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Setup;
using GalrozaOne.Utility;
using File = GalrozaOne.Backup.Api.Data.File;

/// <summary>
/// Agent core API implementation
/// </summary>
internal sealed partial class AgentCoreApi : CoreApi9, IAgentCoreApi9, ICoreApi9, IAgentCoreVersionApi9
{
    #region Account

    bool IAgentCoreApi9.IsAccountConfigured() => GetAgentConfiguration().IsAccountConfigured;

    /// <summary>
    /// The password is unwrapped with SessionCertificate, turned into a secure string and cast to
    /// an AuthenticationKey, then follows the same path as ConfigureAccountAuth.
    /// </summary>
    void IAgentCoreApi9.ConfigureAccount(
        AccountName name,
        InSecret<string> inPassword,
        string? accessKeyOnServer,
        string? serverNodes)
        => ConfigureAccountWithKey(name, (AuthenticationKey)inPassword.GetData(SessionCertificate).ToSecureString(), accessKeyOnServer,
            serverNodes);

    void IAgentCoreApi9.ConfigureAccountAuth(
        AccountName name,
        InSecret<AuthenticationKey> authKey,
        string? accessKeyOnServer,
        string? serverNodes)
        => ConfigureAccountWithKey(name, authKey.GetData(SessionCertificate), accessKeyOnServer, serverNodes);

    [AggregateCommit]
    private void ConfigureAccountWithKey(AccountName name, AuthenticationKey authKey, string? accessKeyOnServer, string? serverNodes)
    {
        // AccessKey is cleared before the new key is created, so the account is set up from the
        // supplied name, key and server account only.
        GetAgentConfiguration().AccessKey = null;
        GetAgentConfiguration().UnconfirmedAccount = name;
        GetAgentConfiguration().CreateInternalAccountAuthenticationKey(authKey);
        GetAgentConfiguration().CoreAccountOnServer = accessKeyOnServer;
        // Splits on commas and spaces, drops empty pieces, and lets the set collapse duplicates:
        // "a, b,,a" gives {a, b}. A null value leaves any existing ServersOverride untouched,
        // while a string of only separators stores an empty set.
        if (serverNodes != null)
            GetAgentConfiguration().ServersOverride = serverNodes.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).ToHashSet();
    }

    /// <summary>
    /// Only the authentication key is replaced; the account name, AccessKey and server settings
    /// stay as they were.
    /// </summary>
    void IAgentCoreApi9.ChangePassword(InSecret<string> inNewPassword)
        => ApplyAuthKey((AuthenticationKey)inNewPassword.GetData(SessionCertificate).ToSecureString());

    void IAgentCoreApi9.ChangeAccountAuthKey(InSecret<AuthenticationKey> inNewAuthKey)
        => ApplyAuthKey(inNewAuthKey.GetData(SessionCertificate));

    [AggregateCommit]
    private void ApplyAuthKey(AuthenticationKey newData) => GetAgentConfiguration().CreateInternalAccountAuthenticationKey(newData);

    #endregion Account

    // begin-snippet: AgentCoreApi9_ScriptSet
    #region Script set

    public void SetSelectionSetBackupStartScript(string name, CustomEvent value)
        => SetBackupStartCommand(name, value);

    public void SetSelectionSetBackupEndScript(string name, CustomEvent value)
        => SetBackupEndCommand(name, value);

    public void SetSelectionSetBackupFileErrorScript(string name, CustomEvent value)
        => SetBackupFileErrorCommand(name, value);

    #endregion Script set
    // end-snippet

    #region Selection sets

    // begin-snippet: AgentCoreApi9_GetSelection
    /// <summary>
    /// Gets the selection.
    /// </summary>
    /// <param name="selectionSet">The selection set.</param>
    File[] IAgentCoreApi9.GetSelection(string selectionSet)
    {
        // Walks the selection set's root node and all raw descendants with their paths, keeping
        // only nodes whose first item has a value, which are the configured entries.
        var selection = GetAgentConfigurationFor(selectionSet);
        var entryPaths = selection.GetRootNode().GetSelfAndRawDescendantsWithPath(ConfigurationNodePath.Root)
            .Where(i => i.Item1.HasValue).ToArray();

        var unifiedFileSystem = GetUnifiedFileSystem();
        var rootConfiguration = GetRootConfiguration(selection);

        // Each path is first corrected to the letter case found in the unified file system, then
        // Distinct runs, so configured paths that differ only in case yield one File when their
        // corrected EntryPaths compare equal.
        return entryPaths
            .Select(i => i.Item2.GetCorrectCaseEntryPath(unifiedFileSystem))
            .Distinct().Select(entryPath => GetFile(entryPath))
            .ToArray();

        // Uses the captured selection and rootConfiguration, so every entry is resolved against
        // the same configuration snapshot.
        File GetFile(EntryPath entryPath)
        {
            File GetNamedFile(IFileSystem9 fileSystem)
            {
                var file = BuildFileEntry(entryPath, fileSystem, selection, rootConfiguration);
                file.Path = entryPath;
                file.EntryName = null;
                return file;
            }

            return GetNamedFile(fileSystem: unifiedFileSystem);
        }
    }

    /// <summary>
    /// Creates a file from entry path, finding the right file system
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="agent">The agent.</param>
    /// <param name="environment">Configuration environment</param>
    private File BuildFileEntry(EntryPath entryPath, IFileSystem9 fileSystem, AgentConfiguration agent,
        IEntryConfiguration environment)
    {
        // Info flags, enough to describe the entry without reading its content; a selected or excluded entry that
        // is missing (such as a default exclusion) is listed too.
        var fileFlags = GetFileFlags.Info | GetFileFlags.ShowMissing;
        // Resolves the entry against the given file system with no fifth argument. Setting Path
        // and clearing EntryName makes callers identify the entry by its full path.
        var file = ResolveLocalFile(entryPath, fileSystem, fileFlags, agent, null, environment);
        file.Path = entryPath;
        file.EntryName = null;
        return file;
    }
    // end-snippet

    #endregion Selection sets

    #region Core state

    private static CoreStateOperation GetOperationState(IReadOnlyList<TransferSessionInformation> transferSessionInformations)
    {
        // Backup takes precedence over restore when both kinds of session run at once.
        if (transferSessionInformations.Any(i => i.Type is TransferSessionType.ScheduledBackup or TransferSessionType.ManualBackup or TransferSessionType.ContinuousDataProtection))
            return CoreStateOperation.Backup;
        if (transferSessionInformations.Any(i => i.Type is TransferSessionType.AgentRestore or TransferSessionType.ConsoleRestore))
            return CoreStateOperation.Restore;
        // Reached for an empty list or when every session has another type.
        return CoreStateOperation.Idle;
    }

    /// <summary>
    /// Sessions are ordered by ID, then folded from 1 as h = (h * 31) ^ typeHash, with unchecked
    /// wrap-around on overflow. An empty list gives 1, and one session gives 31 ^ typeHash. Only
    /// session types enter the hash, so an unchanged mix of types in the same ID order keeps the
    /// hash equal.
    /// </summary>
    private static int ComputeSessionsHash(IEnumerable<TransferSessionInformation> transferSessionInformation)
        => transferSessionInformation.OrderBy(i => i.ID).Aggregate(1,
            (i, ti) => unchecked((i * 31) ^ ti.Type.GetHashCode()));

    /// <summary>
    /// lastOverviewHash is static and shared by every instance, while cachedOverview belongs to
    /// this instance.
    /// </summary>
    private static int GetLastOverviewHash() => lastOverviewHash;
    private static void SetLastOverviewHash(int value) => lastOverviewHash = value;

    private CoreStateOverview GetCachedOverview() => cachedOverview.Value!;

    private void SetCachedOverview(CoreStateOverview value)
        => cachedOverview.Value = value;

    CoreStateOverview IAgentCoreApi9.GetCoreState(string me)
    {
        int notifiersRunning;
        // Content merging between different clients
        lock (expiryByKey)
        {
            var now = GalrozaOne.Time.Now.DateTimeUtc;
            // Adds the client to the merge list, with a timeout
            expiryByKey[me] = now + 10.Seconds();
            // Removes timed-out clients
            foreach (var item in expiryByKey.Where(c => c.Value <= now).Read())
                expiryByKey.Remove(item.Key);
            // Number of clients now waiting for notification
            notifiersRunning = expiryByKey.Count;
        }

        // Registration above still happens. This path returns a fresh object, leaves the cache
        // alone, and does not set NotifiersRunning.
        if (GetAgentConfiguration().CoreAccount == null)
            return new CoreStateOverview() { NoAccount = true };

        var transferSessionInformation = TransferSessionsProvider.Informations;

        var currentHash = ComputeSessionsHash(transferSessionInformation);
        // The hash is stored before the build, so if the build throws, later calls with the same
        // sessions return whatever is cached, which on first use is the Loading placeholder.
        if (currentHash != GetLastOverviewHash() || GetCachedOverview() == null)
        {
            SetLastOverviewHash(currentHash);
            if (GetCachedOverview() == null)
                SetCachedOverview(new CoreStateOverview() { Operation = CoreStateOperation.Loading });
            SetCachedOverview(BuildCoreStateOverview(transferSessionInformation));
        }

        // The count is written onto the shared cached instance, so all callers receive the same
        // object carrying the latest count.
        GetCachedOverview().NotifiersRunning = notifiersRunning;

        return GetCachedOverview();
    }

    private CoreStateOverview BuildCoreStateOverview(IReadOnlyList<TransferSessionInformation> sessionsInformation)
    {
        SupervisionEvents events;

        Log9.WriteDebug("Loading core state");
        // The CoreAccount null check in GetCoreState runs before this is reached.
        using var serverApi = PrilanixApi9Client.Create(GetAgentConfiguration().CoreAccount!,
            GetAgentConfiguration().CoreAccountServerNodes, PrilanixClientParameters, null, false);
        events = serverApi.AsService<ISupervisionPrilanixApi9>()
            .GetEvents(RequestedAccountRelation.Self, null)
            .FirstOrDefault();

        // Warnings is set by any event of Minor or higher priority or any partially successful
        // account summary, and Errors by Major or higher. Scheduled is true when any running
        // session is a scheduled backup.
        return new CoreStateOverview
        {
            Operation = GetOperationState(sessionsInformation),
            Scheduled = sessionsInformation.Any(i => i.Type == TransferSessionType.ScheduledBackup),
            Warnings = events.Events.Any(i => i.Priority >= PriorityLevel.Minor || i.OperationSummary?.Account.IsPartiallyOK == true),
            Errors = events.Events.Any(i => i.Priority >= PriorityLevel.Major),
            LastBackupStartTime = events.LastBackupStartTime,
            CanOpenConsole = AccessControlConfiguration.CanAccessUI,
            CanBackupNow = AccessControlConfiguration.CanAccessBackupNow,
            ShowNotification = GetAgentConfiguration().ShowNotification,
        };
    }

    #endregion Core state

    #region Log configuration

    ConfigurationLog IAgentCoreApi9.GetLogConfiguration()
        => new ConfigurationLog
        {
            LogEnabled = GetAgentConfiguration().LogFileEnabled,
            IsLogEnabledReadonly = !GetAgentConfiguration().GetLogFileEnabled().Source.IsWritable,
        };

    void IAgentCoreApi9.SetLogConfiguration(ConfigurationLog value)
    {
        // The write is silently ignored when the source is read-only, matching the
        // IsLogEnabledReadonly flag that GetLogConfiguration reports.
        if (!GetAgentConfiguration().GetLogFileEnabled().Source.IsWritable)
            return;

        GetAgentConfiguration().LogFileEnabled = value.LogEnabled;
    }

    #endregion Log configuration

    #region Update

    /// <summary>
    /// Duplicates are grouped by version and the first is kept, in channel enumeration order. If
    /// two channels offer the same version, the earlier channel wins.
    /// </summary>
    RemoteVersion[] IAgentCoreApi9.GetAvailableRemoteVersions()
        => EnumerateRemoteVersions()
            .GroupBy(i => i.Version).Select(i => i.First())
            .ToArray();

    private IEnumerable<RemoteVersion> EnumerateRemoteVersions()
    {
        var download = Download.Create(ChannelProduct.Backup, NetworkConfiguration, BrandingConfiguration);
        var versions = new List<RemoteVersion>();
        // Each channel is tried separately. A channel with no published version raises
        // FileSystem9EntryNotFoundException and is skipped, as are versions that CanUpdate
        // rejects. Other exceptions propagate and end the enumeration.
        foreach (var channel in EnumUtility.EnumerateValues<ChannelBuild>())
        {
            try
            {
                var version = download.ForChannel(channel).ProductVersion;
                if (!Download.CanUpdate(version))
                    continue;
                versions.Add(new RemoteVersion { Version = version, Channel = channel });
            }
            catch (FileSystem9EntryNotFoundException)
            {
                // not found
            }
        }

        return versions;
    }

    void IAgentCoreApi9.StartInstallVersion(System.Version version)
    {
        var updateStartInfo = Download.Create(ChannelProduct.Backup, NetworkConfiguration, BrandingConfiguration)
            .ForVersion(version).StartUpdate();
        // StartUpdate can return null, in which case nothing runs. Otherwise the update is
        // started, and MustWait decides whether to wait for it.
        updateStartInfo?.Run(updateStartInfo.MustWait);
    }

    #endregion Update

    void IAgentCoreApi9.SendServiceExit()
    {
        // The service-stop event is sent as a one-item batch through the server's data service,
        // using the configured core account.
        var log = CoreEvent9.ServiceStopService.GetLog9Entry();
        using var serverApi = PrilanixApi9Client.Create(GetAgentConfiguration().CoreAccount!,
            GetAgentConfiguration().CoreAccountServerNodes, PrilanixClientParameters, null, false);
        serverApi.AsService<IDataPrilanixApi9>().WriteData(log.ToSingleton(), null);
    }

    void IAgentCoreApi9.ReloadConfiguration()
        => GetAgentConfiguration().Reload(false);

    DateTimeOffset IAgentCoreApi9.GetLocalTime() => GalrozaOne.Time.Now.DateTimeOffset;

    // begin-snippet: AgentCoreApi9_GetTargets
    /// <summary>
    /// Gets targets
    /// </summary>
    /// <param name="includeNonExisting">if set to <c>true</c> [include not existent file systems].</param>
    /// <param name="purpose">The purpose.</param>
    TargetUnit[] IAgentCoreApi9.GetTargets(bool includeNonExisting, TargetUnitPurpose purpose)
        => BuildTargetUnits(includeNonExisting, purpose);
    // end-snippet
}

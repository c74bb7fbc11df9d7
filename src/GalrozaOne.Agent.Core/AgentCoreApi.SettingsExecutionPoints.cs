/*
 * Applies settings changes that arrive through the agent core API and answers a few queries about
 * the agent, its volumes and its files. Most setters first check that the setting's source is
 * writable and assign only then, so a value held by a read-only source stays as it is and the
 * incoming value is dropped. Per-backup-set methods resolve their configuration through
 * GetAgentConfigurationFor(backupSetName), while the others use GetAgentConfiguration(). The
 * explicit IAgentCoreApi9 members at the end forward to these execution points and rename their
 * arguments on the way.
 */
using File = GalrozaOne.Backup.Api.Data.File;
using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Backup.Api;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup9.State;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Remoting.CoreApi;
using GalrozaOne.Information;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Component;
using GalrozaOne.Log;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Reflection;
using GalrozaOne.Security.User;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Utility;

internal sealed partial class AgentCoreApi : CoreApi9, IAgentCoreApi9, ICoreApi9, IAgentCoreVersionApi9
{
    [ExecutionPoint]
    private void SetPathFilters(EntryPath path, Filters filters, string backupSetName)
    {
        // All filters on this node are removed first, so the call replaces the path's rules
        // instead of adding to them.
        var agentConfiguration = GetAgentConfigurationFor(backupSetName);
        agentConfiguration.Filters.Remove(f => f.Node == path);
        // Despite its name, anyInclusion becomes true once any rule is added, exclusion or
        // inclusion, and it decides whether the None marker below is needed.
        var anyInclusion = false;
        if (filters.Exclusion != null)
        {
            foreach (var excludeRule in filters.Exclusion)
            {
                agentConfiguration.Filters.Add(new(path, excludeRule, ConfigurationNodeFilterType.Exclude));
                anyInclusion = true;
            }
        }

        if (filters.Inclusion != null)
        {
            foreach (var includeRule in filters.Inclusion)
            {
                agentConfiguration.Filters.Add(new(path, includeRule, ConfigurationNodeFilterType.Include));
                anyInclusion = true;
            }
        }

        // Clear is added after the rules it sits beside. When the call brings no rules and
        // HasMatchingFilter(path) holds, a None marker is added instead, so the emptied
        // path still has an entry of its own.
        if (filters.Clear)
            agentConfiguration.Filters.Add(new(path, null, ConfigurationNodeFilterType.Clear));
        else if (!anyInclusion && HasMatchingFilter(path))
            agentConfiguration.Filters.Add(new(path, null, ConfigurationNodeFilterType.None));
        // Runs whichever branch was taken, including a call that adds nothing but the removal of
        // the old filters.
        RemoveLoader(backupSetName);
    }

    [ExecutionPoint]
    private void SetPresentationPreferences(PresentationPreferences presentationPreferences)
    {
        // Each preference is guarded on its own, so one read-only source does not stop the others
        // from being written.
        if (PresentationConfiguration.GetLanguage().Source.IsWritable)
            PresentationConfiguration.Language = presentationPreferences.CultureName;
        if (PresentationConfiguration.GetDisplayBinaryPrefixes().Source.IsWritable)
            PresentationConfiguration.DisplayBinaryPrefixes = presentationPreferences.DisplayBinaryPrefixes;
        if (PresentationConfiguration.GetDisplayUtcTimes().Source.IsWritable)
            PresentationConfiguration.DisplayUtcTimes = presentationPreferences.DisplayUtcTimes;
    }

    [ExecutionPoint]
    private void SetRetentionSteps(EntryPath path, RetentionStep[] stepsOrNullable, string backupSetName)
    {
        // The explicit interface member passes its nullable editSet in as backupSetName.
        var agentConfiguration = GetAgentConfigurationFor(backupSetName);
        // The rules are read as a new set, changed, and written back as a whole.
        var retention = agentConfiguration.Retention;
        // A null array removes the path's key entirely. An empty array keeps the key with a single
        // null rule. For example, [a, b] gives two entries, [] gives one null entry, and null
        // gives none.
        if (stepsOrNullable == null)
        {
            retention.RemoveKey(path);
            agentConfiguration.Retention = retention;
            return;
        }
        // The path's old rules are cleared before the new steps are added, so the steps replace
        // the old rules rather than merging with them.
        retention[path].Clear();
        foreach (var step in stepsOrNullable)
            retention.Add(new(path, ToRetentionRule(step)));
        if (stepsOrNullable.Length == 0)
            retention.Add(new(path, null));
        // Assigning the set back is needed on both branches for the change to reach the
        // configuration.
        agentConfiguration.Retention = retention;
    }

    [ExecutionPoint]
    private void ApplyEntryBackupStates(EntryPath path, string[] included, string[] excluded, string backupSetName)
    {
        var agentConfiguration = GetAgentConfigurationFor(backupSetName);
        // The root state is built from the set's root configuration and compares paths with the
        // local comparer.
        var rootState = EntryRawBackupState.Root(GetRootConfiguration(agentConfiguration), EntryPathComparer.Local);
        // When ApplyEntrySelections returns true, the method stops early and no selection size
        // load is started for the set.
        if (ApplyEntrySelections(path, included, excluded, rootState, agentConfiguration))
            return;
        StartSelectionSizeLoad(backupSetName);
    }

    [ExecutionPoint]
    private void SetSelectionSetCommands(string action, SelectionSetOptions selectionSetOptions)
    {
        // Here action is the selection-set ID, per the interface member below. Each event's
        // command is set or removed under that key, using what ToSelectionSetCommand returns for
        // the event.
        if (GetAgentConfiguration().GetBackupStartCommand().Source.IsWritable)
            GetAgentConfiguration().BackupStartCommand.SetOrRemove(action, ToSelectionSetCommand(action, selectionSetOptions.BackupStartEvent));
        if (GetAgentConfiguration().GetBackupEndCommand().Source.IsWritable)
            GetAgentConfiguration().BackupEndCommand.SetOrRemove(action, ToSelectionSetCommand(action, selectionSetOptions.BackupEndEvent));
        if (GetAgentConfiguration().GetBackupFileErrorCommand().Source.IsWritable)
            GetAgentConfiguration().BackupFileErrorCommand.SetOrRemove(action, ToSelectionSetCommand(action, selectionSetOptions.BackupFileErrorEvent));

        // The check flag is stored per selection set, replacing any earlier entry under the same
        // key.
        if (GetAgentConfiguration().GetSmartRestoreCheckEnabled().Source.IsWritable)
            GetAgentConfiguration().SmartRestoreCheckEnabled[action] = new(action, selectionSetOptions.SRC);
    }

    [ExecutionPoint]
    private void SetSmartRestoreCheck(SRCSettings src)
    {
        if (GetAgentConfiguration().GetSmartRestoreCheckFindValidNeighborVersions().Source.IsWritable)
            GetAgentConfiguration().SmartRestoreCheckFindValidNeighborVersions = src.FindValidNeighborVersions;
        if (GetAgentConfiguration().GetSmartRestoreCheckLatestOnly().Source.IsWritable)
            GetAgentConfiguration().SmartRestoreCheckLatestOnly = src.CheckOnlyLatestVersion;
    }

    [ExecutionPoint]
    public void SetSupervisionReportConfiguration(PermissionedSupervisionReportConfiguration reportConfiguration)
    {
        // EmailSupervisionReports is also written by SetEmailConfiguration, so whichever call runs
        // last sets its value.
        if (GetReportConfiguration().GetEmailSupervisionReports().Source.IsWritable)
            GetReportConfiguration().EmailSupervisionReports = reportConfiguration.Send;
        if (GetReportConfiguration().GetEmailSupervisionReportsTo().Source.IsWritable)
            GetReportConfiguration().EmailSupervisionReportsTo.SetRange(reportConfiguration.EmailTo);
        if (GetReportConfiguration().GetSupervisionReportsDays().Source.IsWritable)
            GetReportConfiguration().SupervisionReportsDays.SetRange(reportConfiguration.DaysOfWeek);
        if (GetReportConfiguration().GetSupervisionReportsHourOfDay().Source.IsWritable)
            GetReportConfiguration().SupervisionReportsHourOfDay = reportConfiguration.HourOfDay;
        // The time zone has no writability check. Only a null value leaves it unchanged.
        if (reportConfiguration.TimeZoneInfo != null)
            PresentationConfiguration.TimeZoneInfo = reportConfiguration.TimeZoneInfo;
        // The brand name is assigned only when its source is writable and the incoming name is not
        // null.
        if (AccountConfiguration.GetAgentBrandName().Source.IsWritable)
            if (reportConfiguration.BrandName != null)
                AccountConfiguration.AgentBrandName = reportConfiguration.BrandName;
    }

    [ExecutionPoint]
    private void SetEmailConfiguration(ConfigurationEmail configurationEmail)
    {
        if (GetReportConfiguration().GetEmailTransferReportsTo().Source.IsWritable)
            GetReportConfiguration().EmailTransferReportsTo.SetRange(configurationEmail.EmailTo);
        if (GetReportConfiguration().GetEmailTransferReports().Source.IsWritable)
            GetReportConfiguration().EmailTransferReports = configurationEmail.SendSessionReport;
        if (GetReportConfiguration().GetEmailOnlyOnError().Source.IsWritable)
            GetReportConfiguration().EmailOnlyOnError = configurationEmail.SendSessionReportOnErrorOnly;
        if (GetReportConfiguration().GetJoinBackupDetailsReport().Source.IsWritable)
            GetReportConfiguration().JoinBackupDetailsReport = configurationEmail.JoinBackupDetailedReport;
        // Both the writability check and the write use CoreAccount. A null or empty password is
        // stored as null, and any other password is converted to a SecureString first.
        if (GetReportConfiguration().GetAttachmentsPassword(CoreAccount).Source.IsWritable)
            GetReportConfiguration().SetAttachmentsPassword(
                string.IsNullOrEmpty(configurationEmail.BackupDetailedReportPassword) ? null :
                    configurationEmail.BackupDetailedReportPassword.ToSecureString(),
                CoreAccount);
        if (GetReportConfiguration().GetEmailSupervisionReports().Source.IsWritable)
            GetReportConfiguration().EmailSupervisionReports = configurationEmail.SendAdministrativeReport;
    }

    [ExecutionPoint]
    private void ChangeAuthenticationKey(AuthenticationKey authenticationKey)
    {
        // The server password is changed using the old and the new key before the new key is
        // stored. If ChangeServerPassword throws, the stored key stays the old one.
        var previousAuthenticationKey = GetAgentConfiguration().AuthenticationKey;
        ChangeServerPassword(previousAuthenticationKey, authenticationKey);
        GetAgentConfiguration().AuthenticationKey = authenticationKey;
    }

    [ExecutionPoint]
    private void ConfigureAccount(AccountName accountName, AuthenticationKey authenticationKey, string accountProxy, string outboundCertificate)
    {
        // The account can be configured only once. A second call throws InvalidOperationException
        // before any value changes.
        if (GetAgentConfiguration().IsAccountConfigured)
            throw new InvalidOperationException();
        GetAgentConfiguration().UnconfirmedAccount = accountName;
        GetAgentConfiguration().AuthenticationKey = authenticationKey;
        GetAgentConfiguration().LiteralProxy = accountProxy;
    }

    [ExecutionPoint]
    private void RemoveBackupTarget(string name)
    {
        GetAgentConfiguration().BackupTargets.Remove(name);
    }

    [ExecutionPoint]
    private AgentInformation CollectAgentInformation()
    {
        // AntiViruses is null when GetAntiviruses returns null, because of the null-conditional
        // call.
        var agentInformation = new AgentInformation
        {
            IsElevated = UserProfile.IsElevated,
            AntiViruses = OSInformation.GetAntiviruses()?.List(),
            CanShutdown = AccessControlConfiguration.CanShutdown,
        };
        return agentInformation;
    }

    [ExecutionPoint]
    private IReadOnlyList<StorageUnit> GetStorageUnits(bool? enableRemote)
        => storageUnitsCache.Get(enableRemote ?? true, GetStorageUnitsList);

    [ExecutionPoint]
    private EntryPath[] ListComponentFiles(EntryPath path)
    {
        // If the file system offers no component service, or that service returns no list, the
        // result is an empty array, never null.
        var fileComponentSystem = CreateUnifiedFileSystem(GetAgentConfiguration()).AsService<IFileComponentSystem9>();
        return fileComponentSystem?.GetComponentFiles(path)?.ToArray() ?? Array.Empty<EntryPath>();
    }

    [ExecutionPoint]
    private RetentionStep[] GetRetentionSteps()
    {
        // The configuration is built over a stack with no sources, so the steps come only from
        // what AgentConfiguration yields without sources, not from any stored settings.
        var agentConfiguration = new AgentConfiguration(ConfigurationStack.FromSources(Array.Empty<IConfigurationSource>()));

        return agentConfiguration.Retention.Values.Select(r => ToRetentionStep(r.Value!)).ToArray();
    }

    [ExecutionPoint]
    private string GetVolumeEncryptionKey(string volume)
        => GetDiskEncryptionKey(VolumeID.FromFullVolumeID(volume), GetUnifiedFileSystem());

    [ExecutionPoint]
    private File GetFile(EntryPath path, GetFileFlags flags, string backupSetName, string version)
    {
        Log9.WriteLowDebug("Entering Core.GetFile");

        var agentConfiguration = GetAgentConfigurationFor(backupSetName);
        var fileSystem = CreateUnifiedFileSystem(agentConfiguration);
        // The file is resolved against a file system created for the chosen backup set's
        // configuration, at the requested version.
        return ResolveLocalFile(path, fileSystem, flags, agentConfiguration, version, null);
    }

    [ExecutionPoint]
    private PrilanixServerConnectionStatus GetOnlineStorageStatus(string publicKey)
        => StorageUnitProvider.GetOnlineStorageConnectionStatus(publicKey, true);

    [ExecutionPoint]
    private bool IsUserElevated()
        => UserProfile.IsElevated;

    [ExecutionPoint]
    private bool IsVolumeLocked(string volume)
        => IsDiskLocked(VolumeID.FromFullVolumeID(volume), GetUnifiedFileSystem());

    [ExecutionPoint]
    private void SetFollowSymlinks2(EntryPath path, bool? followOrNull, string backupSetName)
    {
        var agentConfiguration = GetAgentConfigurationFor(backupSetName);
        // A value stores the path's own follow setting. Null removes that entry instead of storing
        // false.
        if (followOrNull != null)
            agentConfiguration.FollowSymlinks[path] = new(path, followOrNull.Value);
        else
            agentConfiguration.FollowSymlinks.Remove(path);
    }

    // The API members whose work the execution points above do
    void IAgentCoreApi9.SetPresentationConfiguration(PresentationPreferences presentationPreferences) => SetPresentationPreferences(presentationPreferences);
    /// <summary>
    /// The execution point runs under a different name than the interface member it serves.
    /// </summary>
    void IAgentCoreApi9.SetTransferReportConfiguration(ConfigurationEmail configurationEmail) => SetEmailConfiguration(configurationEmail);
    void IAgentCoreApi9.SetSmartRestoreCheckSettings(SRCSettings srcSettings) => SetSmartRestoreCheck(srcSettings);
    /// <summary>
    /// The selection-set ID is passed on as the action key under which each command and flag is
    /// stored.
    /// </summary>
    void IAgentCoreApi9.SetSelectionSetOptions(string selectionSetID, SelectionSetOptions selectionSetOptions) => SetSelectionSetCommands(selectionSetID, selectionSetOptions);
    /// <summary>
    /// The include and exclude sets become the included and excluded arrays, and editSet becomes
    /// backupSetName.
    /// </summary>
    void IAgentCoreApi9.SetSelection(EntryPath path, string[]? includeSelectionSets, string[]? excludeSelectionSets, string? editSet) => ApplyEntryBackupStates(path, includeSelectionSets, excludeSelectionSets, editSet);
    void IAgentCoreApi9.SetFilters(EntryPath path, Filters filters, string? editSet) => SetPathFilters(path, filters, editSet);
    /// <summary>
    /// A null retentionSteps array removes the path's retention, while an empty array keeps the key
    /// with a null rule.
    /// </summary>
    void IAgentCoreApi9.SetRetention(EntryPath path, RetentionStep[] retentionSteps, string? editSet) => SetRetentionSteps(path, retentionSteps, editSet);
}

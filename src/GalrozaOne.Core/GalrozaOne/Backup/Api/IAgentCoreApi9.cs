using GalrozaOne.Annotations;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Update;
using GalrozaOne.IO.FS9;
using GalrozaOne.Information;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Security;
using GalrozaOne.Security.Secret;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.MrAdvice.Annotation;
using System.Collections.Immutable;
using System.ComponentModel;
using ProductInformation = GalrozaOne.Backup.Api.Objects.ProductInformation;

namespace GalrozaOne.Backup.Api;

/// <summary>
/// Agent entry point, Client-side for CORE 9 (console, gui, etc.).
/// </summary>
[DynamicHandle]
[ApiEntitlement("BackupAgent")]
public interface IAgentCoreApi9 : ICoreApi9, IAgentCoreVersionApi9
{
    // account

    /// <summary>
    /// Determines if the agent is configured
    /// </summary>
    /// <returns></returns>
    [WebGet(UriTemplate = "/c9/account/configured")]
    [Description("Indicates if the agent is configured")]
    [HideFromDocumentation]
    [WebAuthentication(RequiresAuthentication = false)]
    bool IsAccountConfigured();

    /// <summary>
    /// Configures the agent with the specified account.
    /// </summary>
    /// <param name="accountName">Name of the account.</param>
    /// <param name="password">The password.</param>
    /// <param name="literalProxy"></param>
    /// <param name="brandName"></param>
    [WebInvoke(Method = "POST", UriTemplate = "/c9/account/configure/{accountName}?proxy={literalProxy}&brand={brandName}")]
    [Description("Configures account for agent")]
    [HideFromDocumentation]
    [WebAuthentication(RequiresAuthentication = false)]
    void ConfigureAccount(AccountName accountName, InSecret<string> password, string? literalProxy = null, string? brandName = null);

    /// <summary>
    /// Configures the agent with the specified account.
    /// </summary>
    /// <param name="accountName">Name of the account.</param>
    /// <param name="password">The subscription account password</param>
    /// <param name="literalProxy"></param>
    /// <param name="brandName"></param>
    [WebInvoke(Method = "POST", UriTemplate = "/c9/account/auth/{accountName}?proxy={literalProxy}&brand={brandName}")]
    [Description("Configures account for agent")]
    [HideFromDocumentation]
    [WebAuthentication(RequiresAuthentication = false)]
    [ApiLevel(MinimumVersion = "10.7")]
    void ConfigureAccountAuth(AccountName accountName, InSecret<AuthenticationKey> password, string? literalProxy = null, string? brandName = null);

    /// <summary>
    /// Revokes current account's configuration.
    /// </summary>
    [WebInvoke(Method = "DELETE", UriTemplate = "/c9/account/configure")]
    [Description("Removes agent configuration. Use with caution ⚡")]
    [ApiLevel(MinimumVersion = "10.8")]
    void DeconfigureAccount();

    /// <summary>
    /// Changes password.
    /// </summary>
    /// <param name="secretNewPassword">The password.</param>
    [WebInvoke(Method = "POST", UriTemplate = "/c9/account/password")]
    [Description("Sets new password")]
    [HideFromDocumentation]
    void ChangePassword(InSecret<string> secretNewPassword);

    /// <summary>
    /// Changes account auth key.
    /// </summary>
    /// <param name="secretNewPassword">The new account key.</param>
    [WebInvoke(Method = "POST", UriTemplate = "/c9/account/auth-key")]
    [ApiLevel(MinimumVersion = "10.7")]
    [HideFromDocumentation]
    [Description("Sets new password")]
    void ChangeAccountAuthKey(InSecret<AuthenticationKey> secretNewPassword);

    // backup (client side)

    /// <summary>
    /// Starts console-driven backup.
    /// </summary>
    /// <param name="selectionSetIDs">The selection sets identifier.</param>
    /// <param name="isScheduled">if set to <c>true</c> [is scheduled].</param>
    /// <param name="useSnapshot">if set to <c>true</c> [use snapshot].</param>
    /// <param name="callerPid">The callers process identifier.</param>
    /// <param name="physicalTargetPath">The physical target path.</param>
    /// <param name="targets">What backup target should be used by the session</param>
    /// <param name="bandwidthLimit">Bandwidth limit for backups, in bytes/second</param>
    /// <param name="randomDelayMn">Maximum number of minutes to wait even when start time has been reached.</param>
    /// <param name="unplugVolume">Of set to true, any used physical volume will be unmounted after the backup</param>
    /// <param name="relockVolume">Of set to true, any used physical volume will be locked again after the replication</param>
    /// <param name="ignoreSecurity">Security cannot be saved to NAS, yet this option provides a sort of workaround</param>
    /// <param name="physicalTargetVolume">The physical target volume path</param>
    /// <returns>
    /// Backup Session ID
    /// </returns>
    [WebInvoke(Method = "POST", UriTemplate = "/c9/session/backups?selection-sets={selectionSetIDs}&is-scheduled={isScheduled}&use-snapshot={useSnapshot}&caller-pid={callerPid}&physical-target-path={physicalTargetPath}&physical-target-volume={physicalTargetVolume}&targets={targets}&bandwidth-limit={bandwidthLimit}&random-delay-mn={randomDelayMn}&unmount-volume={unplugVolume}&relock-volume={relockVolume}&ignore-security={ignoreSecurity}")]
    [WebAuthentication(AllowLocalAnonymous = true)]
    [Description("Starts a backup session")]
    [return: Description("Backup SessionID")]
    string[] StartBackups(
        [Description("The selection sets to be saved, in save order")] string[]? selectionSetIDs = null,
        [Description("Tells if the backup is scheduled or manual")] bool isScheduled = false,
        [Description("Use volume snapshot (perform hot backup)")] bool useSnapshot = true,
        [Description("Processed id from the calling app. If the calling app ends, the backup will stop")] int? callerPid = null,
        [Description("Sets the backup target")] BackupTargetsLegacy targets = BackupTargetsLegacy.Online,
        [Description("Local path to save on first backup (null for online backup)")] EntryPath? physicalTargetPath = null,
        [Description("Local path to save on local replication (null for online backup)")] string? physicalTargetVolume = null,
        [Description("Bandwidth limit, in bytes/second")] int? bandwidthLimit = null,
        [Description("Random delay before start, in minutes")] int? randomDelayMn = null, [Description("Indicates whether the volume must be unplugged after backup")] bool unplugVolume = false, [Description("Indicates whether the volume must be locked (if protected by bitlocker) after the backup")] bool relockVolume = false, [Description("Does not save security (used when local replication target is a Unix NAS)")] bool? ignoreSecurity = null);

    /// <summary>
    /// Starts console-driven backup.
    /// </summary>
    /// <param name="selectionSetIDs">The selection sets identifier.</param>
    /// <param name="isScheduled">if set to <c>true</c> [is scheduled].</param>
    /// <param name="useSnapshot">if set to <c>true</c> [use snapshot].</param>
    /// <param name="callerPid">The callers process identifier.</param>
    /// <param name="targets">What backup target should be used by the session</param>
    /// <returns>Backup Session ID</returns>
    [WebInvoke(Method = "POST", UriTemplate = "/c9/session/backups-targets-selection?selection-sets={selectionSetIDs}&is-scheduled={isScheduled}&use-snapshot={useSnapshot}&caller-pid={callerPid}&targets={targets}")]
    string[] StartBackupsTargetsSelection(string[] selectionSetIDs, string[] targets, bool isScheduled = false, bool useSnapshot = true, int? callerPid = null);

    /// <summary>
    /// Starts console-driven backup.
    /// </summary>
    /// <param name="selectionSetIDs">The selection sets identifier.</param>
    /// <param name="targets">What backup target should be used by the session</param>
    /// <param name="scheduleStart">The time the backup must start</param>
    /// <param name="scheduleEnd">The deadline for the backup</param>
    /// <param name="useSnapshot">if set to <c>true</c> [use snapshot].</param>
    /// <param name="shutdown">If set, will shutdown machine at the end of the backup</param>
    /// <param name="integrationBackup"></param>
    /// <param name="callerPid">The callers process identifier.</param>
    /// <returns>Backup Session ID</returns>
    [WebInvoke(Method = "POST", UriTemplate = "/c9/session/backups/2?selection-sets={selectionSetIDs}&targets={targets}&schedule-start={scheduleStart}&schedule-end={scheduleEnd}&use-snapshot={useSnapshot}&shutdown={shutdown}&integration-backup={integrationBackup}&caller-pid={callerPid}")]
    [ApiLevel(MinimumVersion = "10.11")]
    ImmutableArray<string> StartBackups2(string[] selectionSetIDs, string[] targets, DateTime? scheduleStart = null, DateTime? scheduleEnd = null, bool useSnapshot = true, bool shutdown = false, bool integrationBackup = false, int? callerPid = null);

    /// <summary>
    /// Gets the backup-able storage units (volumes).
    /// </summary>
    /// <param name="onlyFirstDiskBackup">if set to <c>true</c>, the volumes must be backup target only on first storage</param>
    /// <returns>The storage units</returns>
    [WebGet(UriTemplate = "/c9/storage/backup?first-disk-backup={onlyFirstDiskBackup}")]
    IReadOnlyList<StorageUnit> GetBackupStorageUnits(bool? onlyFirstDiskBackup);

    /// <summary>
    /// Gets the disk encryption key, if any.
    /// </summary>
    [WebGet(UriTemplate = "/c9/storage/disk-encryption-key?volume-id={volumeId}")]
    string? GetDiskEncryptionKey(string volumeId);

    /// <summary>
    /// Tells if a disk is locked, or does'nt support lock at all
    /// </summary>
    /// <param name="volumeId">Volume ID</param>
    /// <returns>If the disk is locked</returns>
    [WebGet(UriTemplate = "/c9/storage/is-disk-locked?volume-id={volumeId}")]
    bool IsDiskLocked(string volumeId);

    /// <summary>
    /// Tells if replication to disk is possible (requires administrator privileges)
    /// </summary>
    /// <returns>A value indicating whether local replication can take place</returns>
    [WebGet(UriTemplate = "/c9/storage/can-physical-replication")]
    bool CanLocalReplication();

    /// <summary>
    /// Retrieves file versions available in provided local target path
    /// </summary>
    /// <param name="path">The server</param>
    /// <param name="editSet">The edit set</param>
    /// <returns>
    /// the list of file versions, from the oldest to the most recent.
    /// </returns>
    [WebGet(UriTemplate = "/c9/file/local/{path}/versions?edit-set={editSet}")]
    FileVersionDetails[] GetLocalFileVersions(EntryPath path, string? editSet = null);

    // information

    /// <summary>
    /// Gets the product information.
    /// </summary>
    /// <returns>The product information.</returns>
    [WebGet(UriTemplate = "/c9/information/product")]
    [WebAuthentication(AllowLocalAnonymous = true)]
    [Description("Returns product information")]
    [WebCache(NeverExpires = true)]
    [return: Description("Product information")]
    ProductInformation GetProductInformation();

    /// <summary>
    /// Gets the system information.
    /// </summary>
    /// <returns>The system information.</returns>
    [WebInvoke(UriTemplate = "/c9/information/system")]
    [WebCache(DurationH = 1d)]
    SystemInformation GetSystemInformation();

    /// <summary>
    /// Gets the agent-specific system information
    /// </summary>
    /// <returns>The agent information.</returns>
    [ApiLevel(MinimumVersion = "9.1")]
    [WebInvoke(UriTemplate = "/c9/information/agent")]
    [WebCache(DurationH = 1d)]
    AgentInformation GetAgentInformation();

    /// <summary>
    /// Is the service started as elevated (UAC-elevated or root)?
    /// </summary>
    /// <returns></returns>
    [ApiLevel(MinimumVersion = "9.6")]
    [WebInvoke(UriTemplate = "/c9/information/agent/elevated")]
    [WebAuthentication(RequiresAuthentication = false)]
    [HideFromDocumentation]
    bool IsAgentElevated();

    /// <summary>
    /// Gets the http host name.
    /// </summary>
    [WebInvoke(UriTemplate = "/c9/information/host-name")]
    [WebCache(DurationH = 1d)]
    string GetHostName();

    /// <summary>
    /// Adds a favorite Prilanix server.
    /// </summary>
    /// <param name="server">The server to add to favorites.</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/favorites/{server}")]
    [Description("Marks the server as favorite (it will be shown whether it is discovered or not)")]
    void AddFavorite(EntryPath server);

    /// <summary>
    /// Removes a favorite Prilanix server.
    /// </summary>
    /// <param name="server">The server to remove from favorites.</param>
    [WebInvoke(Method = "DELETE", UriTemplate = "/c9/favorites/{server}")]
    [Description("Remove the favorite server (it will be shown only if discovered by file system)")]
    void RemoveFavorite(EntryPath server);

    /// <summary>
    /// Adds a local replication target.
    /// </summary>
    /// <param name="path">Path of the local replication target</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/storage/local-copy/{path}")]
    void AddLocalReplicationTarget(EntryPath path);

    /// <summary>
    /// Removes a local replication target.
    /// </summary>
    /// <param name="path">Path of the local replication target</param>
    [WebInvoke(Method = "DELETE", UriTemplate = "/c9/storage/local-copy/{path}")]
    void RemoveLocalReplicationTarget(EntryPath path);

    /// <summary>
    /// Gets the NetworkCredential
    /// </summary>
    /// <param name="server">The server</param>
    [WebInvoke(Method = "GET", UriTemplate = "/c9/file/local/{server}/credential")]
    [HideFromDocumentation]
    InSecret<SerializableNetworkCredential>? GetCredential(EntryPath server);

    /// <summary>
    /// Sets the NetworkCredential
    /// </summary>
    /// <param name="server">The server</param>
    /// <param name="secretCredential">The user</param>
    /// <param name="editSet">The edit set</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/file/local/{server}/credential?edit-set={editSet}")]
    [HideFromDocumentation]
    void SetCredential(EntryPath server, InSecret<SerializableNetworkCredential> secretCredential, string? editSet = null);

    /// <summary>
    /// Deletes the credential at given node.
    /// </summary>
    /// <param name="server">The server</param>
    /// <param name="editSet">The edit set</param>
    [WebInvoke(Method = "DELETE", UriTemplate = "/c9/file/local/{server}/credential?edit-set={editSet}")]
    [Description("Deletes the credential at given node")]
    [HideFromDocumentation]
    void DeleteCredential(EntryPath server, string? editSet = null);

    /// <summary>
    /// Removes the target.
    /// </summary>
    /// <param name="node">The node.</param>
    [WebInvoke(Method = "DELETE", UriTemplate = "/c9/file/local/{node}")]
    [Description("Delete the node")]
    void RemoveNode(EntryPath node);

    /// <summary>
    /// Gets the presentation configuration
    /// </summary>
    /// <returns></returns>
    [WebGet(UriTemplate = "/c9/configuration/presentation")]
    [Description("Get presentation preferences")]
    PresentationPreferences GetPresentationConfiguration();

    /// <summary>
    /// Sets the presentation configuration
    /// </summary>
    /// <param name="presentationPreferences">Presentation preferences</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/configuration/presentation")]
    [Description("Get presentation preferences")]
    void SetPresentationConfiguration(PresentationPreferences presentationPreferences);

    /// <summary>
    /// Gets the proxy.
    /// </summary>
    /// <returns>The proxy</returns>
    [WebGet(UriTemplate = "/c9/configuration/proxy")]
    [Description("Gets the configured proxy")]
    ProxyDescription GetProxyConfiguration();

    /// <summary>
    /// Sets the proxy.
    /// </summary>
    /// <param name="proxyDescription">The proxy.</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/configuration/proxy")]
    [Description("Configures the proxy")]
    void SetProxyConfiguration(ProxyDescription proxyDescription);

    /// <summary>
    /// Gets the transfer report.
    /// </summary>
    /// <returns>The transfer report</returns>
    [WebGet(UriTemplate = "/c9/configuration/report/transfer")]
    [Description("Gets the configuration email")]
    ConfigurationEmail GetTransferReportConfiguration();

    /// <summary>
    /// Sets the email report.
    /// </summary>
    /// <param name="configurationEmail">The report configuration.</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/configuration/report/transfer")]
    [Description("Sets the configuration email")]
    void SetTransferReportConfiguration(ConfigurationEmail configurationEmail);

    /// <summary>
    /// Gets the supervision report.
    /// </summary>
    /// <returns>The supervision report</returns>
    [WebGet(UriTemplate = "/c9/configuration/report/supervision")]
    [Description("Gets the configuration email")]
    PermissionedSupervisionReportConfiguration GetSupervisionReportConfiguration();

    /// <summary>
    /// Sets the supervision report.
    /// </summary>
    /// <param name="permissionedSupervisionReportConfiguration">The report configuration.</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/configuration/report/supervision")]
    [Description("Sets the configuration email")]
    void SetSupervisionReportConfiguration(PermissionedSupervisionReportConfiguration permissionedSupervisionReportConfiguration);

    /// <summary>
    /// Gets CDP settings
    /// </summary>
    /// <returns>The CDP schedules settings (DelayS, QuietTime, ComeBackMn), or null if disabled</returns>
    [WebGet(UriTemplate = "/c9/configuration/cdp/settings")]
    CDPSettings? GetContinuousSchedulesSettings();

    /// <summary>
    /// Sets the CDP settings, and enables or disables it
    /// </summary>
    /// <param name="settings">The CDP schedules settings (DelayS, QuietTime, ComeBackMn), or null to disable</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/configuration/cdp/settings")]
    void SetContinuousSchedulesSettings(CDPSettings? settings);

    /// <summary>
    /// Sets the CDP schedules
    /// </summary>
    /// <param name="selectionSets">CDP selection sets</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/configuration/cdp")]
    void SetContinuousSchedules(CDPSelectionSet[] selectionSets);

    /// <summary>
    /// Gets the configured Smart Restore Check settings
    /// </summary>
    [WebGet(UriTemplate = "/c9/configuration/src")]
    SRCSettings GetSmartRestoreCheckSettings();

    /// <summary>
    /// Sets the Smart Restore Check settings.
    /// </summary>
    /// <param name="srcSettings">Smart Restore Check settings</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/configuration/src")]
    void SetSmartRestoreCheckSettings(SRCSettings srcSettings);

    /// <summary>
    /// Enables or disables Smart Restore Check on a selection set
    /// </summary>
    /// <param name="selectionSetID">The ID of the selection set that must be enabled or disabled for SRC</param>
    /// <param name="enabled">The value indicating whether SRC is enabled on the selection set</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/selection/set/{selectionSetID}/enabled")]
    void SetSmartRestoreCheckEnable(string selectionSetID, bool enabled);

    /// <summary>
    /// Sets the backup start script.
    /// </summary>
    /// <param name="selectionSetID">The selection set identifier.</param>
    /// <param name="script">The script.</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/selection/set/{selectionSetID}/script/start")]
    void SetSelectionSetBackupStartScript(string selectionSetID, CustomEvent script);

    /// <summary>
    /// Sets the backup end script.
    /// </summary>
    /// <param name="selectionSetID">The selection set identifier.</param>
    /// <param name="script">The script.</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/selection/set/{selectionSetID}/script/end")]
    void SetSelectionSetBackupEndScript(string selectionSetID, CustomEvent script);

    /// <summary>
    /// Sets the backup file error script.
    /// </summary>
    /// <param name="selectionSetID">The selection set identifier.</param>
    /// <param name="script">The script.</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/selection/set/{selectionSetID}/script/file-error")]
    void SetSelectionSetBackupFileErrorScript(string selectionSetID, CustomEvent script);

    /// <summary>
    /// Gets the other agents components files
    /// </summary>
    /// <param name="path">The path of the data previously saved by other agents</param>
    /// <returns>The files path</returns>
    [WebGet(UriTemplate = "/c9/file/local/{path}")]
    [ApiLevel(MinimumVersion = "9.9")]
    EntryPath[] GetComponentFiles(EntryPath path);

    /// <summary>
    /// Gets the selection sets, with meaningful information added related to current selection
    /// </summary>
    /// <returns>Selection sets</returns>
    [WebGet(UriTemplate = "/c9/selection/set")]
    ImmutableArray<UsedSelectionSet> GetSelectionSets();

    /// <summary>
    /// Gets the selection as stored in agent configuration (base), plus optional GUI changes (edit set)
    /// </summary>
    /// <returns>Selection information</returns>
    [WebGet(UriTemplate = "/c9/selection?edit-set={editSet}")]
    [ApiLevel(MinimumVersion = "9.3")]
    Data.File[] GetSelection(string? editSet = null);

    /// <summary>
    /// Gets the sizes for the selection as stored in agent configuration (base), plus optional GUI changes (edit set)
    /// </summary>
    /// <returns>Selection information</returns>
    [WebGet(UriTemplate = "/c9/selection/size?edit-set={editSet}")]
    [ApiLevel(MinimumVersion = "9.3")]
    SelectionSize[] GetSelectionSize(string? editSet = null);

    /// <summary>
    /// Sets (adds or updates) a selection set
    /// </summary>
    /// <param name="selectionSet">Selection set</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/selection/set")]
    void SetSelectionSet(SelectionSet selectionSet);

    /// <summary>
    /// Deletes a selection set
    /// </summary>
    /// <param name="selectionSetID">Selection set ID</param>
    [WebInvoke(Method = "DELETE", UriTemplate = "/c9/selection/set/{selectionSetID}")]
    void DeleteSelectionSet(string selectionSetID);

    /// <summary>
    /// Sets the selection set options.
    /// </summary>
    /// <param name="selectionSetID">Selection set ID</param>
    /// <param name="selectionSetOptions">Selection set options</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/selection/set/{selectionSetID}/options")]
    void SetSelectionSetOptions(string selectionSetID, SelectionSetOptions selectionSetOptions);

    /// <summary>
    /// Sets the selection
    /// </summary>
    /// <param name="path">Node to modify</param>
    /// <param name="includeSelectionSets">Selection set identifier to include, or null (default) to use default</param>
    /// <param name="excludeSelectionSets">Selection set identifier to exclude, or null (default) to use default</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/file/selection/{path}?include={includeSelectionSets}&exclude={excludeSelectionSets}&edit-set={editSet}")]
    void SetSelection(EntryPath path, string[]? includeSelectionSets = null, string[]? excludeSelectionSets = null, string? editSet = null);

    /// <summary>
    /// Sets multiple selections in one shot
    /// </summary>
    /// <param name="changes">Array of node changes</param>
    /// <param name="editSet">Edit set</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/file/selection/batch?edit-set={editSet}")]
    [ApiLevel(MinimumVersion = "2026.4.28.0")]
    void SetSelections(SelectionChange[] changes, string editSet);

    /// <summary>
    /// Sets the filters.
    /// </summary>
    /// <param name="path">Node to modify</param>
    /// <param name="filters">Filters</param>
    /// <param name="editSet">Edit set</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/configuration/filters/{path}?edit-set={editSet}")]
    void SetFilters(EntryPath path, Filters filters, string? editSet = null);

    /// <summary>
    /// Changes follow symlinks
    /// </summary>
    /// <param name="path">Node to modify</param>
    /// <param name="followSymlinks">New value</param>
    /// <param name="editSet">Edit set</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/configuration/follow-symlinks/{path}?edit-set={editSet}")]
    void SetFollowSymlinks(EntryPath path, bool? followSymlinks, string? editSet = null);

    /// <summary>
    /// Sets the use RCT.
    /// </summary>
    /// <param name="path">Node to modify</param>
    /// <param name="useRct">New value</param>
    /// <param name="editSet">Edit set</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/configuration/use-rct/{path}?edit-set={editSet}")]
    void SetUseRct(EntryPath path, bool? useRct, string? editSet = null);
    
    /// <summary>
    /// Sets the use Archive Bit.
    /// </summary>
    /// <param name="path">Node to modify</param>
    /// <param name="useArchiveBit">New value</param>
    /// <param name="editSet">Edit set</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/configuration/use-archive-bit/{path}?edit-set={editSet}")]
    void SetUseArchiveBit(EntryPath path, bool? useArchiveBit, string? editSet = null);

    /// <summary>
    /// Changes retention
    /// </summary>
    /// <param name="path">Node to modify</param>
    /// <param name="retentionSteps">Retention steps; set null to remove</param>
    /// <param name="editSet">Edit set</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/configuration/retention/{path}?edit-set={editSet}")]
    void SetRetention(EntryPath path, RetentionStep[] retentionSteps, string? editSet = null);

    /// <summary>
    /// Gets the agent-level default retention.
    /// </summary>
    [WebInvoke(UriTemplate = "/c9/configuration/default-retention")]
    [ApiLevel(MinimumVersion = "2026.4.9.0")]
    RetentionStep[]? GetDefaultRetention();

    /// <summary>
    /// Saves edit set
    /// </summary>
    /// <param name="editSet">Edit set</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/edit-set/{editSet}")]
    void SaveEdit(string editSet);

    /// <summary>
    /// Reverts edit set
    /// </summary>
    /// <param name="editSet">Edit set</param>
    [WebInvoke(Method = "DELETE", UriTemplate = "/c9/edit-set/{editSet}")]
    void RevertEdit(string editSet);

    /// <summary>
    /// Gets automatic schedule
    /// </summary>
    /// <returns>The automatic schedules</returns>
    [WebGet(UriTemplate = "/c9/configuration/schedules")]
    Schedules GetSchedules();

    /// <summary>
    /// Sets automatic schedule
    /// </summary>
    /// <param name="schedules">The automatic schedules</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/configuration/schedules")]
    void SetSchedules(Schedule[] schedules);

    /// <summary>
    /// Gets the network status.
    /// </summary>
    /// <returns>The network status</returns>
    [WebGet(UriTemplate = "/c9/information/network")]
    NetworkStatus GetNetworkStatus();

    /// <summary>
    /// Gets the core state.
    /// </summary>
    /// <param name="notifierID">The notifier id</param>
    /// <returns>The core state</returns>
    [WebGet(UriTemplate = "/c9/information/core/state?notifierID={notifierID}")]
    [WebAuthentication(AllowLocalAnonymous = true)]
    [WebCache(NeverExpires = true)]
    CoreStateOverview GetCoreState(string? notifierID = null);

    /// <summary>
    /// Tells whether log is enabled
    /// </summary>
    [WebGet(UriTemplate = "/c9/configuration/log")]
    [Description("Tells whether file logging is enabled")]
    ConfigurationLog GetLogConfiguration();

    /// <summary>
    /// Sets log option
    /// </summary>
    /// <param name="configurationLog">true to enable file logging, false to disable file logging</param>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/configuration/log")]
    [Description("Enables or disables file logging")]
    void SetLogConfiguration(ConfigurationLog configurationLog);

    /// <summary>
    /// Gets available remote agents versions
    /// </summary>
    /// <returns>The available remote agents</returns>
    [ApiLevel(MinimumVersion = "9.2")]
    [WebGet(UriTemplate = "/c9/agent/versions")]
    [Description("Gets available versions to be installed")]
    RemoteVersion[] GetAvailableRemoteVersions();

    /// <summary>
    /// Starts installing an agent version.
    /// </summary>
    /// <param name="version">The agent version.</param>
    [ApiLevel(MinimumVersion = "9.2")]
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/agent/version/{version}")]
    [Description("Starts new version setup")]
    void StartInstallVersion(Version version);

    /// <summary>
    /// Sends a service exited message.
    /// </summary>
    [ApiLevel(MinimumVersion = "9.4")]
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/agent/log/exit")]
    [WebAuthentication(AllowLocalAnonymous = true)]
    void SendServiceExit();

    /// <summary>
    /// Reload agent configuration
    /// </summary>
    [ApiLevel(MinimumVersion = "2026.3.19.0")]
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/configuration/reload")]
    [Description("Reload agent configuration")]
    void ReloadConfiguration();

    /// <summary>
    /// Returns the local time, including timezone.
    /// </summary>
    [ApiLevel(MinimumVersion = "10.3")]
    [WebGet(UriTemplate = "/c9/agent/time")]
    DateTimeOffset GetLocalTime();

    /// <summary>
    /// Gets the targets (destinations) of the agent.
    /// </summary>
    /// <param name="unique">Filters duplicate (per provider ID) targets</param>
    /// <param name="purpose">Filter targets by purpose</param>
    /// <returns>Target units</returns>
    [WebGet(UriTemplate = "/c9/configuration/targets?unique={unique}&purpose={purpose}")]
    [Description("Get targets")]
    [ApiLevel(MinimumVersion = "10.10")]
    TargetUnit[] GetTargets(bool unique = true, TargetUnitPurpose purpose = TargetUnitPurpose.ScheduledBackup);

    /// <summary>
    /// Updates target, or sets a new target.
    /// </summary>
    /// <param name="targetUnit">Target to update; key determines whether it is an update or an insert</param>
    /// <returns>Updated target (to properly retrieve key when inserted)</returns>
    [WebInvoke(Method = "PUT", UriTemplate = "/c9/configuration/target")]
    [Description("Update target")]
    TargetUnit UpdateTarget(TargetUnit targetUnit);

    /// <summary>
    /// Deletes a target.
    /// </summary>
    /// <param name="key">Target key</param>
    [WebInvoke(Method = "DELETE", UriTemplate = "/c9/configuration/target/{key}")]
    [Description("Delete target")]
    [ApiLevel(MinimumVersion = "10.10")]
    void DeleteTarget(string key);

    /// <summary>
    /// Gets the server status.
    /// </summary>
    [WebInvoke(Method = "GET", UriTemplate = "/c9/configuration/{server}/status")]
    [HideFromDocumentation]
    PrilanixServerConnectionStatus GetPrilanixServerStatus(string server);
}

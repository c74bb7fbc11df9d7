/*
 * Builds the agent's list of backup target units by matching configured backup targets against the
 * discovered storage units. While doing so it copies volume encryption keys into the
 * configuration, can collapse duplicate units, and sorts the result by target type and then by
 * name. It also maps each backup target kind onto target unit fields, rewrites schedule references
 * when a target is renamed, and assembles File entries for a path. Those entries combine display
 * information, component and credential queries on the unified file system, and the entry's
 * version history. The unified file system is created from the agent configuration's credentials
 * and proxy settings.
 */
using File = GalrozaOne.Backup.Api.Data.File;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Backup.Api;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup9.BackupTargets;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Core.Remoting.CoreApi;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Component;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Reflection;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Utility;
using JetBrains.Annotations;

/// <summary>
///     Handles Remote API
/// </summary>
internal sealed partial class AgentCoreApi : CoreApi9, IAgentCoreApi9, ICoreApi9, IAgentCoreVersionApi9
{
    /// <summary>
    /// Gets the agent targets.
    /// </summary>
    /// <param name="useVirtual">if set to <c>true</c> virtual volumes are resolved.</param>
    /// <param name="targetUnitPurpose">The target unit purpose.</param>
    private TargetUnit[] BuildTargetUnits(bool useVirtual, TargetUnitPurpose targetUnitPurpose)
    {
        // ToDictionary throws if two storage units share the same Path, so each path must be
        // unique among the units returned for this purpose.
        var resolver = new TargetUnitResolver { Owner = this };
        resolver.StorageUnits = GetStorageUnits(true, targetUnitPurpose).ToDictionary(u => u.Path);
        resolver.TargetUnits = GetAgentConfiguration().BackupTargets.Values.Select(resolver.FindTargetUnit).ToList();
        // These units from the storage side, not the configured targets list, are what the method
        // encrypts for, filters and returns.
        var unspecifiedStorageUnits = resolver.StorageUnits.Values.Select(resolver.FindTargetUnitByStorage).ToList();
        // Nulls are skipped and Distinct runs before the loop, so each volume's key is loaded and
        // stored only once even when several units sit on the same volume.
        foreach (var volumeId in unspecifiedStorageUnits
            .Select(TargetVolumes.Instance.GetTargetVolumeId)
            .Where(v => v != null)
            .Distinct().ToArray())
            StoreVolumeEncryptionKey(volumeId);
        // With useVirtual, units that share path and all compared settings collapse to the first
        // one met.
        if (useVirtual)
            unspecifiedStorageUnits = DistinctByVolumeSettings(unspecifiedStorageUnits).ToList();
        // Types without a known order sort last, and ties within a type fall back to the storage
        // unit name.
        var sortedUnits = unspecifiedStorageUnits.
                OrderBy(t => GetTypeSortOrder(t)).
                ThenBy(t => t.StorageUnit.Name)
            ;
        return sortedUnits.ToArray();
    }

    /// <summary>
    /// Volumes sort before paths, containers and URLs. For example, a URL unit gets 3 and sorts
    /// ahead of any unlisted type, which gets int.MaxValue.
    /// </summary>
    private static int GetTypeSortOrder(TargetUnit t)
        => t.StorageUnit.TargetType switch
            {
                BackupTargetType.Volume => 0,
                BackupTargetType.Path => 1,
                BackupTargetType.Container => 2,
                BackupTargetType.Url => 3,
                _ => int.MaxValue,
            }
        ;

    private static IEnumerable<TargetUnit> DistinctByVolumeSettings(IEnumerable<TargetUnit> units)
    {
        // Label and Key are not part of the key, so two units that differ only in those fields are
        // merged. DistinctBy keeps the first occurrence.
        return units.DistinctBy(u => (((File)u.StorageUnit).Path, u.RelockVolume, u.UnmountVolume, u.RandomDelay, u.Limit, u.Acl));
    }

    private static TargetUnit CreateTargetUnitFromStorage(StorageUnit storageUnit, bool unlocked)
        => TargetUnit.Create(storageUnit, unlocked);

    /// <summary>
    /// A URL target resolves only if its storage unit was already discovered; otherwise null is
    /// returned. Every other storage type goes through GetOrCreateStorageUnit.
    /// </summary>
    private TargetUnit ResolveTargetUnit(Dictionary<EntryPath, StorageUnit> storageUnits,
        ConfigurationTarget configurationTarget)
    {
        StorageUnit? storageUnit;
        if (configurationTarget.Target.GetStorageDescriptor(false, null).Type == StorageType.Url)
        {
            if (!storageUnits.TryGetValue(configurationTarget.Target.UniquePath, out storageUnit))
                return null!;
        }
        else
            storageUnit = GetOrCreateStorageUnit(configurationTarget.Target.UniquePath, storageUnits);
        return CreateTargetUnitFromBackupTarget(storageUnit!, configurationTarget.Target);
    }

    /// <summary>
    /// Each target kind starts from a unit created with unlocked false and copies only its own
    /// settings. Path targets copy Path, server targets copy Limit and RandomDelay, and volume
    /// targets copy Relock and Unmount. Any other kind throws ArgumentOutOfRangeException.
    /// </summary>
    private static TargetUnit CreateTargetUnitFromBackupTarget(StorageUnit storageUnit, BackupTarget backupTarget)
        => backupTarget switch
            {
                PathBackupTarget pbt => TargetUnit.Create(storageUnit, false) with
                    {
                        Label = pbt.Label, Key = pbt.Key, Path = pbt.Path, Acl = pbt.Acl,
                    },
                ServerBackupTarget sbt => TargetUnit.Create(storageUnit, false) with
                    {
                        Label = sbt.Label, Key = sbt.Key, Limit = sbt.Limit, RandomDelay = sbt.RandomDelay, Acl = sbt.Acl,
                    },
                VolumeBackupTarget vbt => TargetUnit.Create(storageUnit, false) with
                    {
                        Label = vbt.Label, Key = vbt.Key, RelockVolume = vbt.Relock, UnmountVolume = vbt.Unmount, Acl = vbt.Acl,
                    },
                _ => throw new ArgumentOutOfRangeException(nameof(backupTarget), backupTarget, null),
            };

    /// <summary>
    /// Updates the target.
    /// </summary>
    /// <param name="targetUnit">The target unit.</param>
    public TargetUnit UpdateTarget(TargetUnit targetUnit)
        => RegisterBackupTarget(targetUnit);

    /// <summary>
    /// Flattens every schedule from every schedule group into one list, not just the affected ones.
    /// Only schedules whose target set contains the old identifier get it replaced by the new key.
    /// The whole list is then passed to Set.
    /// </summary>
    private void RenameTargetInSchedules(TargetUnit targetUnit, ConfigurationTarget backupTarget)
    {
        var targetSchedules = (
            from schedule in GetAgentConfiguration().Schedules
            from existingSchedule in schedule.Schedules
            select existingSchedule.TargetsSet.Contains(targetUnit.Identifier) ?
                    existingSchedule with { TargetsSet = existingSchedule.TargetsSet.Replace(targetUnit.Identifier, backupTarget.Target.Key) }
                    : existingSchedule
        ).ToList();
        GetBackupScheduleProvider().Set(targetSchedules, false);
    }

    public void DeleteTarget(string identifier)
        => RemoveBackupTarget(identifier);

    public PrilanixServerConnectionStatus GetPrilanixServerStatus(string credentialKey) =>
        GetOnlineStorageStatus(credentialKey);

    /// <summary>
    /// Loads the encryption key, if available.
    /// </summary>
    /// <param name="fullVolumeId">The full volume id.</param>
    private void StoreVolumeEncryptionKey(string fullVolumeId)
    {
        // The full id is turned into a VolumeID before the key lookup. When no key is found
        // nothing is written.
        var volumeId = VolumeID.FromFullVolumeID(fullVolumeId);
        var localFileSystem = UnifiedFileSystem9.Local.AsService<IDriveFileSystem9>();
        if (localFileSystem.LoadEncryptionKey(volumeId) is { } key)
        {
            // The key is wrapped as the password of a NetworkCredential, protected by the
            // configuration, and filed under the node localhost/volumes/<id>. Assigning by node
            // replaces any earlier entry for that volume.
            var volumeSecurity = new ConfigurationNodeSecurity((ConfigurationNodePath)EntryPath.Absolute("localhost", "volumes", volumeId.ID),
                GetAgentConfiguration().Protect(new NetworkCredential(null, key)));
            GetAgentConfiguration().Security[volumeSecurity.Node] = volumeSecurity;
        }
    }

    /// <inheritdoc />
    public override File GetLocalFile(EntryPath path, GetFileFlags flags = GetFileFlags.Versions, [CanBeNull] string language = null,
        [CanBeNull] string culture = null)
        => GetFile(path, flags, language, culture);

    /// <inheritdoc />
    protected override IFileSystem9 GetUnifiedFileSystem() =>
        CreateUnifiedFileSystem(GetAgentConfiguration());

    /// <summary>
    /// Gets the unified file system.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    private IFileSystem9 CreateUnifiedFileSystem(AgentConfiguration configuration)
        => UnifiedFileSystem9.CreateUnified(configuration.GetCredentialsSet(), configuration.ProxyConfiguration);

    private File BuildFileEntry(EntryPath path,
        IReadOnlyList<EntryVersionInformation>? versions,
        IFileSystem9 unifiedFileSystem,
        GetFileFlags flags,
        [CanBeNull] IEntryConfiguration? entryConfiguration,
        bool isFilter,
        [CanBeNull] IEntryConfiguration? rootConfiguration,
        AgentConfiguration configuration,
        IEnumerable<CultureInfo> agentCultures,
        bool currentOnly)
    {
        // These defaults stand whenever a lookup below throws FileSystem9Exception, which is
        // swallowed. The entry is then still built, just without display information or flags.
        EntryDisplayInformation? displayInformation = null;
        bool isReplicationOnly = false;
        bool hasProductionCheckpoint = false;
        bool dependsOnCredential = false;
        try
        {
            // Paths with a host but no protocol get display information only when the root
            // configuration has children. That lookup uses a freshly created unified file system
            // with aggregated targets. In this branch rootConfiguration must not be null.
            if (string.IsNullOrEmpty(path.Protocol) && !string.IsNullOrEmpty(path.Host))
            {
                if (rootConfiguration!.RawChildrenNames.Count > 0)
                {
                    displayInformation = CreateUnifiedFileSystem(configuration)
                        .AsService<IDisplayInformationFileSystem9>()?
                        .GetDisplayInformation(path,
                            DisplayInformationFlags.AggregateTargets,
                            null, agentCultures
                        );
                }
            }
            else
            {
                // The AggregateTargets flag chooses aggregated display information; otherwise
                // volume information is requested.
                displayInformation = unifiedFileSystem
                    .AsService<IDisplayInformationFileSystem9>()?
                    .GetDisplayInformation(path,
                        flags.HasAny(GetFileFlags.AggregateTargets) ? DisplayInformationFlags.AggregateTargets : DisplayInformationFlags.VolumeInformation,
                        null, agentCultures
                    );
            }

            // If the file system does not offer the service, the value falls back to false.
            isReplicationOnly = unifiedFileSystem.AsService<IFileComponentSystem9>()?.IsLocalReplicationOnly(path) ?? false;
            hasProductionCheckpoint = unifiedFileSystem.AsService<IFileComponentSystem9>()?.HasProductionCheckpoint(path) ?? false;
            dependsOnCredential = unifiedFileSystem.AsService<ICredentialFileSystem9>()?.DependsOnCredential(path) ?? false;
        }
        catch (FileSystem9Exception)
        {
            // could not find
        }
        // Picks the version with the highest Version number. It is null when no version list is
        // given.
        var lastVersion = versions?.MaxBy(v => v.Version);
        var fileType = GetFileType(path, lastVersion);
        // Tri-state value: null when there is no version list, otherwise true unless the entry is
        // classed as deleted.
        var protectedVersions = versions is { }
            ? fileType != FileType.Deleted
            : (bool?)null;
        // With currentOnly, Versions holds a single Standard placeholder. Otherwise versions are
        // converted only when the Versions flag is set and a list exists, else Versions is null.
        var file = new File
        {
            DisplayName = displayInformation?.DisplayName,
            DisplayPath = ToDisplayPath(path),
            EntryName = path.Name,
            Type = fileType,
            Versions = currentOnly
                ? new[] { new FileVersion { Type = FileVersionType.Standard } }
                : flags.HasAny(GetFileFlags.Versions) && versions is { }
                    ? versions.Select(ToFileVersion).ToArray()
                    : null,
            Options = BuildFileOptions(path, protectedVersions, dependsOnCredential,
                entryConfiguration, isFilter, rootConfiguration, configuration,
                isReplicationOnly, hasProductionCheckpoint),
            BackupIgnore = lastVersion != null && lastVersion.Attributes.HasAny(EntryVersionAttributes.Hidden),
        };
        // Icon fields stay unset when no display information was obtained.
        if (displayInformation is {})
        {
            file.IconType = displayInformation.BitmapMimeType;
            file.IconData = displayInformation.BitmapData;
        }
        return file;
    }

    /// <summary>
    /// Classifies by path depth first. Depth 0 is Virtual, depth 1 is Drive on localhost or Server
    /// elsewhere, and depth 2 is Path. Component paths of depth 3 are production checkpoints and
    /// deeper ones are components.
    /// </summary>
    private static FileType GetFileType(EntryPath path, EntryVersionInformation? lastVersion)
    {
        if (path.Length == 0)
            return FileType.Virtual;
        if (path.Length == 1)
            return path.LocalHost ? FileType.Drive : FileType.Server;
        if (path.Length == 2)
            return FileType.Path;
        if (path.IsComponent())
        {
            if (path.Length == 3)
                return FileType.ProductionCheckpoint;
            return FileType.Component;
        }
        // With no version history an ordinary entry defaults to File. Any version type other than
        // file or directory counts as deleted.
        if (lastVersion is null)
            return FileType.File;
        switch (lastVersion.Type)
        {
            case EntryVersionType.File:
                return FileType.File;
            case EntryVersionType.Directory:
                return FileType.Folder;
            default:
                return FileType.Deleted;
        }
    }

    private static FileVersion ToFileVersion(EntryVersionInformation fileVersion) =>
        new FileVersion { Type = GetFileVersionType(fileVersion), Version = fileVersion.Version, };

    /// <summary>
    /// Only the Committed state maps to Committed; every other state becomes Standard.
    /// </summary>
    private static FileVersionType GetFileVersionType(EntryVersionEvent version) =>
        version.State == EntryState.Committed ? FileVersionType.Committed : FileVersionType.Standard;
}

using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Backup.Storage;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Reflection;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Values;

namespace GalrozaOne.Core.Remoting.CoreApi;

/// <summary>
/// Lists the storage units that backups can be restored from: the online storage (the server nodes of the core
/// account) and the volumes that hold a fragment storage.
/// </summary>
public sealed class StorageUnitProvider
{
    private readonly IFileSystem9 _unifiedFileSystem;
    private readonly PrilanixApi9Client _prilanixApi;
    private readonly Func<SizeValue?> _getAllowedSpace;

    public StorageUnitProvider(IFileSystem9 unifiedFileSystem, PrilanixApi9Client prilanixApi, Func<SizeValue?> getAllowedSpace)
    {
        _unifiedFileSystem = unifiedFileSystem;
        _prilanixApi = prilanixApi;
        _getAllowedSpace = getAllowedSpace;
    }

    /// <summary>
    /// Gets the connection status of the online storage (of the node of that host name, or of any node when no name is
    /// given): valid when one node answers.
    /// </summary>
    public PrilanixServerConnectionStatus GetOnlineStorageConnectionStatus(string? storageName, bool forceRefresh)
    {
        if (forceRefresh)
            _prilanixApi.ResetStatus();
        var statuses = _prilanixApi.GetStatus()
            .Where(s => string.IsNullOrEmpty(storageName) || string.Equals(s.ServerNode.HostName, storageName, StringComparison.OrdinalIgnoreCase)
                                                          || string.Equals(s.ServerNode.Host, storageName, StringComparison.OrdinalIgnoreCase))
            .Select(s => s.Status)
            .ToList();
        if (statuses.Count == 0)
            return PrilanixServerConnectionStatus.NoConnection;
        return statuses.Contains(PrilanixServerConnectionStatus.Valid) ? PrilanixServerConnectionStatus.Valid : statuses[0];
    }

    /// <summary>
    /// Gets the online storage units, one a server node.
    /// </summary>
    public IEnumerable<StorageUnit> GetOnlineDevices()
    {
        var allowedSpace = _getAllowedSpace()?.Value;
        foreach (var (serverNode, status) in _prilanixApi.GetStatus())
        {
            yield return new StorageUnit
            {
                Path = StorageDescriptor9.Online(new Uri($"{StorageDescriptor9.OnlineScheme}://{serverNode.HostName}")).Path,
                EntryName = serverNode.HostName,
                DisplayName = serverNode.NiceHost,
                Type = FileType.Server,
                UnitType = StorageUnitType.AvailableTarget,
                State = status == PrilanixServerConnectionStatus.Valid ? StorageUnitState.Available : StorageUnitState.Unreachable,
                TotalSpace = allowedSpace,
            };
        }
    }

    /// <summary>
    /// Gets the volumes whose root holds a fragment storage.
    /// </summary>
    public IEnumerable<StorageUnit> GetRestorePhysicalSources()
    {
        var driveFileSystem = _unifiedFileSystem.AsService<IDriveFileSystem9>();
        if (driveFileSystem == null)
            yield break;
        foreach (var volume in driveFileSystem.GetVolumes())
        {
            if (volume.MountPoint == null)
                continue;
            bool hasStorage;
            try
            {
                hasStorage = _unifiedFileSystem.Exists(volume.MountPoint / Fragments.StorageFolderName);
            }
            catch (FileSystem9Exception)
            {
                continue;
            }
            if (!hasStorage)
                continue;
            yield return new StorageUnit
            {
                Path = volume.MountPoint,
                EntryName = volume.MountPoint.Name,
                DisplayName = volume.Label,
                Type = FileType.Drive,
                UnitType = StorageUnitType.BackupData,
                State = StorageUnitState.Available,
                TotalSpace = volume.TotalSpace,
                AvailableSpace = volume.AvailableSpace,
                VolumeID = volume.VolumeID?.ToString(),
            };
        }
    }
}

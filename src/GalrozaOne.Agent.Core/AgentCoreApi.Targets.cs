using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Configuration;
using GalrozaOne.IO.FS9;

internal sealed partial class AgentCoreApi
{
    /// <summary>
    /// Matches the configured backup targets and the storage units found, for <see cref="BuildTargetUnits"/>.
    /// </summary>
    private sealed class TargetUnitResolver
    {
        public AgentCoreApi Owner { get; init; } = null!;

        /// <summary>The storage units found, by path; a configured target with no unit adds one.</summary>
        public Dictionary<EntryPath, StorageUnit> StorageUnits { get; set; } = new();

        /// <summary>The target units of the configured targets (null for a URL target with no storage unit).</summary>
        public List<TargetUnit> TargetUnits { get; set; } = new();

        public TargetUnit FindTargetUnit(ConfigurationTarget configurationTarget)
            => Owner.ResolveTargetUnit(StorageUnits, configurationTarget);

        /// <summary>
        /// The configured target unit on this storage unit, else a target unit for the storage unit alone.
        /// </summary>
        public TargetUnit FindTargetUnitByStorage(StorageUnit storageUnit)
            => TargetUnits.FirstOrDefault(t => t?.StorageUnit == storageUnit)
               ?? CreateTargetUnitFromStorage(storageUnit, storageUnit.State == StorageUnitState.Available);
    }

    private sealed class TargetVolumes
    {
        public static readonly TargetVolumes Instance = new();

        public string? GetTargetVolumeId(TargetUnit targetUnit) => targetUnit.StorageUnit?.VolumeID;
    }

    /// <summary>
    /// The storage unit at the path, or a new (unavailable) one, added to the units.
    /// </summary>
    private static StorageUnit GetOrCreateStorageUnit(EntryPath uniquePath, Dictionary<EntryPath, StorageUnit> storageUnits)
    {
        if (storageUnits.TryGetValue(uniquePath, out var storageUnit))
            return storageUnit;
        storageUnit = new StorageUnit
        {
            Path = uniquePath,
            EntryName = uniquePath.Name,
            UnitType = StorageUnitType.Unavailable,
            State = StorageUnitState.Unreachable,
        };
        storageUnits[uniquePath] = storageUnit;
        return storageUnit;
    }

    /// <summary>
    /// The access that the listing flags imply: hidden entries only when both ShowHidden and ShowDirectories are set.
    /// </summary>
    private static EntryAccess GetEntryAccess(GetFileFlags flags)
        => (flags & (GetFileFlags.ShowHidden | GetFileFlags.ShowDirectories)) == (GetFileFlags.ShowHidden | GetFileFlags.ShowDirectories)
            ? EntryAccess.Configuration : EntryAccess.Configuration | EntryAccess.SkipHidden;

    /// <summary>
    /// The storage units there are: the online ones (when remote units are enabled), then the local volumes that hold a
    /// storage. The purpose does not narrow the list: every unit found may serve it.
    /// </summary>
    private IEnumerable<StorageUnit> GetStorageUnits(bool enableRemote, TargetUnitPurpose targetUnitPurpose)
    {
        var online = enableRemote ? StorageUnitProvider.GetOnlineDevices() : Enumerable.Empty<StorageUnit>();
        return online.Concat(StorageUnitProvider.GetRestorePhysicalSources());
    }
}

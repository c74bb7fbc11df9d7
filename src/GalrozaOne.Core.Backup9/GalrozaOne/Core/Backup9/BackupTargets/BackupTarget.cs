using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Core.Utility;
using GalrozaOne.IO.FS9;
using Sprache;

namespace GalrozaOne.Core.Backup9.BackupTargets;

/// <summary>
/// A configured backup target (a volume, a server or a path), written in the configuration as a literal: its key,
/// its kind ("volume", "server", "path"), then the settings of that kind.
/// </summary>
public abstract class BackupTarget
{
    /// <summary>
    /// Parses the optional access clause at the end of a target literal: "acl" or "noacl"; null when absent.
    /// </summary>
    protected static readonly Parser<bool?> AclParser =
        from acl in Parse.String("noacl").Return((bool?)false)
            .Or(Parse.String("acl").Return((bool?)true)).Token().Optional()
        select acl.GetOrDefault();

    /// <summary>
    /// Gets or sets the key that names the target in the configuration and the schedules.
    /// </summary>
    public string Key { get; set; }

    /// <summary>
    /// Gets or sets the label shown for the target.
    /// </summary>
    public string Label { get; init; }

    /// <summary>
    /// Gets or sets whether the files' access control lists are backed up to this target.
    /// </summary>
    public bool Acl { get; set; }

    /// <summary>
    /// Gets the access default of this kind of target.
    /// </summary>
    protected abstract bool DefaultAcl { get; }

    /// <summary>
    /// Gets the target unit describing this target.
    /// </summary>
    public abstract TargetUnit TargetUnit { get; }

    /// <summary>
    /// Gets the path that identifies the target.
    /// </summary>
    public EntryPath UniquePath => TargetUnit.Path;

    /// <summary>
    /// Gets the storage the backups of this target go to.
    /// </summary>
    public abstract StorageDescriptor9 GetStorageDescriptor(bool integrationBackup = false, AccountName accountName = null);

    /// <summary>
    /// Gets the parts of the literal, empty parts for settings left out.
    /// </summary>
    protected abstract IEnumerable<string> GetLiteralParametersParts();

    /// <summary>
    /// Makes a key for a target that has none.
    /// </summary>
    protected abstract string DefaultKey();

    /// <summary>
    /// Gets the literal of the target.
    /// </summary>
    public string ToLiteralParameter() => string.Join(" ", GetLiteralParametersParts().Where(p => !string.IsNullOrEmpty(p)));

    /// <summary>
    /// Gets the label part of the literal.
    /// </summary>
    protected string GetLabel() => CommonParsers.EnquoteIfNecessary(Label ?? "");

    /// <summary>
    /// Gets the access part of the literal; empty when it is the default of the kind.
    /// </summary>
    protected string GetAcl() => Acl == DefaultAcl ? "" : Acl ? "acl" : "noacl";

    /// <summary>
    /// Sets the bandwidth limit and the random delay of this target on a backup session (none here).
    /// </summary>
    internal virtual BackupSession ApplyLimitAndDelay(BackupSession session, bool integrationBackup, AccountName accountName) => session;

    /// <summary>
    /// Sets the relock and unmount options of this target on a backup session (none here).
    /// </summary>
    internal virtual BackupSession ApplyRelockAndUnmount(BackupSession session, bool integrationBackup, AccountName accountName) => session;

    /// <summary>
    /// Sets the settings of this target on a backup session: bandwidth limit and random delay, then relock and unmount.
    /// </summary>
    internal BackupSession ConfigureSession(BackupSession session, bool integrationBackup, AccountName accountName)
        => ApplyRelockAndUnmount(ApplyLimitAndDelay(session, integrationBackup, accountName), integrationBackup, accountName);

    /// <summary>
    /// Makes the target that a target unit describes, from the storage its path names: a server for online storage, a
    /// volume for a volume, a path otherwise. A unit with no key gets one.
    /// </summary>
    public static BackupTarget FromTargetUnit(TargetUnit targetUnit)
    {
        var storageDescriptor = StorageDescriptor9.From(targetUnit.Path);
        BackupTarget target = storageDescriptor.Type switch
        {
            StorageType.Online or StorageType.OnBox => new ServerBackupTarget
            {
                ServerType = storageDescriptor.Type == StorageType.OnBox ? BackupTargetType.OnBox : BackupTargetType.Online,
                ServerUri = storageDescriptor.Server,
                Limit = targetUnit.Limit,
                RandomDelay = targetUnit.RandomDelay,
                Label = targetUnit.Label,
            },
            _ when storageDescriptor.VolumeID != null => new VolumeBackupTarget
            {
                Id = storageDescriptor.VolumeID,
                Relock = targetUnit.RelockVolume,
                Unmount = targetUnit.UnmountVolume,
                Label = targetUnit.Label,
            },
            _ => new PathBackupTarget
            {
                Path = targetUnit.Path,
                Label = targetUnit.Label,
            },
        };
        target.Acl = targetUnit.Acl;
        // The literal that a default key is made from holds the key itself, so it is empty until made.
        target.Key = targetUnit.Key ?? "";
        if (targetUnit.Key == null)
            target.Key = target.DefaultKey();
        return target;
    }
}

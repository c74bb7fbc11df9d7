using System;
using System.Collections.Generic;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Core.Utility;
using GalrozaOne.IO.FS9;
using GalrozaOne.Security;
using GalrozaOne.Utility;
using Sprache;

namespace GalrozaOne.Core.Backup9.BackupTargets;

/// <summary>
/// A backup target that is a folder (local or on the network): its backups are a local replication in that folder.
/// </summary>
public class PathBackupTarget : BackupTarget
{
    /// <summary>
    /// The label, then the path, then the access clause.
    /// </summary>
    public static readonly Parser<BackupTarget> Parser =
        from label in Parse.Token(CommonParsers.ValueParser(Parse.Char(' ')))
        from path in Parse.Token(CommonParsers.ValueParser(Parse.Char(' ')))
        from acl in AclParser
        select new PathBackupTarget
        {
            Label = label,
            Path = EntryPath.FromUriOrCurrentPlatform(path),
            Acl = acl ?? BackupTargetType.Path.DefaultAcl(),
        };

    /// <summary>
    /// Gets the folder of the target.
    /// </summary>
    public EntryPath Path { get; init; }

    /// <inheritdoc />
    protected override bool DefaultAcl => BackupTargetType.Path.DefaultAcl();

    /// <inheritdoc />
    public override TargetUnit TargetUnit => TargetUnit.Create(Path) with
    {
        Label = Label,
        Key = Key,
        Path = Path,
        Acl = Acl,
    };

    /// <inheritdoc />
    public override StorageDescriptor9 GetStorageDescriptor(bool integrationBackup = false, AccountName accountName = null)
        => integrationBackup ? StorageDescriptor9.ForDiskFirstBackup(Path, accountName.UserName) : StorageDescriptor9.FromVolume(null, Path);

    /// <inheritdoc />
    protected override IEnumerable<string> GetLiteralParametersParts() =>
    [
        Key.EnquoteIfNecessary(),
        "path",
        GetLabel(),
        Path.ToPlatformOrUri().EnquoteIfNecessary(),
        GetAcl(),
    ];

    /// <inheritdoc />
    protected override string DefaultKey()
    {
        var literal = ToLiteralParameter();
        // Like the other targets: "path" plus five characters of a hash salted with a random number, so two targets
        // with the same text get different keys.
        var bytes = BitConverter.GetBytes((literal + RandomGenerator.GenerateInt(0, int.MaxValue)).GetHashCode());
        return "path" + System.Convert.ToBase64String(bytes).Substring(0, 5);
    }
}

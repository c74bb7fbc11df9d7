using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Utility;
using Sprache;
using GalrozaOne.Security;
using GalrozaOne.IO.FS9;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Reflection;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Backup9.BackupTargets
{
    /// <summary>
    /// Class VolumeBackupTarget.
    /// Implements the <see cref="BackupTarget" />
    /// </summary>
    /// <seealso cref="BackupTarget" />
    public class VolumeBackupTarget : BackupTarget
    {
        /// <summary>
        /// The value parser
        /// </summary>
        public static readonly Parser<BackupTarget> Parser =
            from label in Parse.Token(CommonParsers.ValueParser(Parse.Char(' ')))
            from volumeId in Parse.Token(CommonParsers.ValueParser(Parse.Char(' ')))
            from relock in Parse.String("relock").Token().Optional()
            from unmount in Parse.String("unmount").Token().Optional()
            from acl in AclParser
            select new VolumeBackupTarget
            {
                // The label comes first in the text and the id second.
                Id = volumeId,
                Relock = relock.IsDefined,
                Unmount = unmount.IsDefined,
                Label = label,
                Acl = acl ?? GetDefaultAcl(),
            };


        /// <summary>
        /// The volume identifier
        /// </summary>
        private readonly string id;

        /// <summary>
        /// The relock flag
        /// </summary>
        private readonly bool relock;

        /// <summary>
        /// The unmount flag
        /// </summary>
        private readonly bool unmount;

        /// <summary>
        /// Initializes a new instance of the <see cref="VolumeBackupTarget" /> class.
        /// </summary>
        public VolumeBackupTarget()
        {
            // security! No ACL for volumes
            Acl = false;
        }

        /// <summary>
        /// Gets the default ACL for volumes.
        /// </summary>
        /// <returns><c>true</c> if ACL is enabled by default; otherwise, <c>false</c>.</returns>
        private static bool GetDefaultAcl()
        {
            return BackupTargetType.Volume.DefaultAcl();
        }

        /// <summary>
        /// Gets the volume identifier.
        /// </summary>
        /// <value>The volume identifier.</value>
        public string Id { get { return id; } init { id = value; } }

        /// <summary>
        /// Gets the default ACL.
        /// </summary>
        /// <value><c>true</c> if [default acl]; otherwise, <c>false</c>.</value>
        protected override bool DefaultAcl
        {
            // Same default the parser falls back on when the text has no ACL.
            get { return GetDefaultAcl(); }
        }

        /// <summary>
        /// Gets target unit
        /// </summary>
        /// <value>The functional target unit.</value>
        public override TargetUnit TargetUnit
        {
            get
            {
                // Built afresh on each read from the volume id's path, so later changes to the
                // target are always reflected.
                var target = TargetUnit.Create(StorageDescriptor9.FromVolume(Id, null!).Path) with
                {
                    Label = Label,
                    Key = Key,
                    RelockVolume = Relock,
                    UnmountVolume = Unmount,
                    Acl = Acl,
                };
                return target;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="VolumeBackupTarget" /> is relock.
        /// </summary>
        /// <value><c>true</c> if relock; otherwise, <c>false</c>.</value>
        public bool Relock { get { return relock; } init { relock = value; } }

        /// <summary>
        /// Gets a value indicating whether this <see cref="VolumeBackupTarget" /> is unmount.
        /// </summary>
        /// <value><c>true</c> if unmount; otherwise, <c>false</c>.</value>
        public bool Unmount { get { return unmount; } init { unmount = value; } }

        /// <summary>
        /// Gets the storage descriptor.
        /// </summary>
        /// <exception cref="FileSystem9VolumeNotFoundException"></exception>
        public override StorageDescriptor9 GetStorageDescriptor(bool integrationBackup = false, AccountName? accountName = null)
        {
            // Ordinary backups address the volume by id alone, so no mount point lookup is needed.
            if (!integrationBackup)
                return StorageDescriptor9.FromVolume(Id, null!);
            // find volume mount
            var volumes = UnifiedFileSystem9.Local.AsService<IDriveFileSystem9>().GetVolumes(null, null);
            // SingleOrDefault throws if more than one volume matches the id; no match raises
            // FileSystem9VolumeNotFoundException instead.
            var volumeInfo = volumes.SingleOrDefault(VolumeMatch) ?? throw new FileSystem9VolumeNotFoundException("Can not find volume " + Id, UniquePath);
            // accountName must be supplied whenever integrationBackup is true, since its UserName
            // is read here.
            return StorageDescriptor9.ForDiskFirstBackup(volumeInfo.MountPoint, accountName.UserName);
        }

        /// <summary>
        /// Applies the relock and unmount options to the backup session.
        /// </summary>
        /// <param name="session">The backup session.</param>
        /// <param name="integrationBackup">if set to <c>true</c>, integration backup.</param>
        /// <param name="accountName">Name of the account.</param>
        /// <returns>The updated backup session.</returns>
        internal override BackupSession ApplyRelockAndUnmount(BackupSession session, bool integrationBackup, AccountName accountName)
        {
            // The flags are set on a clone of the base result rather than on the result itself.
            var result = base.ApplyRelockAndUnmount(session, integrationBackup, accountName).Clone();
            // Set after the base call, so these values win over anything the base set.
            result.SetRelockVolume(Relock);
            result.SetUnmountVolume(Unmount);
            return result;
        }

        /// <summary>
        /// Volumes the match.
        /// </summary>
        /// <param name="bVolume">The b volume.</param>
        private bool VolumeMatch(DriveInformation bVolume)
        {
            return bVolume.VolumeID.Matches(Id);
        }

        /// <summary>
        /// Gets the target URI parts.
        /// </summary>
        /// <returns>IEnumerable&lt;System.String&gt;.</returns>
        protected override IEnumerable<string> GetLiteralParametersParts()
        {
            // The order after the key and type word must match Parser: label, id, relock, unmount,
            // then ACL; unset flags become empty parts.
            return
            [
                Key.EnquoteIfNecessary(),
                "volume",
                GetLabel(),
                Id.EnquoteIfNecessary(),
                Relock ? "relock" : "",
                Unmount ? "unmount" : "",
                GetAcl(),
            ];
        }

        /// <summary>
        /// Gets the default key.
        /// </summary>
        /// <returns>System.String.</returns>
        protected override String DefaultKey()
        {
            var literal = ToLiteralParameter();
            // The random suffix gives different keys to two targets with identical text.
            var vs = "" + RandomGenerator.GenerateInt(Int32.MaxValue);
            // String hash codes are randomized per process in .NET, so this key cannot be
            // recomputed later and must be stored once made.
            var bytes = BitConverter.GetBytes((literal + vs).GetHashCode());
            // Four hash bytes encode to eight Base64 characters, the last two being padding, so
            // the first five are always real characters and the key is "vol" plus five, eight in
            // all.
            return "vol" + System.Convert.ToBase64String(bytes).Substring(0, 5);
        }
    }
}

/*
 * Exposes remote API operations over a core's storage: listing restore storage units, reading
 * files, children and versions through a remote file system chosen by userIdPath, opening one
 * version as a download stream, storing account data and quota, and starting a restore from a
 * selection. Each file operation starts by resolving the remote file system. Children combine real
 * entries with virtual files for the same path. A private helper lists either local drives or
 * volumes. A nested key type pairs an account with a tag and compares by value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using GalrozaOne.Backup.Api;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup9.Session;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Certificates;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Utility;
using GalrozaOne.Values;
using File = GalrozaOne.Backup.Api.Data.File;

namespace GalrozaOne.Core.Remoting.CoreApi;

public abstract partial class CoreApi9
{
    /// <summary>
    /// Gets the storage units (online devices and restore physical sources).
    /// </summary>
    public StorageUnit[] GetRestoreStorageUnits()
        => [..GetOnlineDevices(), ..GetRestorePhysicalSources()];

    /// <summary>
    /// Gets the session certificate as a base64 line.
    /// </summary>
    public string GetSessionCertificate()
        => SessionCertificate.ToBase64Line();

    /// <summary>
    /// Gets the transfer sessions.
    /// </summary>
    public ImmutableArray<TransferSessionInformation> GetSessionInformations()
        => TransferSessionsProvider.AllInformations;

    #region File system

    /// <summary>
    /// Gets a file.
    /// </summary>
    public File? GetStorageFile(EntryPath path, GetFileFlags flags, EntryPath? userIdPath)
    {
        var fileSystem = GetRemoteFileSystem(userIdPath);
        if (fileSystem == null)
            return null;
        return GetFile(path, flags, fileSystem);
    }

    /// <summary>
    /// Gets the files below a path.
    /// </summary>
    public File[]? GetStorageFileChildren(EntryPath path, GetFileFlags flags, EntryPath? userIdPath)
    {
        var fileSystem = GetRemoteFileSystem(userIdPath);
        try
        {
            // If no remote file system is resolved, the null-conditional chain short-circuits and
            // the method returns null, with no virtual files.
            var children = fileSystem?.GetChildren(path);
            // Virtual files for the path are appended after the real children. Select is lazy, so
            // GetFile runs inside ToArray, and its exceptions are caught by the handlers below.
            return children?.Select(child => GetFile(child, flags, fileSystem)).Concat(GetVirtualFiles(path)).ToArray();
        }
        catch (FileSystem9EntryNotFoundException)
        {
            // When the path does not exist in the real file system, virtual files alone can
            // answer. If there are none, the original exception is rethrown.
            var virtualFiles = GetVirtualFiles(path).ToArray();
            if (virtualFiles.Length == 0)
                throw;
            return virtualFiles;
        }
        catch (Exception ex) when (ex is FileSystem9Exception or FileNotFoundException)
        {
            Log9.WriteError($"Error while loading children from {path} (length={path?.Length}): {ex}");
            // Other file system or file-not-found failures are logged and returned as a
            // one-element array holding an UnexpectedError entry with the message, instead of
            // being thrown.
            return
            [
                new File
                {
                    Type = FileType.UnexpectedError, 
                    IsOnError = true,
                    ErrorMessage = ex.Message
                }
            ];
        }
    }

    /// <summary>
    /// Opens a file version as a stream.
    /// </summary>
    public Stream GetStorageFileVersion(EntryPath path, DateTime dateTime, out long? length, out string? contentDisposition, out string? connection, EntryPath? userIdPath)
    {
        var fileSystem = GetRemoteFileSystem(userIdPath);
        ImmutableArray<EntryVersionInformation>? versionsInformation = fileSystem.GetVersions(path);
        // Reading Value throws if GetVersions returned null. Single throws unless exactly one
        // version matches dateTime exactly.
        var versionInformation = versionsInformation.Value.Single(v => v.Version == dateTime);
        connection = "close";
        length = versionInformation.Size.MainDataForkLength;
        var stream = fileSystem.Open(path, version: dateTime);
        // The main data fork length from the version metadata wins. Only when it is null does the
        // opened stream's own length fill in.
        length ??= stream.Length;
        var unifiedFileSystem = GetUnifiedFileSystem();
        // The download file name comes from path.Name, passed through GetCreatableEntryName
        // against the unified file system's temp directory, and is then quoted into the attachment
        // header.
        var fileName = unifiedFileSystem.GetCreatableEntryName(unifiedFileSystem.AsService<ISpecialDirectoriesFileSystem9>().GetTempDirectory(), path.Name);
        contentDisposition = $"attachment; filename=\"{fileName}\"";
        return stream;
    }

    /// <summary>
    /// Gets the versions of an entry.
    /// </summary>
    public EntryVersionInformation[]? GetStorageFileVersions(EntryPath path, EntryPath? userIdPath)
    {
        // Each version goes through ShallowClone before it is returned. A null result from
        // GetVersions gives null.
        var versions = GetRemoteFileSystem(userIdPath).GetVersions(path);
        return versions?
            .Select(y => y.ShallowClone())
            .ToArray();
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Saves account data.
    /// </summary>
    public void SetAccountData(string name, byte[] bytes)
    {
        // The caller's name is mapped through GetDataName before the bytes are written for the
        // core account and its server nodes.
        var dataName = GetDataName(name);
        WriteAccountData(CoreAccount, CoreAccountServerNodes, dataName, bytes, false);
    }

    /// <summary>
    /// Sets the allowed space of an account.
    /// </summary>
    public void SetAllowedSpace(AccountName account, long size)
    {
        // The allowed space is saved in the account configuration first. Then a QuotaAllowed event
        // for the same size is written for the account through a client that is disposed at the
        // end of the using block.
        new AccountConfiguration(GetConfigurationStorage(account, null)).AllowedSpace = new GalrozaOne.Values.SizeValue(size);
        using (GalrozaOne.Server.Client.Unified.PrilanixApi9Client client = CreatePrilanixApi9Client())
        {
            GalrozaOne.Reflection.IServiceProviderExtensions
                .GetService<GalrozaOne.Server.IDataPrilanixApi9>((System.IServiceProvider)client)
                .WriteData(CoreEvent9.QuotaAllowed.GetLog9Entry((GalrozaOne.Values.SizeValue)size).ToSingleton(), account);
        }
    }

    /// <summary>
    /// Starts a restore from a selection.
    /// </summary>
    public string StartRestore(Selection selection, DateTime? pointInTime, EntryPath? sourcePath, EntryPath? destinationPath, DateTime? modificationDate, bool includeTarget)
    {
        // The selection is turned into an entry configuration with ConfigurationSource.None, and
        // the work is delegated to the configuration-based overload.
        var ec = EntryConfiguration.From(selection, ConfigurationSource.None);
        return this.StartRestore(ec, pointInTime, sourcePath, destinationPath, modificationDate, includeTarget);
    }

    #endregion
}

partial class CoreApi9
{
    /// <summary>
    /// Gets the unified drives.
    /// </summary>
    /// <param name="sourceFileSystem">The file system.</param>
    /// <param name="localMode">if set to <c>true</c>, drives below the local file root; otherwise volumes.</param>
    private IEnumerable<(DriveInformation driveInformation, bool isVolume)> GetUnifiedDrives(IFileSystem9 sourceFileSystem, bool localMode)
    {
        // A file system without the drive service yields an empty sequence.
        var driveFileSystem = sourceFileSystem.AsService<IDriveFileSystem9>();
        if (driveFileSystem == null)
            yield break;
        if (localMode)
        {
            // In local mode only drives below localhost/file are listed, each flagged as not a
            // volume.
            foreach (var path in driveFileSystem.GetDrivesBelow(EntryPath.Absolute("localhost", "file")))
            {
                DriveInformation? driveInformation = null;

                try
                {
                    driveInformation = driveFileSystem.GetDriveInformation(path);
                }
                catch (FileSystem9Exception)
                {
                    // nothing
                }

                // Drives whose information lookup throws a file system exception or returns null
                // are skipped, not reported.
                if (driveInformation == null)
                    continue;
                yield return (driveInformation, false);
            }
            // Ends the sequence so volumes are never listed in local mode.
            yield break;
        }

        // Outside local mode every volume is returned, flagged as a volume.
        foreach (var driveInformation in driveFileSystem.GetVolumes())
        {
            yield return (driveInformation, true);
        }
    }

    /// <summary>
    /// Pairs an account with a tag. Two keys are equal only when both parts match.
    /// </summary>
    class AccountKey
    {
        // key
        private readonly AccountName account;

        private readonly string tag;

        public AccountKey(AccountName accountName, string name)
        {
            account = accountName;
            tag = name;
        }

        public AccountName GetAccount()
        {
            return account;
        }

        public string GetTag()
        {
            return tag;
        }

        public override bool Equals(object obj)
        {
            var x = obj as AccountKey;
            // Null or any object that is not an AccountKey is never equal.
            if (x == null)
                return false;
            return
                GetTag() == x.GetTag() &&
                GetAccount() == x.GetAccount();
        }

        public override int GetHashCode()
        {
            // The tag hash is rotated by one bit before the XOR. Without the rotation, an account
            // and a tag with the same hash h would give h ^ h = 0; with it, they give a value that
            // is not always zero.
            return GetAccount().GetSafeHashCode() ^ GetTag().GetSafeHashCode().RotateLeft(1);
        }
    }
}

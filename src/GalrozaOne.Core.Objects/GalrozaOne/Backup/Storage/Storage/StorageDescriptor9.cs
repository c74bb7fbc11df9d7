using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.Utility;
using GalrozaOne.Core;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Information;
using GalrozaOne.Values;

namespace GalrozaOne.Backup.Storage.Storage;

/// <summary>
/// storage descriptor
/// </summary>
[DataContract]
[SuppressMessage("ReSharper", "InconsistentNaming")]
public class StorageDescriptor9 : ILiteralParameter
{
    /// <summary>
    /// Online storage URI scheme
    /// </summary>
    public const string OnlineScheme = "prilanix";

    /// <summary>
    /// The Prilanix server
    /// </summary>
    private readonly Uri serverUri;
    /// <summary>
    /// Physical storage path
    /// </summary>
    [DataMember(Name = "Storage", EmitDefaultValue = false)]
    public readonly EntryPath PhysicalStoragePath;

    /// <summary>
    /// The volume identifier
    /// </summary>
    [DataMember(Name = nameof(VolumeID), EmitDefaultValue = false)]
    public readonly string VolumeID;

    /// <summary>
    /// Type of the storage
    /// </summary>
    [DataMember(Name = nameof(Type), EmitDefaultValue = false)]
    public readonly StorageType Type;

    /// <summary>
    /// The account name
    /// </summary>
    [DataMember(Name = "Account", EmitDefaultValue = false)]
    public readonly string AccountName;

    /// <summary>
    /// The creation date
    /// </summary>
    [DataMember(Name = "Creation", EmitDefaultValue = false)]
    public readonly DateTime? CreationDate;

    /// <summary>
    /// Initializes a new instance of the <see cref="StorageDescriptor9"/> class.
    /// </summary>
    /// <param name="type">Type of the storage.</param>
    /// <param name="accountName">Name of the account.</param>
    /// <param name="server">The server.</param>
    /// <param name="physicalStoragePath">Physical storage path</param>
    /// <param name="creationDate">The creation date.</param>
    /// <param name="volumeId">The volume identifier (only valid for physical storages).</param>
    private StorageDescriptor9(StorageType type, string accountName = null, Uri server = null, EntryPath physicalStoragePath = null, DateTime? creationDate = null, string volumeId = null)
    {
        serverUri = server;
        PhysicalStoragePath = physicalStoragePath;
        Type = type;
        AccountName = accountName;
        CreationDate = creationDate;
        VolumeID = volumeId;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StorageDescriptor9"/> class.
    /// </summary>
    /// <param name="sd">Storage descriptor to clone</param>
    private StorageDescriptor9(StorageDescriptor9 sd)
    {
        // A null source leaves every field at its default.
        if (sd != null)
        {
            serverUri = sd.Server;
            PhysicalStoragePath = sd.PhysicalStoragePath;
            Type = sd.Type;
            AccountName = sd.AccountName;
            CreationDate = sd.CreationDate;
            VolumeID = sd.VolumeID;
        }
    }

    /// <summary>
    /// Gets the Prilanix server
    /// </summary>
    [DataMember(Name = nameof(Server), EmitDefaultValue = false)]
    public Uri Server => serverUri;

    /// <summary>
    /// Gets a storage descriptor from a path
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <returns></returns>
    public static StorageDescriptor9 From(EntryPath filePath)
    {
        // A null path means no local storage, so the descriptor falls back to online.
        if (filePath == null)
            return Online();
        return FromPath(filePath);
    }

    /// <summary>
    /// Gets a disk volume storage descriptor
    /// </summary>
    /// <param name="volumeID">The volume identifier.</param>
    /// <param name="targetPath">The original target path.</param>
    /// <returns></returns>
    public static StorageDescriptor9 FromVolume(string volumeID, EntryPath targetPath)
        => new(StorageType.LocalReplication, volumeId: volumeID, physicalStoragePath: targetPath);

    /// <summary>
    /// Gets the online storage descriptor
    /// </summary>
    /// <param name="server">The server (null for default).</param>
    /// <returns></returns>
    public static StorageDescriptor9 Online(Uri server = null)
        => new(StorageType.Online, server: server);

    /// <summary>
    /// Gets a storage descriptor from a path
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <returns></returns>
    public static StorageDescriptor9 FromPath(EntryPath filePath)
        => TryParseNamedStorage(filePath) ?? FromPhysicalPath(filePath);

    /// <summary>
    /// Tries to read a first backup or extraction storage from the name of its folder
    /// </summary>
    /// <param name="filePath">The file path</param>
    /// <returns>The descriptor, or null if the name does not match</returns>
    private static StorageDescriptor9 TryParseNamedStorage(EntryPath filePath)
    {
        // Folder names are "account~timestamp" or "account~timestamp~code"; any other count of '~'
        // parts means the folder is not a named storage.
        var parts = filePath.Name.Split('~');
        if (parts.Length is < 2 or > 3)
            return null;
        // Dashes are stripped so both the compact "20240101T120000Z" form written by
        // CreateStorageName and dashed forms parse; an unparsable date leaves CreationDate null
        // without rejecting the name.
        var creationDate = DateTimeUtility.TryParseIso(parts[1].Replace("-", ""))?.ToUniversalTime();
        StorageType type;
        if (parts.Length >= 3)
        {
            // The code written by GetStorageShortType decides the type; an unknown code rejects
            // the name.
            var code = parts[2];
            if (code.StartsWith("E"))
                type = StorageType.ServerExtraction;
            else if (code.StartsWith("F"))
                type = StorageType.DiskFirstBackup;
            else
                return null;
        }
        else switch (parts[1].Count(c => c == '-'))
            {
                case 4:
                    type = StorageType.ServerExtraction;
                    break;
                case 0:
                    type = StorageType.DiskFirstBackup;
                    break;
                default:
                    return null;
            }
        // The account name is the first part, so an account name containing '~' would not parse
        // back.
        return new StorageDescriptor9(type, parts[0], physicalStoragePath: filePath, creationDate: creationDate);
    }

    /// <summary>
    /// Gets a local replication storage descriptor from a path
    /// </summary>
    /// <param name="filePath">The file path</param>
    /// <returns>The storage descriptor</returns>
    private static StorageDescriptor9 FromPhysicalPath(EntryPath filePath)
        => new(StorageType.LocalReplication, physicalStoragePath: filePath);

    /// <summary>
    /// Gets a storage descriptor for a "fresh first backup"
    /// </summary>
    /// <param name="parentFolder">The parent folder.</param>
    /// <param name="accountName">Name of the account.</param>
    /// <returns></returns>
    public static StorageDescriptor9 ForDiskFirstBackup(EntryPath parentFolder, string accountName)
    {
        var parts = parentFolder / CreateStorageName(accountName, StorageType.DiskFirstBackup);
        return new StorageDescriptor9(StorageType.DiskFirstBackup, accountName, physicalStoragePath: parts);
    }

    /// <summary>
    /// Gets a storage descriptor for a "fresh extraction"
    /// </summary>
    /// <param name="parentFolder">The parent folder.</param>
    /// <param name="accountName">Name of the account.</param>
    /// <returns></returns>
    public static StorageDescriptor9 ForExtraction(EntryPath parentFolder, string accountName)
    {
        var parts = parentFolder / CreateStorageName(accountName, StorageType.ServerExtraction);
        return new StorageDescriptor9(StorageType.ServerExtraction, accountName, physicalStoragePath: parts);
    }

    /// <summary>
    /// Parses a literal representation into a <see cref="ILiteralParameter" />
    /// </summary>
    /// <param name="literalDescriptor">The literal descriptor.</param>
    /// <returns></returns>
    public static StorageDescriptor9 ParseLiteral(string literalDescriptor)
    {
        // Both wildcard forms mean the default online server, matching what ToString writes when
        // Server is null.
        if (literalDescriptor == "http://*" || literalDescriptor == $"{OnlineScheme}://*")
            return Online();
        if (!Uri.TryCreate(literalDescriptor, UriKind.Absolute, out var uri))
        {
            // try volume ID
            if (literalDescriptor.All(a => char.IsLetterOrDigit(a) || a == '-' || a == '\\'))
                return FromVolume(literalDescriptor, null);
            return null;
        }

        // The custom online scheme must be registered with the URI parser or TryCreate keeps it
        // as-is; any http, https or prilanix URI is treated as a specific online server.
        if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == OnlineScheme)
            return new StorageDescriptor9(StorageType.Online, server: uri);

        var physicalParts = new List<string>();
        // A local host becomes "localhost" with protocol "files"; any other host is taken as a
        // network share with protocol "cifs", giving the same layout ToString expects.
        physicalParts.Add(uri.Host == "localhost" || uri.Host == "~" ? "localhost" : uri.Host);
        physicalParts.Add(uri.Host == "localhost" || uri.Host == "~" ? "files" : "cifs");
        physicalParts.AddRange(uri.AbsolutePath.TrimStart('/').Split("/").Select(p => Uri.UnescapeDataString(p)));
        if (uri.Scheme == Uri.UriSchemeFile)
            return FromPath(EntryPath.Absolute(physicalParts.ToArray()));
        physicalParts[1] = uri.Scheme;
        return FromPath(EntryPath.Absolute(physicalParts.ToArray()));
    }

    /// <summary>
    /// Returns a <see cref="string" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="string" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        switch (Type)
        {
            case StorageType.Online:
                return Server?.ToString() ?? "http://*";

            // Only the volume ID is written, so a physical path held by a local replication
            // descriptor is not kept in the text; a null VolumeID yields null.
            case StorageType.LocalReplication:
                return VolumeID;

            case StorageType.DiskFirstBackup:
            case StorageType.ServerExtraction:
                // Index 1 is the segment after the host, which FromPhysicalPath-style paths hold
                // as the protocol ("files", "cifs" or another scheme); ParseLiteral builds paths
                // the same way, so both must keep this layout to round-trip.
                var scheme = PhysicalStoragePath[1];
                switch (scheme)
                {
                    case "files":
                    case "cifs":
                        scheme = "file";
                        break;
                }
                var parts = PhysicalStoragePath.Parts.ToList();
                // "~" stands for the local machine; ParseLiteral maps both "~" and "localhost"
                // back to "localhost".
                if (parts[0] == "~")
                    parts[0] = "localhost";
                parts.RemoveAt(1);
                return $"{scheme}://{string.Join("/", parts)}";
        }

        // Any other type gives an empty string, which ParseLiteral does not turn back into a
        // descriptor.
        return "";
    }

    /// <summary>
    /// Gets the literal parameter.
    /// </summary>
    /// <returns></returns>
    public string ToLiteralParameter()
        => ToString();

    /// <summary>
    /// Creates a storage folder name from the account name, the current UTC time and the storage type
    /// </summary>
    /// <param name="accountName">The account name</param>
    /// <param name="storageType">Type of the storage</param>
    /// <returns>The storage folder name</returns>
    private static string CreateStorageName(string accountName, StorageType storageType)
    {
        var storageShortType = GetStorageShortType(storageType);
        // The timestamp is UTC and second-precise, so two storages created for the same account
        // within one second get the same name.
        return $"{accountName}~{Time.Now.DateTimeUtc:yyyyMMdd\\THHmmssZ}~{storageShortType}";
    }

    /// <summary>
    /// Gets the one-letter code of a storage type
    /// </summary>
    /// <param name="storageType">Type of the storage</param>
    /// <returns>The storage type code</returns>
    private static string GetStorageShortType(StorageType storageType)
    {
        switch (storageType)
        {
            case StorageType.DiskFirstBackup:
                return "F";
            case StorageType.ServerExtraction:
                return "E";
        }
        // Only first backup and extraction storages have named folders; other types throw.
        throw new ArgumentOutOfRangeException(nameof(storageType), storageType, null);
    }

    /// <summary>
    /// Gets the target storage descriptor from a log
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <param name="kernelType">Type of the kernel.</param>
    /// <returns></returns>
    public static StorageDescriptor9 FromTargetEntry(Log9Entry entry, OSKernelType kernelType)
    {
        if (entry == null)
            return null;
        // Checks run in order, so an entry descending from several events takes the first match.
        if (entry.IsSameOrDescendantOf(Event9.TransferAssessmentTargetVolumeNotFound))
            return new StorageDescriptor9(StorageType.LocalReplication);
        if (entry.IsSameOrDescendantOf(Event9.TransferAssessmentTargetDiskFirstBackup))
            return new StorageDescriptor9(StorageType.DiskFirstBackup, physicalStoragePath: entry.TryGet<PathValue>("", kernelType).Value);
        if (entry.IsSameOrDescendantOf(Event9.TransferAssessmentTargetDiskRestore))
            return new StorageDescriptor9(StorageType.ServerExtraction, physicalStoragePath: entry.TryGet<PathValue>("", kernelType).Value);
        if (entry.IsSameOrDescendantOf(Event9.TransferAssessmentTargetLocalPath))
            return new StorageDescriptor9(StorageType.LocalReplication, physicalStoragePath: entry.TryGet<PathValue>("", kernelType).Value);
        if (entry.IsSameOrDescendantOf(Event9.TransferAssessmentTargetLocalVolume))
        {
            var volumeID = entry.TryGet<RawValue>().Value;
            return new StorageDescriptor9(StorageType.LocalReplication, volumeId: volumeID);
        }
        if (entry.IsSameOrDescendantOf(Event9.TransferAssessmentTargetNoLocal))
            return new StorageDescriptor9(StorageType.LocalReplication);
        if (entry.IsSameOrDescendantOf(Event9.TransferAssessmentTargetOnline))
            return Online();
        // Entries not about a transfer target give null, the same as a null entry.
        return null;
    }
}

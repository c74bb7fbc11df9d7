using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Objects.Storage;

[DataContract(Name = "StorageDescriptor")]
public partial class StorageDescriptor9 : ILiteralParameter, ILiteralParameterFactory
{
    public const string OnlineScheme = "prilanix";

    private StorageDescriptor9(StorageType type, string accountName = null!, Uri server = null!, EntryPath storagePath = null!, DateTime? creationDate = null, string volumeID = null!)
    {
        Server = server;
        PhysicalStoragePath = storagePath;
        Type = type;
        AccountName = accountName;
        CreationDate = creationDate;
        VolumeID = volumeID;
    }

    private StorageDescriptor9(StorageDescriptor9 original)
    {
        if (original != null)
        {
            Server = original.Server;
            PhysicalStoragePath = original.PhysicalStoragePath;
            Type = original.Type;
            AccountName = original.AccountName;
            CreationDate = original.CreationDate;
            VolumeID = original.VolumeID;
        }
    }

    /// <summary>
    /// Server URL (may be null)
    /// </summary>
    [DataMember(Name = "Server", EmitDefaultValue = false)]
    public Uri Server { get; init; }

    /// <summary>
    /// Physical storage path
    /// </summary>
    [DataMember(Name = "Storage", EmitDefaultValue = false)]
    public EntryPath PhysicalStoragePath { get; init; }

    /// <summary>
    /// Volume ID (only for virtual witness)
    /// </summary>
    [DataMember(Name = "VolumeID", EmitDefaultValue = false)]
    public string VolumeID { get; init; }

    /// <summary>
    /// Type
    /// </summary>
    [DataMember(Name = "Type", EmitDefaultValue = false)]
    public StorageType Type { get; init; }

    /// <summary>
    /// Nickname
    /// </summary>
    [DataMember(Name = "Account", EmitDefaultValue = false)]
    public string AccountName { get; init; }

    /// <summary>
    /// Creation date
    /// </summary>
    [DataMember(Name="Creation", EmitDefaultValue = false)]
    public DateTime? CreationDate { get; init; }

    /// <summary>
    /// The path that names this storage, as <see cref="From"/> reads it back: a box by its server's URI, the online
    /// storage by a path named "storage", a volume by its ID under the volumes protocol, other storages by their physical path.
    /// </summary>
    public EntryPath Path => Type switch
    {
        StorageType.OnBox when Server != null => EntryPath.FromUri(Server),
        StorageType.Online or StorageType.OnBox => (Server != null ? EntryPath.FromUri(Server) : EntryPath.Absolute(EntryPath.LocalHostName, OnlineScheme)) / "storage",
        StorageType.LocalReplication when PhysicalStoragePath is null => EntryPath.Absolute(EntryPath.LocalHostName, EntryPath.VolumeProtocol, VolumeID),
        _ => PhysicalStoragePath
    };

    /// <summary>
    /// Creates the descriptor from a path (or returns an online descriptor if there is no path, and may throw exceptions if the path is invalid).
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <returns></returns>
    public static StorageDescriptor9 From(EntryPath filePath)
    {
        if (filePath is null)
            return Online();
        return FromPath(filePath);
    }

    /// <summary>
    /// Creates the descriptor from volume.
    /// </summary>
    /// <param name="volumeID">The volume ID.</param>
    /// <param name="targetPath">The target path.</param>
    /// <returns></returns>
    public static StorageDescriptor9 FromVolume(string volumeID, EntryPath targetPath)
        => new StorageDescriptor9(StorageType.LocalReplication, null!, null!, targetPath, null, volumeID);

    /// <summary>
    /// Creates an online descriptor.
    /// </summary>
    /// <param name="server">The server.</param>
    /// <returns></returns>
    public static StorageDescriptor9 Online(Uri server = null!, bool isOnBox = false)
    {
        if (isOnBox)
            return new StorageDescriptor9(StorageType.OnBox, null!, server, null!, null);
        return new StorageDescriptor9(StorageType.Online, null!, server, null!, null);
    }

    private static StorageDescriptor9? TryParseHalfDataRozo(EntryPath entryPath)
    {
        // Folder names have the form account~timestamp or account~timestamp~letter, so anything
        // with fewer than two or more than three '~'-separated parts is not a first-backup or
        // extraction folder and yields null.
        var literals = entryPath.Name.Split('~');
        if (literals.Length < 2 || literals.Length > 3)
            return null!;
        // Dashes are stripped before the ISO parse so both the dashed and the compact timestamp
        // forms are accepted; a date that fails to parse leaves CreationDate null rather than
        // rejecting the folder.
        var creationDate = DateTimeUtility.TryParseIso(literals[1].Replace("-", ""))?.ToUniversalTime();
        StorageType storageType;
        if (literals.Length >= 3)
        {
            var type = literals[2];
            if (type.StartsWith("E"))
                storageType = StorageType.ServerExtraction;
            else if (type.StartsWith("F"))
                storageType = StorageType.DiskFirstBackup;
            else
                return null!;
        }
        else
        {
            // old presentation, no E/F prefixes
            var numberOfDashes = literals[1].Count(c => c == '-');
            // Without a type letter, the dash count in the timestamp decides the type: four dashes
            // means a server extraction, none means a disk-first backup, and any other count is
            // rejected.
            if (numberOfDashes == 4)
                storageType = StorageType.ServerExtraction;
            else if (numberOfDashes == 0)
                storageType = StorageType.DiskFirstBackup;
            else
                return null!;
        }
        // The first '~' part becomes the account name, and the whole path is kept as the physical
        // storage path.
        return new StorageDescriptor9(storageType, literals[0], null!, entryPath, creationDate);
    }

    /// <summary>
    /// Tries to parse a pure file path (e.g. on the same box).
    /// </summary>
    /// <param name="entryPath">Entry path.</param>
    /// <returns></returns>
    private static StorageDescriptor9 TryParseVolumeRozo(EntryPath entryPath)
        => new StorageDescriptor9(StorageType.LocalReplication, null!, null!, entryPath);

    /// <summary>
    /// Makes a descriptor for disk-first backup
    /// </summary>
    /// <param name="parentFolder">The parent folder.</param>
    /// <param name="accountName">Name of the account.</param>
    /// <returns></returns>
    public static StorageDescriptor9 ForDiskFirstBackup(EntryPath parentFolder, string accountName)
    {
        var storagePath = parentFolder / NamePart(accountName, StorageType.DiskFirstBackup);
        return new StorageDescriptor9(StorageType.DiskFirstBackup, accountName, null!, storagePath);
    }

    /// <summary>
    /// Makes a descriptor for server extraction
    /// </summary>
    /// <param name="parentFolder">The parent folder.</param>
    /// <param name="accountName">Name of the account.</param>
    /// <returns></returns>
    public static StorageDescriptor9 ForExtraction(EntryPath parentFolder, string accountName)
    {
        var storagePath = parentFolder / NamePart(accountName, StorageType.ServerExtraction);
        return new StorageDescriptor9(StorageType.ServerExtraction, accountName, null!, storagePath);
    }

    /// <summary>
    /// Parses the literal.
    /// </summary>
    /// <param name="literalDescriptor">The literal descriptor.</param>
    /// <returns></returns>
    public static StorageDescriptor9 ParseLiteral(string literalDescriptor)
    {
        // Wildcard online literals map to the default online descriptor with no server, the same
        // form ToString emits for an online descriptor with a null Server.
        if (literalDescriptor is "http://*" or $"{OnlineScheme}://*")
            return Online();

        if (!Uri.TryCreate(literalDescriptor, UriKind.Absolute, out var literalParsed))
        {
            // A non-URI made only of letters, digits, '-' and '\' is taken as a bare volume ID
            // with no target path; anything else returns null.
            if (literalDescriptor.All(c => char.IsLetterOrDigit(c) || c == '-' || c == '\\'))
                return FromVolume(literalDescriptor, null!);

            return null!;
        }

        if (literalParsed.Scheme == Uri.UriSchemeHttp || literalParsed.Scheme == Uri.UriSchemeHttps || literalParsed.Scheme == OnlineScheme)
            return new StorageDescriptor9(StorageType.Online, null!, literalParsed, null!, null);

        var absolutePath = new List<string>();
        // Paths are built as host/protocol/directories; "~" and "localhost" both become the local
        // host with the "file" protocol, and other hosts default to "cifs".
        if (literalParsed.Host == "localhost" || literalParsed.Host == "~")
        {
            absolutePath.Add("localhost");
            absolutePath.Add("file");
        }
        else
        {
            absolutePath.Add(literalParsed.Host);
            absolutePath.Add("cifs");
        }

        absolutePath.AddRange(literalParsed.AbsolutePath.TrimStart('/').Split("/").Select(p => Uri.UnescapeDataString(p)));
        if (literalParsed.Scheme == Uri.UriSchemeFile)
            return FromPath(EntryPath.Absolute(absolutePath));

        // For schemes other than file, http, https and the online scheme, the URI scheme replaces
        // the default protocol in the second part.
        absolutePath[1] = literalParsed.Scheme;
        return FromPath(EntryPath.Absolute(absolutePath));
    }

    /// <summary>
    /// Override to <c>ToString()</c>.
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        switch (Type)
        {
            // OnBox has no literal form and returns an empty string, so it cannot be rebuilt from
            // its ToString output.
            case StorageType.OnBox:
                return "";
            case StorageType.Online:
                return $"{Server?.ToString() ?? "http://*"}";
            case StorageType.LocalReplication:
                return PhysicalStoragePath.LiteralUri;
            case StorageType.DiskFirstBackup:
                return GetLiteralDescriptor();
            case StorageType.ServerExtraction:
                return GetLiteralDescriptor();
            default:
                return "";
        }
    }

    static ILiteralParameter ILiteralParameterFactory.FromLiteral(string literal)
        => FromLiteral(literal);

    /// <summary>
    /// From literal (parameter specific).
    /// </summary>
    /// <param name="literal">The literal descriptor.</param>
    /// <returns></returns>
    public static StorageDescriptor9 FromLiteral(string literal)
        => ParseLiteral(literal);

    private string GetLiteralDescriptor()
    {
        // The second path part holds the protocol; "files" and "cifs" are both written as the file
        // scheme, so the literal does not keep which one it was.
        var protocol = PhysicalStoragePath[1];
        switch (protocol)
        {
            case "files":
            case "cifs":
                protocol = "file";
                break;
        }

        var hostAndDirectory = PhysicalStoragePath.Parts.ToList();
        if (hostAndDirectory[0] == @"~")
            hostAndDirectory[0] = "localhost";

        // The protocol part is dropped so the literal reads as host/directories after the scheme,
        // the reverse of the layout ParseLiteral builds.
        hostAndDirectory.RemoveAt(1);
        return $"{protocol}://{string.Join("/", hostAndDirectory)}";
    }

    public string ToLiteralParameter() => ToString();

    /// <summary>
    /// For example account "bob" at 2024-03-05 14:07:09 UTC gives "bob~20240305T140709Z~F", which
    /// TryParseHalfDataRozo reads back through the three-part branch.
    /// </summary>
    private static string NamePart(string accountName, StorageType storageType)
        => $"{accountName}~{Time.Now.DateTimeUtc:yyyyMMdd\\THHmmssZ}~{GetPresentationLetter(storageType)}";

    private static string GetPresentationLetter(StorageType storageType)
    {
        switch (storageType)
        {
            case StorageType.DiskFirstBackup:
                return "F";
            case StorageType.ServerExtraction:
                return "E";
            default:
                // Only the two folder-based types have a presentation letter.
                throw new ArgumentOutOfRangeException(nameof(storageType), storageType, null);
        }
    }
    /// <summary>
        /// Creates a descriptor from the <see cref="EntryPath"/>.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <returns></returns>
        public static StorageDescriptor9 FromPath(EntryPath entryPath)
        {
            // A path ending in "storage" is treated as the online store, same as a null path.
            if (entryPath is null || entryPath.Name == "storage")
                return Online();
            // Host and protocol must both be present before the protocol switch is read.
            if (entryPath.Length < 2)
                throw new ArgumentException($"Invalid path: {entryPath}", nameof(entryPath));

            switch (entryPath.Protocol)
            {
                case OnlineScheme:
                    {
                        // An online path that names a host maps to OnBox with that host's URI;
                        // without a host it is the default online descriptor.
                        if (entryPath.Host != null)
                            return Online(entryPath.Uri, true);
                        return Online();
                    }
                case "volumes":
                    return FromVolume(entryPath.Parts.Last(), entryPath);

                default:
                    {
                        // Folders that do not match the account~timestamp naming fall back to
                        // local replication of the same path, so the default case never returns
                        // null.
                        var descriptor = TryParseHalfDataRozo(entryPath);
                        descriptor ??= TryParseVolumeRozo(entryPath);
                        return descriptor;
                    }
            }
        }
}

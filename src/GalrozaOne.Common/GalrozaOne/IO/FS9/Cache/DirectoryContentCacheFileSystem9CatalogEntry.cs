using System.Collections.Immutable;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using GalrozaOne.IO.FS9.Catalog;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9.Cache;

/// <summary>
/// Entry in <see cref="EntryVersionCatalog"/>
/// </summary>
[DataContract(Name = "DirectoryContentCacheFileSystem9CatalogEntry")]
public sealed record DirectoryContentCacheFileSystem9CatalogEntry : IEntryCatalogEntry
{
    /// <summary>
    /// Null means no version list is held, which is distinct from an empty list.
    /// </summary>
    private readonly ImmutableArray<EntryVersionInformation>? versions;

    /// <summary>
    /// Initializes a new instance of the <see cref="DirectoryContentCacheFileSystem9CatalogEntry"/> class.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="versions">The versions.</param>
    /// <param name="latestVersion">The latest version.</param>
    /// <param name="isDirectory">if set to <c>true</c> [is directory].</param>
    /// <param name="expiry">The expiry.</param>
    public DirectoryContentCacheFileSystem9CatalogEntry(EntryPath entryPath, IEnumerable<EntryVersionInformation>? versions, EntryVersionEvent? latestVersion, bool isDirectory, DateTime? expiry = null)
    {
        Path = entryPath;
        // Path has no DataMember, so only Name is serialised.
        Name = entryPath.Name;
        IsDirectory = isDirectory;
        // Versions is assigned before the latestVersion argument so that a non-null argument
        // replaces the latest value derived from the versions rather than being overwritten by it.
        Versions = versions is null ? null : ImmutableCollectionsMarshal.AsImmutableArray(versions.ToArray());
        if (latestVersion is not null)
            LatestVersion = ImmutableCollectionsMarshal.AsImmutableArray(new[] { latestVersion });
        Expiry = expiry;
    }

    /// <summary>
    /// Gets the path.
    /// </summary>
    public EntryPath Path { get; init; }

    /// <summary>
    /// Gets the name.
    /// </summary>
    [DataMember(Name = "Name")]
    public string Name { get; init; }

    /// <summary>
    /// Gets the latest versions.
    /// </summary>
    public ImmutableArray<EntryVersionEvent>? LatestVersion { get; init; }

    /// <summary>
    /// Gets the latest versions serializable.
    /// </summary>
    [DataMember(Name = "Latest", EmitDefaultValue = false)]
    public ImmutableArray<EntryVersionEvent>? SerializableLatestVersion
    {
        // Serialisation emits a shallow clone of each event rather than the stored instances.
        get => LatestVersion?.Select(entry => entry.ShallowClone()).ToImmutableArray();
        // Writes LatestVersion directly, without touching Versions.
        init => LatestVersion = value;
    }

    /// <summary>
    /// Gets the versions (optional usually)
    /// </summary>
    public ImmutableArray<EntryVersionInformation>? Versions
    {
        get => versions;
        init
        {
            versions = value?.OrderBy(v => v.Version).ToImmutableArray();
            // Setting Versions always overwrites LatestVersion with the highest version after
            // sorting. An empty list gives an empty LatestVersion, which IsDeleted treats as
            // deleted. Null versions give a null LatestVersion.
            LatestVersion = versions.HasValue ? ImmutableCollectionsMarshal.AsImmutableArray(versions.Value.TakeLast(1).ToArray<EntryVersionEvent>()) : null;
        }
    }

    /// <summary>
    /// Gets the versions.
    /// </summary>
    /// <returns>Versions</returns>
    public ImmutableArray<EntryVersionInformation>? GetVersions() => versions;

    /// <summary>
    /// Gets a value indicating whether this instance is directory.
    /// </summary>
    [DataMember(Name = "IsDir", EmitDefaultValue = false)]
    public bool IsDirectory { get; init; }

    /// <summary>
    /// Gets a value indicating whether this instance is deleted.
    /// </summary>
    public bool IsDeleted => LatestVersion?.SingleOrDefault()?.State.HasAny(EntryState.Deleted) ?? true;

    /// <summary>
    /// Gets the expiry.
    /// </summary>
    [DataMember(Name = "Expiry", EmitDefaultValue = false)]
    public DateTime? Expiry { get; init; }

    /// <inheritdoc />
    public override string ToString()
        => $"Path={Path} Latest={LatestVersion switch { null => "none", { Length: 0 } => "[]", _ => (object)LatestVersion.Value[0].Version } } Expiry={Expiry} IsDir={IsDirectory} IsDel={IsDeleted}";
}

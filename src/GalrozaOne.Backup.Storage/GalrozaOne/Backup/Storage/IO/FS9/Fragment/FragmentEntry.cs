using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.Serialization;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;
/// <summary>
/// Fragmented filesystem entry (file or directory)
/// <remarks>Can be serialized</remarks>
/// </summary>
[DataContract(Name = "FragmentEntry")]
public class FragmentEntry : ParentedEntryPath
{
    private readonly EntryPath backingDirectoryEntryPath;
    private IReadOnlyDictionary<DateTime, IReadOnlyList<FragmentEntryVersionInformation>>? versionsCacheByDate;
    private ImmutableArray<FragmentEntryVersionInformation>? versionsCache;

    /// <summary>
    /// Initializes a new instance of the <see cref="FragmentEntry" /> class.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="backingDirectoryPath">The backing directory path.</param>
    /// <param name="versions">The versions.</param>
    /// <param name="parent">The parent.</param>
    public FragmentEntry(string name, EntryPath backingDirectoryPath, IEnumerable<FragmentEntryVersionInformation>? versions, FragmentEntry? parent)
        : base(parent, name)
    {
        FullBackingDirectoryPath = backingDirectoryPath;
        // A null version list stays null and leaves the entry without a version history.
        UnorderedVersions = versions?.ToImmutableArray();
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="FragmentEntry" /> class.
    /// </summary>
    /// <param name="backingDirectoryPath">The backing directory path.</param>
    /// <param name="versionInformations">The version informations.</param>
    public FragmentEntry(EntryPath backingDirectoryPath, IEnumerable<FragmentEntryVersionInformation>? versionInformations)
        : base(true)
    {
        FullBackingDirectoryPath = backingDirectoryPath;
        UnorderedVersions = versionInformations?.ToImmutableArray();
    }
    /// <summary>
    /// Gets the full backing directory.
    /// </summary>
    /// <value>The full backing directory.</value>
    [DataMember(Name = "FullBackingDirectoryPath")]
    public EntryPath FullBackingDirectoryPath
    {
        get => backingDirectoryEntryPath;
        init => backingDirectoryEntryPath = value;
    }

    internal bool HasVersions() => VersionsByDate != null;

    /// <summary>
    /// Attaches the versions that were loaded without a file system (from a cache) to this one.
    /// </summary>
    internal void RefreshIfNeeded(FragmentFileSystem9 fragmentFileSystem9, TransactionSource? source, IdentitySource? identitySource)
        => ApplyVersions(fragmentFileSystem9, source, identitySource);

    /// <summary>
    /// Tells whether this entry is the root of the fragment file system.
    /// </summary>
    internal bool IsFragmentRoot() => Length == 0;

    /// <summary>
    /// Historical of versions.
    /// </summary>
    public IReadOnlyDictionary<DateTime, IReadOnlyList<FragmentEntryVersionInformation>>? VersionsByDate
    {
        get
        {
            SimplifyVersions();
            return versionsCacheByDate;
        }
    }

    private void SetVersionsByDate(IReadOnlyDictionary<DateTime, IReadOnlyList<FragmentEntryVersionInformation>>? value)
    {
        versionsCacheByDate = value;
    }

    /// <summary>
    /// Gets the versions.
    /// </summary>
    /// <value>The versions.</value>
    [DataMember(Name = "UnorderedVersions", EmitDefaultValue = false)]
    public ImmutableArray<FragmentEntryVersionInformation>? UnorderedVersions
    {
        get
        {
            SimplifyVersions();
            var versionsByDate = VersionsByDate;
            // Returns one version per date, not every stored one. Dictionary order is not date
            // order.
            return versionsByDate?.Values.Select(GetValidVersion).ToImmutableArray();
        }
        // Each assignment replaces the previous history; the set is grouped by date on the next read.
        set { versionsCache = value; SetVersionsByDate(null); }
    }

    /// <summary>
    /// Gets the parent.
    /// </summary>
    /// <value>The parent.</value>
    public new FragmentEntry? Parent => (FragmentEntry?)base.Parent;

    private void SimplifyVersions()
    {
        var unorderedVersions = versionsCache;
        if (unorderedVersions is null)
            return;
        // replace it, before the cache is cleared, so a read meanwhile finds one or the other
        SetVersionsByDate(CreateImmutableVersions(unorderedVersions));
        // and clear cache
        versionsCache = null;
    }

    private ImmutableDictionary<DateTime, IReadOnlyList<FragmentEntryVersionInformation>>? CreateImmutableVersions(IEnumerable<FragmentEntryVersionInformation>? versions)
    {
        // Null stays null, so HasVersions reports false rather than an empty history.
        if (versions == null)
            return null;
        var versionsList = versions.Read();
        // tells the entry for each version
        versionsList.ForEach(v => v.Entry = this);
        // Versions sharing the same Version date go into one list, which GetValidVersion later
        // narrows to a single entry.
        return versionsList?.GroupBy(v => v.Version).ToImmutableDictionary(g => g.Key, g => (IReadOnlyList<FragmentEntryVersionInformation>)g.List());
    }

    /// <summary>
    /// Gets the correct version in case of conflicts.
    /// </summary>
    /// <param name="conflictVersions">The conflict versions.</param>
    /// <returns></returns>
    public static FragmentEntryVersionInformation GetValidVersion(IEnumerable<FragmentEntryVersionInformation> conflictVersions)
    {
        // The lowest Flags value wins, and OrderBy is stable, so ties keep input order. Empty
        // input throws from First; groups built by CreateImmutableVersions are never empty.
        return conflictVersions.OrderBy(v => v.Flags).First();
    }

    /// <summary>
    /// Gets a value indicating whether this instance is serializable.
    /// </summary>
    /// <value><c>true</c> if this instance is serializable; otherwise, <c>false</c>.</value>
    public override bool IsSerializable => false;

    internal void ApplyVersions(FragmentFileSystem9 fragmentFileSystem9, TransactionSource source, IdentitySource identitySource)
    {
        // Only versions held in versionsCache are attached to the file system; grouped versions
        // are left alone.
        if (versionsCache is null) return;
        versionsCache.Value.ForEach(v => v.Attach(fragmentFileSystem9, source, identitySource));
    }
}

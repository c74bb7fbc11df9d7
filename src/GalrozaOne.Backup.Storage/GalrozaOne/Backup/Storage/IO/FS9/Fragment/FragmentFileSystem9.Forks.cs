using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.IO;
using GalrozaOne.IO.Factory;
using GalrozaOne.Serialization;


using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Security.Cryptography;

// ReSharper disable InconsistentNaming

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

/// <summary>
/// File system on top of any file system, splitting files for storage usage
/// </summary>
public partial class FragmentFileSystem9 : FileSystem9<FragmentEntry>, IServiceProvider, IPurgeFileSystem9, IAuditFileSystem9, IAttributesFileSystem9, ICopyFileSystem9, IFragmentFileSystem9, ICheckFileSystem, IBatchFileSystem9
{
    /// <summary>
    /// Makes sure a directory exists (the system directory of a <see cref="FragmentFileSystem9"/>).
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns><code>true</code> if directory has been created</returns>
    private (EntryPath, bool) GetOrCreateDirectory(EntryPath path)
    {
        try
        {
            // SingleOrDefault throws if two children match the name under the platform's name
            // comparison. For example, on a case-insensitive system "Sys" and "sys" would both
            // match. A missing root is treated the same as not found.
            var found = ((IComponentSystem9)GetInnerFileSystem()).GetChildren(EntryPath.Relative(), EntryAccess.Read)
                .SingleOrDefault(e => string.Equals(path.Name, e.Name, GalrozaOne.SystemEnvironment.FileSystemNameComparison));
            // The entry found in the inner file system is returned instead of the requested path,
            // so its stored name casing is kept.
            if (found != null)
                return (found, false);
        }
        catch (FileSystem9EntryNotFoundException)
        {
        }
        // This is reached both when the lookup found nothing and when the listing itself reported
        // not found.
        GetInnerFileSystem().CreateDirectory(path);
        return (path, true);
    }

    /// <inheritdoc />
    [SuppressMessage("Simplification", "HAA0101:Array allocation for params parameter", Justification = "<Pending>")]
    public override EntryStream Create(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, EntryVersionType type = EntryVersionType.File,
        EntryVersionAttributes attributes = EntryVersionAttributes.None,
        TransactionSource transactionSource = null, IdentitySource identitySource = null, ulong? length = null, EntryVersionInformation previousVersion = null)
    {
        // The advised call is located by reflection from this exact parameter type list. The list
        // must match, in order, the signatures of Create and of the two private members named
        // here. Otherwise GetMethod returns null and reading MethodHandle throws.
        var parameterTypes = new[] { typeof(AnyPath), typeof(DateTime?), typeof(EntryAccess), typeof(EntryVersionType), typeof(EntryVersionAttributes), typeof(TransactionSource), typeof(IdentitySource), typeof(ulong?), typeof(EntryVersionInformation) };
        // The argument array is positional and must follow parameterTypes one for one.
        return (EntryStream)AdviceInvoker.ProceedWithArgs(this, new object[] { path, version, access, type, attributes, transactionSource, identitySource, length, previousVersion },
            typeof(FragmentFileSystem9).GetMethod("Create", parameterTypes).MethodHandle,
            typeof(FragmentFileSystem9).GetMethod("CreateMainFork", BindingFlags.NonPublic | BindingFlags.Instance, null, parameterTypes, null).MethodHandle,
            typeof(FragmentFileSystem9).GetMethod("InvokeCreateMainFork", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(object), typeof(object[]) }, null).MethodHandle);
    }

    /// <inheritdoc />
    [SuppressMessage("Simplification", "HAA0101:Array allocation for params parameter", Justification = "<Pending>")]
    public override EntryStream CreateFork(EntryStream entryStream, EntryForkID entryFork, EntryAccess access = EntryAccess.Write, TransactionSource transactionSource = null, IdentitySource identitySource = null, ulong? length = null, EntryVersionInformation previousVersion = null)
    {
        // The same positional contract as Create applies here, with the fork-specific parameter
        // list.
        var parameterTypes = new[] { typeof(EntryStream), typeof(EntryForkID), typeof(EntryAccess), typeof(TransactionSource), typeof(IdentitySource), typeof(ulong?), typeof(EntryVersionInformation) };
        return (EntryStream)AdviceInvoker.ProceedWithArgs(this, new object[] { entryStream, entryFork, access, transactionSource, identitySource, length, previousVersion },
            typeof(FragmentFileSystem9).GetMethod("CreateFork", parameterTypes).MethodHandle,
            typeof(FragmentFileSystem9).GetMethod("CreateFork2", BindingFlags.NonPublic | BindingFlags.Instance, null, parameterTypes, null).MethodHandle,
            typeof(FragmentFileSystem9).GetMethod("InvokeCreateFork", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(object), typeof(object[]) }, null).MethodHandle);
    }

    /// <summary>
    /// Opens (or creates) a fork.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="forkID">The fork identifier.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <param name="previousVersion">Previous entry version</param>
    /// <returns>A <code>Stream</code></returns>
    private Stream GetForkStream(FragmentVersionEntry path, EntryForkID forkID, TransactionSource transactionSource, IdentitySource identitySource, EntryVersionInformation previousVersion)
    {
        var session = path;
        var fork = session.FindFork(forkID);
        // An existing fork is reused. Only an absent one is added to the session with the given
        // transaction, identity and previous version.
        fork ??= session.AddFork(this, forkID, transactionSource, identitySource, previousVersion);
        // The fork is handed out through StreamRetainer instead of directly.
        return StreamRetainer.Retain(fork);
    }

    /// <inheritdoc />
    [SuppressMessage("Simplification", "HAA0101:Array allocation for params parameter", Justification = "<Pending>")]
    public override EntryStream Open(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read,
        TransactionSource transactionSource = null, IdentitySource identitySource = null)
    {
        // This type list must match both Open and OpenMainFork, because both are resolved from it.
        var parameterTypes = new[] { typeof(AnyPath), typeof(DateTime?), typeof(EntryAccess), typeof(TransactionSource), typeof(IdentitySource) };
        return (EntryStream)AdviceInvoker.ProceedWithArgs(this, new object[] { path, version, access, transactionSource, identitySource },
            typeof(FragmentFileSystem9).GetMethod("Open", parameterTypes).MethodHandle,
            typeof(FragmentFileSystem9).GetMethod("OpenMainFork", BindingFlags.NonPublic | BindingFlags.Instance, null, parameterTypes, null).MethodHandle,
            typeof(FragmentFileSystem9).GetMethod("InvokeOpenMainFork", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(object), typeof(object[]) }, null).MethodHandle);
    }

    /// <inheritdoc />
    public override IEnumerable<EntryPath> GetChildren(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource transactionSource = null, IdentitySource identitySource = null)
    {
        // The type list must match both GetChildren and GetEntryPaths.
        var parameterTypes = new[] { typeof(AnyPath), typeof(EntryAccess), typeof(TransactionSource), typeof(IdentitySource) };
        return (IEnumerable<EntryPath>)AdviceInvoker.ProceedWithArgs(this, new object[] { path, access, transactionSource, identitySource },
            typeof(FragmentFileSystem9).GetMethod("GetChildren", parameterTypes).MethodHandle,
            typeof(FragmentFileSystem9).GetMethod("GetEntryPaths", BindingFlags.NonPublic | BindingFlags.Instance, null, parameterTypes, null).MethodHandle,
            typeof(FragmentFileSystem9).GetMethod("InvokeGetEntryPaths", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(object), typeof(object[]) }, null).MethodHandle);
    }

    /// <inheritdoc />
    [return: SuppressMessage("Simplification", "HAA0601:Value type to reference type conversion causing boxing allocation", Justification = "<Pending>")]
    public override ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource transactionSource = null, IdentitySource identitySource = null)
    {
        // The type list must match both GetVersions and GetVersions2. The result is cast back to a
        // nullable array, so a null result means no versions.
        var parameterTypes = new[] { typeof(AnyPath), typeof(EntryAccess), typeof(TransactionSource), typeof(IdentitySource) };
        return (ImmutableArray<EntryVersionInformation>?)AdviceInvoker.ProceedWithArgs(this, new object[] { path, access, transactionSource, identitySource },
            typeof(FragmentFileSystem9).GetMethod("GetVersions", parameterTypes).MethodHandle,
            typeof(FragmentFileSystem9).GetMethod("GetVersions2", BindingFlags.NonPublic | BindingFlags.Instance, null, parameterTypes, null).MethodHandle,
            typeof(FragmentFileSystem9).GetMethod("InvokeGetVersions", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(object), typeof(object[]) }, null).MethodHandle);
    }

    /// <summary>
    /// Gets the entry versions by date.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>Versions dictionnary indexed by date</returns>
    private IReadOnlyDictionary<DateTime, IReadOnlyList<FragmentEntryVersionInformation>> GetVersionsByDate(FragmentEntry entry, TransactionSource transactionSource, IdentitySource identitySource)
    {
        LoadUnorderedVersions(entry, transactionSource, identitySource);
        return entry.VersionsByDate;
    }

    /// <summary>
    /// Ensures the entry is read.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    private void LoadUnorderedVersions(FragmentEntry entry, TransactionSource transactionSource, IdentitySource identitySource)
    {
        // Fragment roots and parentless entries keep their current versions and are never
        // reloaded.
        if (entry.IsFragmentRoot())
            return;
        var parentEntry = entry.Parent;
        if (parentEntry == null)
            return;
        try
        {
            // Versions are reloaded from the parent's listing on every call. A missing child, or a
            // not-found error, clears them to null.
            var fragmentEntry = FindChildEntry(parentEntry, entry.Name, transactionSource, identitySource);
            entry.UnorderedVersions = fragmentEntry?.UnorderedVersions;
        }
        catch (FileSystem9EntryNotFoundException)
        {
            entry.UnorderedVersions = null;
        }
    }

    /// <summary>
    /// Gets the entry version.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <param name="version">The version.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns><code>FragmentEntryVersionInformation</code></returns>
    private FragmentEntryVersionInformation FindValidVersion(FragmentEntry entry, DateTime? version, TransactionSource transactionSource, IdentitySource identitySource)
    {
        var fragmentVersions = GetVersionList(entry, version, transactionSource, identitySource);
        // A null list stays null, so the caller can turn it into a not-found error.
        return fragmentVersions == null ? null : FragmentEntry.GetValidVersion(fragmentVersions);
    }

    /// <summary>
    /// Gets the entry fragment versions.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <param name="version">The version.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns><code>FragmentEntryVersionInformation</code></returns>
    private IReadOnlyList<FragmentEntryVersionInformation> GetVersionList(FragmentEntry entry, DateTime? version, TransactionSource transactionSource, IdentitySource identitySource)
    {
        var dates = GetVersionsByDate(entry, transactionSource, identitySource);
        if (version == null)
        {
            var dateKeys = dates.Keys.ToArray();
            if (dateKeys.Length == 0)
                return null;
            // With no version given, the latest date present is used. For example, with dates A <
            // B, B is used. An entry with no dates yields null.
            version = dateKeys.Max();
        }
        // An unknown date leaves fragmentVersion null rather than throwing.
        dates.TryGetValue(version.Value, out var fragmentVersion);
        return fragmentVersion;
    }

    /// <summary>
    /// Gets the fork default version.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns><code>FragmentEntryVersionInformation</code></returns>
    /// <exception cref="FileSystem9EntryNotFoundException">Version not found</exception>
    private FragmentEntryVersionInformation GetVersionOrThrow(AnyPath path, DateTime? version, TransactionSource transactionSource, IdentitySource identitySource)
    {
        // Both a missing entry and a missing version end as FileSystem9EntryNotFoundException.
        return FindValidVersion(GetExistingEntry(path, transactionSource, identitySource), version, transactionSource, identitySource)
               ?? throw new FileSystem9EntryNotFoundException("Version not found");
    }

    /// <inheritdoc />
    [return: SuppressMessage("Simplification", "HAA0601:Value type to reference type conversion causing boxing allocation", Justification = "<Pending>")]
    [SuppressMessage("Simplification", "HAA0501:Explicit new array type allocation", Justification = "<Pending>")]
    public override IEnumerable<EntryForkInformation> GetForks(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource transactionSource = null, IdentitySource identitySource = null)
    {
        // The type list must match both GetForks and GetForkInformation.
        var parameterTypes = new[] { typeof(AnyPath), typeof(DateTime?), typeof(EntryAccess), typeof(TransactionSource), typeof(IdentitySource) };
        return (IEnumerable<EntryForkInformation>)AdviceInvoker.ProceedWithArgs(this, new object[] { path, version, access, transactionSource, identitySource },
            typeof(FragmentFileSystem9).GetMethod("GetForks", parameterTypes).MethodHandle,
            typeof(FragmentFileSystem9).GetMethod("GetForkInformation", BindingFlags.NonPublic | BindingFlags.Instance, null, parameterTypes, null).MethodHandle,
            typeof(FragmentFileSystem9).GetMethod("InvokeGetForkInformation", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(object), typeof(object[]) }, null).MethodHandle);
    }

#if false // a repeat: the forks of a version are read from its sealed archive by the EnumerateForks that is built
    /// <summary>
    /// Gets the forks.
    /// </summary>
    /// <param name="version">The version.</param>
    /// <param name="isData">if set to <cref key="true"/> data will be provided (not dummy).</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>List of <code>FragmentEntryFork</code></returns>
    [SuppressMessage("Simplification", "HAA0502:Explicit allocation", Justification = "<Pending>")]
    [SuppressMessage("Simplification", "HAA0301:Closure Allocation Source", Justification = "<Pending>")]
    [SuppressMessage("Simplification", "HAA0302:Display class allocation to capture closure", Justification = "<Pending>")]
    [SuppressMessage("Simplification", "HAA0303:Lambda or anonymous method in a generic method allocates a delegate instance", Justification = "<Pending>")]
    internal IEnumerable<FragmentEntryFork> EnumerateForks(FragmentEntryVersionInformation version, bool isData, TransactionSource transactionSource, IdentitySource identitySource)
    {
        // The pattern is computed once for the version and decides whether non-data enumeration
        // reads each reference file for encryption.
        var encryptionPattern = GetEncryptionPattern(version);
        foreach (var fragmentInformation in version.GetForks())
        {
            byte[] data = null;
            EncryptionInformation encryption = null;
            ulong? fragmentSize = null;
            if (isData)
            {
                // With isData set, each fork's bytes are loaded fully into memory. A fork with no
                // data stream keeps null data and null encryption.
                var forkData = GetForkDataStream(fragmentInformation.Path, transactionSource, identitySource);
                if (forkData != null)
                {
                    // The stream is disposed after reading, while its Encryption property is still
                    // read from the same object afterwards.
                    using var entryStream = forkData;
                    data = entryStream.ReadAllBytes();
                    encryption = forkData.Encryption;
                }
            }
            else if (encryptionPattern != null)
            {
                (_, encryption) = ReadForkAndEncryption(this, fragmentInformation.Path, transactionSource, identitySource);
                // A size is derived only when encryption is known and a content size exists. The
                // header length is passed so it can be taken off the stored size.
                if (encryption != null)
                    if (TryGetContentSize(version, fragmentInformation, out var forkSize))
                        fragmentSize = Encodings.GetAssumedOriginalLength(forkSize.Value, encryption.HeaderLength);
            }
            // Forks are produced lazily, so the reads above happen only as the caller enumerates.
            yield return new(version.Name, fragmentInformation, data, encryption, fragmentSize);
        }
    }

#endif

    /// <summary>
    /// Reads the fragment entry.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="path">The path.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>A tuple (created fragment entry, encryption if any)</returns>
    [SuppressMessage("Simplification", "HAA0501:Explicit new array type allocation", Justification = "<Pending>")]
    private (FragmentEntryFork ForkRef, EncryptionInformation Encryption) ReadForkAndEncryption(IFileSystem9 fileSystem, EntryPath path, TransactionSource transactionSource, IdentitySource identitySource)
    {
        try
        {
            // Both streams are disposed when the method leaves, including on the exception path,
            // so the underlying reference file is never left open.
            using var refStream = fileSystem.Open(path, transactionSource: transactionSource, identitySource: identitySource);
            // The reference stream is wrapped in a decrypting reader before deserialization. The
            // encryption header found there is returned to the caller alongside the fork
            // reference.
            using var reader = CreateEncryptedStream(refStream, out var forkEncryption);
            return (serializer.Deserialize<FragmentEntryFork>(reader), forkEncryption);
        }
        // this may happen if EncryptionKey is null but file exists
        catch (CryptographicException) when (EncryptionKey == null)
        {
            // With no key set, an encrypted reference file cannot be read. It is then reported as
            // "no fork and no encryption" instead of failing the whole enumeration. The when
            // filter keeps cryptographic failures propagating whenever a key is present.
            return (null, null);
        }
    }

    /// <summary>
    /// Gets the fragment entry.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="version">The version.</param>
    /// <param name="forkID">The fork identifier.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns><cref key="FragmentEntryFork"/></returns>
    private FragmentEntryFork GetFork(AnyPath path, DateTime? version, EntryForkID forkID, TransactionSource transactionSource, IdentitySource identitySource)
    {
        // A fork identifier that is already a FragmentEntryFork is used as is, which skips version
        // resolution. The path and version arguments are then ignored.
        if (forkID is FragmentEntryFork candidate)
            return candidate;
        // The first fork whose path equals the identifier is used. A missing version or a missing
        // fork each throw not found, with their own messages; an empty main fork is not stored
        // (WriteVersionForks), so a missing one reads as empty data.
        var versionInformation = GetVersionOrThrow(path, version, transactionSource, identitySource);
        return versionInformation.GetForks().FirstOrDefault(fork => forkID.Matches(fork))
               ?? (forkID.IsMainData() && !versionInformation.IsDirectory
                   ? new FragmentEntryFork(versionInformation.Version, EntryForkID.MainData) { Data = Array.Empty<byte>() }
                   : throw new FileSystem9EntryNotFoundException("Fork not found", GetEntryPath(path)));
    }

    /// <inheritdoc />
    [SuppressMessage("Simplification", "HAA0101:Array allocation for params parameter", Justification = "<Pending>")]
    public override EntryStream OpenFork(AnyPath path, EntryForkID entryFork, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource transactionSource = null, IdentitySource identitySource = null)
    {
        // The type list must match both OpenFork and OpenFork2.
        var parameterTypes = new[] { typeof(AnyPath), typeof(EntryForkID), typeof(DateTime?), typeof(EntryAccess), typeof(TransactionSource), typeof(IdentitySource) };
        return (EntryStream)AdviceInvoker.ProceedWithArgs(this, new object[] { path, entryFork, version, access, transactionSource, identitySource },
            typeof(FragmentFileSystem9).GetMethod("OpenFork", parameterTypes).MethodHandle,
            typeof(FragmentFileSystem9).GetMethod("OpenFork2", BindingFlags.NonPublic | BindingFlags.Instance, null, parameterTypes, null).MethodHandle,
            typeof(FragmentFileSystem9).GetMethod("InvokeOpenFork", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(object), typeof(object[]) }, null).MethodHandle);
    }

    /// <summary>
    /// Opens the specified fork data.
    /// Creates a stream on top of fork stream delegates
    /// </summary>
    /// <param name="path"><code>IEntry</code></param>
    /// <param name="fragments">The fragments.</param>
    /// <returns>A new <code>Stream</code> that'll decrypt data with key.</returns>
    [SuppressMessage("Simplification", "HAA0502:Explicit allocation", Justification = "<Pending>")]
    private EntryStream CreateForkStream(FragmentEntry path, FragmentEntryFork fragments, TransactionSource transactionSource, IdentitySource identitySource)
    {
        // A fork with inline data is served from memory as read-only. No fragment stream is built
        // for it.
        if (fragments.Data != null)
            return new(new MemoryStream(fragments.Data, false), path, fragments.Version, fragments);
        // The fork's own fragment size takes priority, so a fork is always read with the size it
        // was written with. WriteFragmentSize is used only when the fork carries no size. The cast
        // to int? means a stored size above int.MaxValue cannot fit this parameter.
        var writeFragmentSize = (int?)fragments.FragmentSize ?? WriteFragmentSize;
        Stream forkStream;
        // Fragments whose version falls in a year before 2022 are read with FragmentStream3, and
        // all later ones with FragmentEntryStream. The version date of the fork therefore decides
        // the stream layout. Changing this threshold changes how existing stored forks are
        // interpreted.
        if (fragments.Version.Year < 2022)
            forkStream = new FragmentStream3(this, path, fragments, writeFragmentSize, transactionSource, identitySource);
        else
            forkStream = new FragmentEntryStream(this, path, fragments, writeFragmentSize, transactionSource, identitySource);
        return new(forkStream, path, fragments.Version, fragments);
    }
}

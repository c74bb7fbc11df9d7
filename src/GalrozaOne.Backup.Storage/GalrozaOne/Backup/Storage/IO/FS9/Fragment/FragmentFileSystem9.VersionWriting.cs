using GalrozaOne.Cache;
using GalrozaOne.IO;
using GalrozaOne.IO.Factory;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Tar;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Serialization;
using GalrozaOne.Time;
using GalrozaOne.Utility;
using GalrozaOne.Values;
using System.Collections.Immutable;
using System.Security.Cryptography;
using System.Text;
using ByteArray = (GalrozaOne.IO.FS9.EntryPath Name, byte[] Data);
using Version = System.DateTime;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

public partial class FragmentFileSystem9 : FileSystem9<FragmentEntry>, IPurgeFileSystem9
{
    #region Compose/decompose

    /// <summary>
    /// Gets the file system and path corresponding to version.
    /// </summary>
    private (IFileSystem9 FileSystem, EntryPath PhysicalPath) ResolveContentLocation(FragmentEntryVersionInformation s,
        TransactionSource transactionSource, IdentitySource identitySource)
    {
        // A previously resolved location is reused. Sealed content is therefore loaded into memory
        // only once per version information object.
        if (s.ContentFileSystem is { } sourceFileSystem && s.ContentPath is { } sourcePath)
            return (sourceFileSystem, sourcePath);
        if(s.Flags.HasAny(FragmentEntryVersionFlags.IsSealed))
        {
            var sealedLocation = CreateTarContent(s, transactionSource, identitySource);
            (s.ContentFileSystem, s.ContentPath) = sealedLocation;
            return sealedLocation;
        }
        var openedLocation = GetBackingLocation(s);
        (s.ContentFileSystem, s.ContentPath) = openedLocation;
        return openedLocation;
    }

    /// <summary>
    /// Gets an opened version content location.
    /// </summary>
    private (IFileSystem9 FileSystem, EntryPath PhysicalPath) GetBackingLocation(FragmentEntryVersionInformation s)
    {
        return (GetInnerFileSystem(), s.BackingPath);
    }

    /// <summary>
    /// Gets a sealed version content location.
    /// </summary>
    private (IFileSystem9 FileSystem, EntryPath PhysicalPath) CreateTarContent(FragmentEntryVersionInformation s,
        TransactionSource transactionSource, IdentitySource identitySource)
    {
        // The whole sealed version file is copied into memory before it is opened as a tar.
        var memoryStream = new MemoryStream();
        using (var stream = GetInnerFileSystem()
            .Open(s.BackingPath, access: EntryAccess.Read, transactionSource: transactionSource, identitySource: identitySource))
            stream.CopyTo(memoryStream);

        RaiseSecondaryPhysicalEvent(memoryStream.Length);

        // The stream must be rewound after copying, or the tar reader would start at the end.
        memoryStream.SeekToBegin();

        // The tar file system owns the memory stream and disposes it.
        var fileSystem = new TarFileSystem9(memoryStream, ownsStream: true);
        return (fileSystem, EntryPath.Relative());
    }

    /// <summary>
    /// Composes the fork backing name from its identifier.
    /// </summary>
    private string GetForkFileName(EntryForkID forkId)
    {
        var encryptedForkName = EncryptName(forkId.Name);
        var encryptedForkType = EncryptName(forkId.Type);
        var forkName = EncodeBase32(encryptedForkName);
        var forkType = EncodeBase32(encryptedForkType);
        var fullForkName = FormatVersionName(forkId.Precedence, forkName, forkType);
        const int maxLength = 220;
        // The name limit is 220 characters. Past it, the encrypted name and type are each replaced
        // by their full hash, marked with a leading "~". Two distinct long names can then share a
        // backing name.
        if (fullForkName.Length <= maxLength)
            return fullForkName;
        // 1/ Let's try to reduce hash ... nah, we don't care about perfect uniqueness
        var hashedForkName = ComputeFullHash(encryptedForkName);
        var hashedForkType = ComputeFullHash(encryptedForkType);
        forkName = "~" + EncodeBase32(hashedForkName);
        forkType = "~" + EncodeBase32(hashedForkType);
        var reducedFullForkName = FormatVersionName(forkId.Precedence, forkName, forkType);
        // 3/ Now if case it's still too long... well, the problem is in a layer above
        if (reducedFullForkName.Length > maxLength)
            throw new FileSystem9Exception("E1933", (EntryPath?)null, (ValueLog9EventDescriptor<PathValue>?)null);
        return reducedFullForkName;
    }

    private static string FormatVersionName(uint precedence, string encryptedForkName, string encryptedForkType)
    {
        var builder = new StringBuilder();
        // The precedence is always eight uppercase hex digits, so 5 becomes "00000005". Names then
        // sort by precedence.
        builder.AppendFormat("{0:X8}", precedence);
        // With no name and no type, the result is only the precedence. A type without a name still
        // gets a "-" for the empty name before the type, giving "00000005--TYPE".
        if (encryptedForkName.IsNullOrEmpty() && encryptedForkType.IsNullOrEmpty())
            return builder.ToString();
        builder.AppendFormat("-{0}", encryptedForkName);
        if (encryptedForkType.IsNullOrEmpty())
            return builder.ToString();
        builder.AppendFormat("-{0}", encryptedForkType);
        return builder.ToString();
    }

    #endregion

    #region Writing

    /// <summary>
    /// Creates the entry (folder and extra meta).
    /// </summary>
    private void CreateEntryVersion(FragmentVersionEntry version, TransactionSource transactionSource, IdentitySource identitySource)
    {
        EnsureFolder();
        (string entryFileName, bool isNew) = BuildBackingName(version.GetPath().Name);
        var folder = GetOrCreateDirectoryEntry(version.GetPath().GetParent(), false, transactionSource, identitySource);
        if (isNew)
            WriteInfoRecord(folder, entryFileName, version.GetPath().Name, transactionSource, identitySource);

        WriteMetadata(version, transactionSource, identitySource);
        // Forks are disposed before being written below. WriteVersionForks still reads their
        // length, hash and fragment references.
        version.DisposeForks();
        WriteVersionForks(version, entryFileName, folder, transactionSource, identitySource);

        // "hackish" for folder
        if (version.GetFlags().HasAny(FragmentEntryVersionFlags.IsFolder))
        {
            var folderPath = folder.FullBackingDirectoryPath / (entryFileName + ".folder");
            GetInnerFileSystem().CreateDirectory(folderPath, access: EntryAccess.Write | EntryAccess.Create,
                transactionSource: transactionSource, identitySource: identitySource);
        }
    }

    /// <summary>
    /// Writes the version file and the fragments of its forks.
    /// </summary>
    private void WriteVersionForks(FragmentVersionEntry version, string entryFileName, FragmentEntry entry,
        TransactionSource transactionSource, IdentitySource identitySource)
    {
        var transaction = transactionSource.NonNull();
        // While the transaction is committing, no version file or fragment is written here.
        if (transaction.State == TransactionSourceState.Commiting)
            return;

        // Every version written here is sealed. Its content is later read back as a tar archive
        // instead of from the backing path.
        var versionFlags = version.GetFlags() | FragmentEntryVersionFlags.IsSealed;
        // perhaps all parts are immediate (stored in version file)
        if (version.Forks.All(p => !p.Item2.HasFragments()))
            versionFlags |= FragmentEntryVersionFlags.HasOnlyImmediateParts;
        // a sealed version is a tar archive, which its ".tar" suffix tells the reader
        var versionFileName = GetVersionBackingFileName(entryFileName, version.GetCreationTime(), versionFlags) + ".tar";
        var versionPath = entry.FullBackingDirectoryPath / versionFileName;
        var pathPrefix = ComputeVersionFolderName(version.GetPath(), version.GetCreationTime());
        var fullPath = GetRelativePath(versionPath);

        var parts = new List<FragmentEntryFork>();
        // Forks are written in precedence order, so the archive lists them in the same order as
        // their names.
        foreach (var (forkId, fork) in version.Forks.OrderBy(p => p.Item1.Precedence))
        {
            // let's not have empty immediate data, it's useless
            if (forkId.IsMainData() && fork.Length == 0)
                continue;
            var versionFork = new FragmentEntryFork(version.GetCreationTime(), forkId)
            {
                Data = fork.GetInlineContent(),
                ForkLength = fork.Length,
                FragmentSize = WriteFragmentSize,
                FragmentReferences = fork.GetFragmentReferences().ToArray(),
            };
            parts.Add(versionFork);
            // The fragments were stored by the fork stream as they were written (WriteFragment);
            // the version file only lists their references.
        }

        {
            // final version
            var versionLength = WriteForkArchive(versionPath, parts, transactionSource, identitySource);
            RaisePhysicalEvent(versionLength);
        }
    }

    /// <summary>
    /// Writes the version descriptor.
    /// </summary>
    /// <param name="path">The output path.</param>
    /// <param name="parts">The parts.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    private long WriteForkArchive(EntryPath path, IEnumerable<FragmentEntryFork> parts,
        TransactionSource transactionSource, IdentitySource identitySource)
    {
        // The archive is built in a temporary stream sized about one fragment plus 10 KiB. It is
        // written to the backing store only after the tar is complete.
        using var tarStream = new TemporaryStream(WriteFragmentSize + UnitsUtility.KiB(10), "version");
        // The tar file system is disposed before the stream is rewound. This flushes the tar
        // structure, while dispose: false keeps the stream itself open.
        using (var fileSystem = new TarFileSystem9(tarStream, ownsStream: false))
            foreach (var part in parts)
                WriteFork(part, fileSystem, transactionSource, identitySource);

        tarStream.SeekToBegin();
        using var stream = GetInnerFileSystem().Create(path, transactionSource: transactionSource, identitySource: identitySource);
        tarStream.CopyTo(stream);
        return tarStream.Length;
    }

    /// <summary>
    /// Writes metadata (the whole parts list).
    /// </summary>
    private void WriteMetadata(FragmentVersionEntry version, TransactionSource transactionSource, IdentitySource identitySource)
    {
        var meta = version.EnsureAttributes(false);

        // With no attributes, no metadata fork is created.
        if (meta == null)
            return;

        var metaStream = GetForkStream(version, new EntryForkID(null!, "Metaﬁle", 0), transactionSource, identitySource, null);
        serializer.Serialize(metaStream, (object)meta);
    }

    /// <summary>
    /// Writes "deleted" version
    /// </summary>
    private void CreateDeletedMarker(FragmentEntry entry, Version? versionDate, TransactionSource transactionSource, IdentitySource identitySource)
    {
        var (entryFileName, isNew) = BuildBackingName(((EntryPath)entry).Name);
        var parentFolder = GetOrCreateDirectoryEntry(((EntryPath)entry).GetParent(), false, transactionSource, identitySource);
        if (isNew)
            WriteInfoRecord(parentFolder, entryFileName, ((EntryPath)entry).Name, transactionSource, identitySource);

        // create a placeholder
        var versionFileName = GetVersionBackingFileName(entryFileName, versionDate ?? Now.DateTimeUtc,
            FragmentEntryVersionFlags.IsDeleted | FragmentEntryVersionFlags.HasOnlyImmediateParts | FragmentEntryVersionFlags.IsSealed);
        var versionPath = parentFolder.FullBackingDirectoryPath / versionFileName;

        // The marker is an empty file. Its meaning lies only in its name, which carries the
        // deleted, immediate-only and sealed flags.
        using var stream = GetInnerFileSystem().Create(versionPath, transactionSource: transactionSource, identitySource: identitySource);
    }

#if false // an older layout (fragments under the version path) that no reader reads; FragmentStream2 stores fragments through WriteFragment
    /// <summary>
    /// Writes the fragments for this fork.
    /// </summary>
    /// <param name="fork">The fork.</param>
    /// <param name="pathPrefix">The root path to the fragment.</param>
    /// <param name="fullPath">The full backing path.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    private void WriteForkData(FragmentStream fork, string pathPrefix, string fullPath,
        TransactionSource transactionSource, IdentitySource identitySource)
    {
        // Fragments are written in batches of up to 1000 per TryWrite call. Each batch raises one
        // physical event per fragment.
        foreach (var fragments in EnumerateForkEntries(fork, pathPrefix, fullPath).Chunk(1000))
        {
            GetInnerFileSystem()
               .TryWrite(fragments.Select(p => (AnyPath: (AnyPath)p.Name, p.Data)),
                    access: EntryAccess.Write | EntryAccess.Create, transactionSource: transactionSource, identitySource: identitySource);

            foreach (var (_, data) in fragments)
                RaisePhysicalEvent(data.Length);
        }
    }

    private static IEnumerable<ByteArray> EnumerateForkEntries(FragmentStream fork,
        string pathPrefix, string fullPath)
    {
        // concatenate all partial entries
        var inputStream = new IncrementalStream(
            false,
            fork.WriteFragments().Select(part =>
            {
                // A part without a signature is a hole. It reads as zeros, up to the fragment size
                // or int.MaxValue when no size is set.
                if (part.Signature == null)
                    return () => (Stream)new ZeroStream(fork.FragmentSize ?? int.MaxValue);
                var dataStream = fork.OpenWriteData(part);
                return () => dataStream;
            }));

        // The concatenated stream is cut into fixed-size chunks. Chunk index N becomes the
        // fragment name index, so fragment 0 starts at byte 0 of the fork.
        return inputStream.Chunk(fork.FragmentSize ?? int.MaxValue).Select((sourceChunk, sourceChunkIndex) =>
        {
            var fragmentPath =
                EntryPath.Combine(fullPath, GetFragmentName(pathPrefix, fork.Name, sourceChunkIndex, 0));
            return (fragmentPath, GetData());

            // ReSharper disable once AccessToDisposedClosure
            byte[] GetData() => sourceChunk.ReadAllBytes();
        });
    }

#endif

    private void WriteFork(FragmentEntryFork part, IFileSystem9 fileSystem,
        TransactionSource transactionSource, IdentitySource identitySource)
    {
        var partPath = GetForkFileName((EntryForkID)part);
        using var stream = fileSystem.Create(EntryPath.Relative(partPath), access: EntryAccess.Write, transactionSource: transactionSource, identitySource: identitySource);
        // A fork is encrypted when the parameters request it for fragmented forks, or whenever it
        // carries fragment data.
        using var streamToWrite = CreateConditionalEncryptedStream(stream, parameters.EncryptFragmentedForks || part.Data != null);
        serializer.Serialize(streamToWrite, part);
    }

    private string ComputeVersionFolderName(EntryPath path, Version version)
    {
        var parts = new List<string>(path.Parts);
        var universalTime = version.ToUniversalTime();
        // The time is taken in UTC with microsecond precision. Local and UTC forms of the same
        // instant hash identically.
        parts.Add(universalTime.ToString("yyyy-MM-ddTHH:mm:ss.ffffffZ"));
        var hashStream = Stream.Null.CreateHashStream(GetSignatureAlgorithm(), out var hash);
        using (hashStream)
            for (var i = 0; i < parts.Count; i++)
            {
                // A zero byte separates parts, so ["ab","c"] and ["a","bc"] hash differently. A
                // null part contributes no bytes but keeps its separator.
                if (i > 0)
                    hashStream.WriteByte(0);
                var part = parts[i];
                if (part != null)
                {
                    var partAsBytes = Encoding.UTF8.GetBytes(part);
                    hashStream.Write(partAsBytes, 0, partAsBytes.Length);
                }
            }
        return "version-" + EncodeBase32(hash);
    }

    private static string GetRelativePath(EntryPath path)
    {
        var separator = "/";
        // The first path part is dropped, so "/a/b/c" becomes "b/c".
        return string.Join(separator, Enumerable.Skip(path.Parts, 1));
    }

    private void MoveEntry(EntryPath from, EntryPath to,
        bool reindex, TransactionSource transactionSource, IdentitySource identitySource)
    {
        var options = EntryMoveOptions.Fast;
        // When reindexing, the move keeps the old entry as well.
        if (reindex)
            options |= EntryMoveOptions.KeepOld;
        GetInnerFileSystem().Move(from, to, options, transactionSource: transactionSource, identitySource: identitySource);
    }

    #endregion

    #region Read

    internal int ReadFragment(FragmentReference fragmentReference, byte[] buffer,
        int offset, int count, TransactionSource transactionSource, IdentitySource identitySource)
    {
        // A missing signature stands for a zero-filled fragment. The full requested count is
        // cleared and reported as read.
        if (fragmentReference.FragmentSignature == null)
        {
            BytesUtility.Clear(buffer, offset, count);
            return count;
        }
        var bytes = GetFragmentBytes(fragmentReference, transactionSource, identitySource);
        // A fragment shorter than the request returns only its length, so the caller can get fewer
        // bytes than asked.
        if (count > bytes.Length)
            count = bytes.Length;
        BytesUtility.Copy(bytes, 0, buffer, offset, count);
        return count;
    }

    private byte[] GetFragmentBytes(FragmentReference fragmentReference,
        TransactionSource transactionSource, IdentitySource identitySource)
    {
        // Cached per fragment reference, transaction and identity. The same fragment is read from
        // disk again under another transaction or identity.
        var fragment = this.checkCache.Get((fragmentReference, transactionSource, identitySource),
            tuple =>
            {
                var (fragmentReference, transactionSource, identitySource) = tuple;
                return Read(fragmentReference, transactionSource, identitySource);
            });
        return fragment;
    }

    #endregion
}

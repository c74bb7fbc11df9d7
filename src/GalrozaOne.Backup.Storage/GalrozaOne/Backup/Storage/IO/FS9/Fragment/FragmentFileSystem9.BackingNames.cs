using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Reflection;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;
using GalrozaOne.Security;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

/// <summary>
/// In very few words, each entry has:
/// - a folder
/// - some info files
/// - some versions.
/// There is a segmentation within version: backed by one patch.tar and several .info files.
/// Version names relate to date, but also to flags, such as being a folder, or having only some immediate parts.
/// </summary>
/// <remarks>
/// Files that start with ~ are hashed
/// </remarks>
public partial class FragmentFileSystem9 : FileSystem9<FragmentEntry>
{
    /// <summary>
    /// Reads <see cref="Fragment.FragmentEntryVersionInformation"/> inside <see cref="IEnumerable{T}"/> of N-parts.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <returns></returns>
    private IDictionary<string, FragmentEntry2> BuildEntryMap(EntryPath folderPath, IEnumerable<(string version, string specifier, FragmentEntryVersionFormat format, EntryPath path)> source, IDirectoryNameCache directoryCache, TransactionSource transactionSource, IdentitySource identitySource)
    {
        string currentVersion = null, currentSpecifier = null;
        var result = new Dictionary<string, FragmentEntry2>();
        foreach (var v in source)
        {
            if (v.version != currentVersion)
                currentVersion = v.version;
            if (v.specifier != currentSpecifier)
                currentSpecifier = v.specifier;
            var path = v.path;
            var format = v.format;
            // The Tar format adds IsSealed on top of the flags read from the specifier text, so
            // sealing is never encoded in the name itself.
            var t = ParseVersionSpecifier(currentSpecifier, format);
            var version = t.version;
            var flags = t.flags;
            // A specifier that parses as a date is a version. Otherwise it is the folder or the
            // .info file, and any other specifier is ignored.
            if (version != null)
                GetOrAddNode(result, currentVersion).GetVersions().Add(new FragmentEntryVersionInformation(path, version.Value, flags, 0, this, transactionSource, identitySource));
            else if (IsFolderName(currentSpecifier))
                GetOrAddNode(result, currentVersion).SetPath(path);
            else if (IsInfoName(currentSpecifier))
                GetOrAddNode(result, currentVersion).SetName(GetOrCreateFullName(directoryCache, path, transactionSource, identitySource));
        }
        // if no version was declared, we create a fake version based on null date and IsDeleted flag
        // this is a tricky hack to support deletion mechanism
        foreach (var re in result.Values)
            if (re.GetVersions().Count == 0 && re.GetPath() == null && re.GetName() != null)
            {
                // A minimum date with IsDeleted keeps an entry that has only a name visible as
                // deleted. The backing path is built from the re-encrypted name, so it matches
                // what GetVersionBackingFileName would produce, even though no such file may exist
                // on disk.
                var version = DateTimeUtility.UtcMinValue;
                var flags = FragmentEntryVersionFlags.IsDeleted;
                var backingFileName = GetVersionBackingFileName(BuildBackingName(re.GetName()).encryptedName, version, flags);
                re.GetVersions().Add(new FragmentEntryVersionInformation(folderPath / backingFileName, version, flags, 0, this, transactionSource, identitySource));
            }
        return result;
    }
    /// <summary>
    /// Reads info files from the specified source (first load then decrypt names)
    /// </summary>
    /// <param name="source">The source.</param>
    /// <returns></returns>
    private IReadOnlyList<(string version, string specifier, FragmentEntryVersionFormat format, EntryPath path)> ResolveBatchEntries(FragmentEntry source, IReadOnlyList<(string version, string specifier, FragmentEntryVersionFormat format, EntryPath path)> noInfoVersions, Func<string, bool> isCacheOutdated, TransactionSource transactionSource, IdentitySource identitySource)
    {
        // optimize, read-ahead by batch
        var batchFileSystem = GetInnerFileSystem().AsService<IBatchFileSystem9>();
        // Without batch support there is nothing to preload, and the list is returned unchanged.
        if (batchFileSystem == null)
            return noInfoVersions;
        // we only cache what we don't have
        using var cache = nameCache.PrepareDirectory(source);
        var uncachedInfoVersions = new List<(string version, string specifier, FragmentEntryVersionFormat format, EntryPath path)>();
        var cachedInfoVersions = new List<(string version, string specifier, FragmentEntryVersionFormat format, EntryPath path)>();
        foreach (var version in noInfoVersions)
            if (IsInfoName(version.specifier) && cache.TryGetFullName(version.path.Name) == null)
                uncachedInfoVersions.Add(version);
            else
                cachedInfoVersions.Add(version);
        // Returning the original list here avoids reordering it when nothing needs loading.
        if (uncachedInfoVersions.Count == 0)
            return noInfoVersions;
        var batchContext = new BatchContext
        {
            BatchFileSystem = batchFileSystem,
            TransactionSource = transactionSource,
            IdentitySource = identitySource,
        };
        // we could have also limited that in each pass, but there is only one pass for listing
        uncachedInfoVersions = GetPossibleVersions(uncachedInfoVersions
            .Select(t => (AnyPath)t.path)
            .ToArray()
            .Chunk(batchFileSystem.BatchSize).SelectMany(batchContext.TryPreloadEntries).Read(), isCacheOutdated).ToList();
        // Cached entries come first and preloaded ones follow, so the order differs from the
        // input. BuildEntryMap groups by backing name, so order does not matter there.
        noInfoVersions = cachedInfoVersions.Concat(uncachedInfoVersions).List();
        return noInfoVersions;
    }

    /// <summary>
    /// Gets the child paths of the specified folder, or an empty set when the root folder does not exist.
    /// </summary>
    private IEnumerable<EntryPath> GetChildPathsOrEmpty(FragmentEntry source, EntryPath relativePath, TransactionSource transactionSource, IdentitySource identitySource)
    {
        try
        {
            return GetInnerFileSystem().GetChildren(relativePath, EntryAccess.Read, transactionSource, identitySource)
                .Read();
        }
        catch (FileSystem9EntryNotFoundException)
            // root folder doesn't exist, that's fine whenever we are at root
            when (((EntryPath)source).Length == 0)
        {
            // empty set
            return Array.Empty<EntryPath>();
        }
    }

    /// <summary>
    /// Gets a <see cref="FragmentEntry"/> corresponding to collected name, folder and versions.
    /// </summary>
    /// <param name="source">The collected node.</param>
    /// <param name="parent">The parent entry.</param>
    /// <returns></returns>
    private static FragmentEntry CreateEntry(FragmentEntry2 source, FragmentEntry parent) =>
        new FragmentEntry(source.GetName(), source.GetPath(), source.GetVersions(), parent);

    /// <summary>
    /// Gets the full name stored in a .info file, using the directory cache when available.
    /// </summary>
    /// <returns></returns>
    private string GetOrCreateFullName(IDirectoryNameCache directoryNameCache, EntryPath path, TransactionSource transactionSource, IdentitySource identitySource)
    {
        try
        {
            var infoEncryptedName = directoryNameCache?.TryGetFullName(path.Name);
            if (infoEncryptedName != null)
                return infoEncryptedName;
            // A CryptographicException from decoding or decryption ends up in the catch below. The
            // entry is then logged and left nameless instead of failing the whole listing.
            var encryptedName = ReadInfoRecord(path, transactionSource, identitySource);
            // A null result is cached as well, so a record with no name is not re-read from the
            // cache on the next call.
            directoryNameCache?.SetFullName(path.Name, encryptedName);
            return encryptedName;
        }
        catch (CryptographicException)
        {
            Log9Utility.WriteFormat(Event9.PersistentLog, Log9Level.Error, $"Corrupted info file: {path}");
            return null;
        }
    }

    /// <summary>
    /// Gets the decrypted name.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <returns>The decrypted name of path.</returns>
    /// <exception cref="System.Security.Cryptography.CryptographicException">Failed to decode or to decrypt</exception>
    private string ReadInfoRecord(EntryPath path, TransactionSource transactionSource, IdentitySource identitySource)
    {
        using var stream = GetInnerFileSystem().Open(path, null, EntryAccess.Read, transactionSource, identitySource);
        using var cryptoStream = CreateEncryptedStream(stream);
        return serializer.SafeDeserialize<EntryNameHolder>(cryptoStream)?.GetName();
    }

    /// <summary>
    /// Writes the .info file holding the full name of the specified backing name.
    /// </summary>
    /// <param name="entry">The entry owning the .info file.</param>
    /// <param name="backingName">The backing name, without specification.</param>
    /// <param name="fullName">The full name to store.</param>
    private void WriteInfoRecord(FragmentEntry entry, string backingName, string fullName, TransactionSource transactionSource, IdentitySource identitySource)
    {
        var infoFileName = backingName + ".info";
        // The cache is updated before the file is written, so the name is visible even when
        // creation fails because the file already exists.
        nameCache.SetFullName((EntryPath)entry / infoFileName, fullName);
        try
        {
            // Creation fails when the file is already there. That case is treated as success,
            // because a backing name always carries the same full name.
            using var stream = GetInnerFileSystem().Create(entry.FullBackingDirectoryPath / infoFileName, null, EntryAccess.Write, default, default, transactionSource, identitySource, null, null);
            using var cryptoStream = CreateConditionalEncryptedStream(stream, true);
            var nameHolder = new EntryNameHolder();
            nameHolder.SetName(fullName);
            serializer.Serialize(cryptoStream, nameHolder);
        }
        catch (FileSystem9EntryAlreadyExistsException)
        {
            // already written
        }
    }

    /// <summary>
    /// Gets the node registered for the specified backing name, or creates it with its decrypted name.
    /// </summary>
    private FragmentEntry2 GetOrAddNode(IDictionary<string, FragmentEntry2> nodes, string backingName)
    {
        if (nodes.TryGetValue(backingName, out var node))
            return node;
        node = new FragmentEntry2();
        // Names containing "~" are hashed and cannot be decrypted, so their node gets its name
        // only later, from the .info file.
        if (!backingName.Contains("~"))
        {
            var (decryptedName, marked) = DecryptName(backingName);
            node.SetName(decryptedName);
            if (marked)
                node.SetMarked(true);
        }
        nodes[backingName] = node;
        return node;
    }

    /// <summary>
    /// Transforms source to set IsSealed flag when Tar format is present.
    /// </summary>
    /// <param name="specifier">The specifier.</param>
    /// <param name="format">The format.</param>
    /// <returns></returns>
    private static (DateTime? version, FragmentEntryVersionFlags flags) ParseVersionSpecifier(string specifier, FragmentEntryVersionFormat format)
    {
        var (version, flags) = GetVersionAndFlags(specifier);
        if (format.HasAny(FragmentEntryVersionFormat.Tar))
            flags |= FragmentEntryVersionFlags.IsSealed;
        return (version, flags);
    }

    /// <summary>
    /// Gets flags and version information from computed name.
    /// </summary>
    /// <param name="specifier">The name.</param>
    /// <returns></returns>
    public static (DateTime? result, FragmentEntryVersionFlags flags) GetVersionAndFlags(string specifier)
    {
        // Flags are removed first, so the date parser sees only the timestamp text.
        var flags = ExtractFlags(ref specifier);
        // The trailing "Z" only marks UTC and is removed before parsing. The parsed local ticks
        // are then relabelled as UTC without conversion.
        specifier = specifier.TrimEnd('Z');
        var nameParts = specifier.Split('.');
        try
        {
            var ticks = DateTime.ParseExact(nameParts[0], "yyyyMMdd'T'HHmmss", null, System.Globalization.DateTimeStyles.AssumeLocal).Ticks;
            // A fractional second is added as ticks. For example, ".25" gives 0.25 × 10,000,000 =
            // 2,500,000 ticks.
            if (nameParts.Length == 2)
            {
                var decimalTick = decimal.Parse("0." + nameParts[1], System.Globalization.CultureInfo.InvariantCulture);
                ticks += (long)(decimalTick * TimeSpan.TicksPerSecond);
            }
            return (new DateTime(ticks, DateTimeKind.Utc), flags);
        }
        catch (FormatException)
        {
            return (null, flags);
        }
    }

    /// <summary>
    /// Determines whether the path is an entry's folder.
    /// </summary>
    private static bool IsFolderPath(EntryPath path) =>
        IsFolderName(SplitBackingFileName(path.Name).specifier);

    /// <summary>
    /// Determines whether the specifier designates an entry's folder.
    /// </summary>
    private static bool IsFolderName(string specifier) =>
        specifier == FolderSpecification;

    /// <summary>
    /// Determines whether the specifier designates a .info file.
    /// </summary>
    private static bool IsInfoName(string specifier) =>
        specifier == InfoSpecification;

    /// <summary>
    /// Reads the date and time, then the flags, of a version specifier.
    /// </summary>
    /// <param name="specifier">The specifier.</param>
    /// <returns>The version date (null when not a date) and the flags.</returns>
    private static (DateTime? result, FragmentEntryVersionFlags flags) ParseVersionTimestamp(string specifier)
    {
        // Same parsing as GetVersionAndFlags: strip the flags, then the "Z", then read seconds and
        // a fractional part.
        var flags = ExtractFlags(ref specifier);
        var dateParts = specifier.TrimEnd('Z').Split('.');
        try
        {
            var ticks = DateTime.ParseExact(dateParts[0], "yyyyMMdd'T'HHmmss", null, DateTimeStyles.AssumeLocal).Ticks;
            if (dateParts.Length == 2)
                ticks += (long)(decimal.Parse("0." + dateParts[1], CultureInfo.InvariantCulture) * TimeSpan.TicksPerSecond);
            return (new DateTime(ticks, DateTimeKind.Utc), flags);
        }
        catch (FormatException)
        {
            return (null, flags);
        }
    }

    /// <summary>
    /// Splits a backing file name into name (at the beginning) and specifier (the rest)
    /// </summary>
    private static (string name, string specifier, FragmentEntryVersionFormat format) SplitBackingFileName(string source)
    {
        var format = FragmentEntryVersionFormat.Folder;
        // Only the first dot splits name from specifier, so any fractional-second dot stays in the
        // specifier.
        var specificationSeparatorIndex = source.IndexOf('.');
        // A name without a dot has no specifier and is treated as a folder, with a null name.
        if (specificationSeparatorIndex < 0)
            return (null, null, FragmentEntryVersionFormat.Folder);
        var specificationString = source.Substring(specificationSeparatorIndex + 1);
        // are we tar?
        if (specificationString.EndsWith(".tar"))
        {
            format = FragmentEntryVersionFormat.Tar;
            specificationString = specificationString.Substring(0, specificationString.Length - ".tar".Length);
        }
        return (source.Substring(0, specificationSeparatorIndex), specificationString, format);
    }

    /// <summary>
    /// Parses a raw directory name and returns the name, the version and the information.
    /// </summary>
    /// <param name="rawName">Name of the raw.</param>
    /// <returns></returns>
    public static (string name, DateTime? version, FragmentEntryVersionFlags flags, FragmentEntryVersionFormat format) ParseBackingFileName(string rawName)
    {
        var (name, specifier, format) = SplitBackingFileName(rawName);
        if (specifier == null)
            return (name, null, FragmentEntryVersionFlags.None, format);
        var (version, flags) = GetVersionAndFlags(specifier);
        return (name, version, flags, format);
    }

    /// <summary>
    /// Returns encrypted name and whether it was hashed.
    /// </summary>
    /// <param name="decryptedName">Name of the decrypted.</param>
    /// <returns></returns>
    private (string encryptedName, bool needsHash) BuildBackingName(string decryptedName)
    {
        if (decryptedName == null)
            return ("-", false);
        var encryptedNameBytes = EncryptName(decryptedName);
        string encryptedName = EncodeBase32(encryptedNameBytes);
        // A name of exactly 220 encoded characters is still kept whole; only longer ones are
        // hashed.
        if (encryptedName.Length <= 220)
            return (encryptedName, false);
        var truncatedName = EncodeBase32(ComputeFullHash(encryptedNameBytes));
        // Over-long names keep a readable prefix, then "~", then the base32 hash of the full
        // encrypted bytes, so distinct names stay distinct once cut. For example, a 52-character
        // hash leaves a 166-character prefix, for 219 characters in total. GetOrAddNode relies on
        // the "~" to skip decryption of such truncated names.
        return (encryptedName.Substring(0, 218 - truncatedName.Length) + "~" + truncatedName, true);
    }

    /// <summary>
    /// Extracts the encoded flags from name, leaving the remaining part in name
    /// </summary>
    private static FragmentEntryVersionFlags ExtractFlags(ref string name)
    {
        // The parenthesised form "(flags)" is checked before the "-flags" suffix form. Text after
        // ")" is dropped.
        int openParenthesis = name.IndexOf('(');
        if (openParenthesis >= 0)
        {
            int end = name.IndexOf(')', openParenthesis);
            var encodedFlags = name.Substring(openParenthesis + 1, end - openParenthesis - 1);
            name = name.Substring(0, openParenthesis);
            return ParseFlagCodes(encodedFlags);
        }
        // The "-" form takes everything after the first minus as flag codes.
        int minus = name.IndexOf('-');
        if (minus >= 0)
        {
            var encodedFlags = name.Substring(minus + 1);
            name = name.Substring(0, minus);
            return ParseFlagCodes(encodedFlags);
        }
        return FragmentEntryVersionFlags.None;
    }

    /// <summary>
    /// Parses flags from their encoded form
    /// </summary>
    private static FragmentEntryVersionFlags ParseFlagCodes(string encodedFlags)
    {
        var flags = FragmentEntryVersionFlags.None;
        foreach (char c in encodedFlags)
            flags |= c switch
            {
                '_' => FragmentEntryVersionFlags.IsUnknown,
                'F' => FragmentEntryVersionFlags.IsFolder,
                'D' => FragmentEntryVersionFlags.IsDeleted,
                'i' => FragmentEntryVersionFlags.HasOnlyImmediateParts,
                'c' => FragmentEntryVersionFlags.IsPotentiallyCorruptedLegacy, // "legacy", needs repair
                'C' => FragmentEntryVersionFlags.IsDeleted | FragmentEntryVersionFlags.IsPotentiallyCorruptedLegacy, // "legacy", needs repair

                'K' => FragmentEntryVersionFlags.IsCorrupted, // K for Kill
                _ => FragmentEntryVersionFlags.None,
            };
        return flags;
    }

    /// <summary>
    /// Gets (encoded) name suffix from flags
    /// </summary>
    /// <param name="flags">The flags.</param>
    /// <returns></returns>
    private static string FormatFlagCodes(FragmentEntryVersionFlags flags)
    {
        var encodedFlags = new StringBuilder();
        // the special "deleted entry needs repair" flag is handled as being deleted, because it's a missing/corrupt information
        if (flags.HasAll(FragmentEntryVersionFlags.IsDeleted | FragmentEntryVersionFlags.IsPotentiallyCorruptedLegacy))
            encodedFlags.Append('C');
        else if (flags.HasAny(FragmentEntryVersionFlags.IsDeleted))
            encodedFlags.Append('D');
        if (flags.HasAny(FragmentEntryVersionFlags.IsCorrupted))
            encodedFlags.Append('K');
        // the folder flag has no meaning for deleted elements
        if (!flags.HasAny(FragmentEntryVersionFlags.IsDeleted | FragmentEntryVersionFlags.IsPotentiallyCorruptedLegacy))
        {
            if (flags.HasAny(FragmentEntryVersionFlags.IsFolder))
                encodedFlags.Append('F');
            else if (flags.HasAny(FragmentEntryVersionFlags.IsUnknown))
                encodedFlags.Append('_');
            if (flags.HasAny(FragmentEntryVersionFlags.HasOnlyImmediateParts))
                encodedFlags.Append('i');
        }

        // The leading "-" is added only when some flag is present, so a name without flags has no
        // suffix at all.
        if (encodedFlags.Length > 0)
            encodedFlags.Insert(0, '-');
        return encodedFlags.ToString();
    }

    /// <summary>
    /// Gets the .info backing file name from each version information property.
    /// </summary>
    public static string GetVersionBackingFileName(string backingFileNamePrefix, DateTime version,
        FragmentEntryVersionFlags flags) =>
        $"{backingFileNamePrefix}.{version.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture)}{FormatFlagCodes(flags)}";

    /// <summary>
    /// Gets temporary buffer for XML or whatnot
    /// </summary>
    private static byte[] GetScratchBuffer(int length)
    {
        // With the margin, a request for 1,000 bytes needs at least 1,128, and a new buffer is
        // then sized at 1,256.
        length += 128; // a little margin
        // The buffer is shared and static, and it only grows. Callers must not hold it across
        // another call, which may replace or overwrite it.
        if (scratchBuffer == null || scratchBuffer.Length < length)
            scratchBuffer = new byte[length + 128];
        return scratchBuffer;
    }

    /// <summary>
    /// Gets temporary buffer for binary
    /// </summary>
    private static byte[] GetSecondaryScratchBuffer(int length)
    {
        length += 128; // a little margin
        // Same growth rule as the primary buffer, but without the extra 128 bytes when
        // reallocating.
        if (secondaryScratchBuffer == null || secondaryScratchBuffer.Length < length)
            secondaryScratchBuffer = new byte[length];
        return secondaryScratchBuffer;
    }

    /// <summary>
    /// Encodes as BASE32 (mimimal padding version)
    /// </summary>
    private static string EncodeBase32(byte[] @byte) =>
        Base32.Encode(@byte, false);

    /// <summary>
    /// Decodes from BASE32 (mimimal padding version)
    /// </summary>
    private static byte[] DecodeBase32(string @string) =>
        Base32.Decode(@string);

    /// <summary>
    /// Gets a value indicating whether [is hashed name].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [is hashed name]; otherwise, <c>false</c>.
    /// </value>
    private static bool IsTildeEntry(EntryPath path) =>
        path.Name.StartsWith("~");

    /// <summary>
    /// Gets a value indicating whether [is hidden name].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [is hidden name]; otherwise, <c>false</c>.
    /// </value>
    private static bool IsDotEntry(EntryPath path) =>
        path.Name.StartsWith('.');
}

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using GalrozaOne.Collections;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Net.Http;
using GalrozaOne.Reflection;
using GalrozaOne.Security;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

// ReSharper disable once CheckNamespace
namespace GalrozaOne.IO.FS9;

/// <summary>
/// FileSystem9 extensions
/// </summary>
public static class FileSystem9Extensions
{
    /// <summary>
    /// Process-wide counter feeding CreateTemporaryFile names; only incremented through
    /// Interlocked, so concurrent callers in the same process never draw the same value.
    /// </summary>
    private static long _temporaryCounter;

    /// <summary>
    /// Produces <see cref="Stream"/> in <see cref="EntryAccess.ReadWrite"/> mode by default.
    /// Creates it if it does not exist.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="path">The path.</param>
    /// <param name="version">The version.</param>
    /// <param name="access">The access.</param>
    /// <param name="type">The type.</param>
    /// <param name="attributes">The attributes.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    public static Stream OpenOrCreate(this IFileSystem9 fileSystem, AnyPath path, DateTime? version = null,
        EntryAccess access = EntryAccess.ReadWrite, EntryVersionType type = EntryVersionType.File,
        EntryVersionAttributes attributes = EntryVersionAttributes.None, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        try
        {
            // Open is tried first, so an existing entry is never recreated; only a not-found error
            // leads to Create.
            return fileSystem.Open(path, version, access, transactionSource, identitySource);
        }
        catch (FileSystem9EntryNotFoundException)
        {
            return fileSystem.Create(path, version, access, type, attributes, transactionSource, identitySource);
        }
    }

    /// <summary>
    /// Creates a directory under specified path.
    /// Parent directories are created when they don't already exist.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="path">The path.</param>
    /// <param name="version">The version.</param>
    /// <param name="access"></param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    public static void CreateDirectory(this IFileSystem9 fileSystem, AnyPath path, DateTime? version = null,
        EntryAccess access = EntryAccess.Write, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        try
        {
            // The stream is disposed at once; Create alone makes the directory.
            using (fileSystem.Create(path, version, access, EntryVersionType.Directory, EntryVersionAttributes.None,
                transactionSource, identitySource))
            {
            }
        }
        catch (FileSystem9Exception ex)
        {
            // The access used is added to the exception data before it is rethrown.
            ex.Data["access"] = access;
            throw;
        }
    }

    /// <summary>
    /// Gets latest version of an entry.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="path">The path.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    public static ImmutableArray<EntryVersionEvent>? GetLatestVersionEvent(this IFileSystem9 fileSystem, AnyPath path,
        EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // A version service answers directly; otherwise every version is fetched and only the
        // newest is kept, giving zero or one elements.
        var optimizedFileSystem = fileSystem.AsService<IVersionFileSystem9>();
        if (optimizedFileSystem != null)
            return optimizedFileSystem.GetLatestVersionEvent(path, access, transactionSource, identitySource);
        var versions = fileSystem.GetVersions(path, access, transactionSource, identitySource);
        if (versions == null)
            return null;
        // AsImmutableArray wraps the new array without copying it; this is safe because nothing
        // else holds that array.
        return ImmutableCollectionsMarshal.AsImmutableArray(versions.Value.OrderByDescending(fs => fs.Version).Take(1).ToArray<EntryVersionEvent>());
    }

    /// <summary>
    /// Determines whether the specified path exists.
    /// </summary>
    /// <param name="fileSystem9">The file system9.</param>
    /// <param name="path">The path.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns><c>true</c> if the specified path exists; otherwise, <c>false</c>.</returns>
    public static Boolean Exists(this IFileSystem9 fileSystem9, AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // True whenever any version list comes back, even an empty one.
        return fileSystem9.GetLatestVersionEvent(path, access, transactionSource, identitySource).HasValue;
    }

    /// <summary>
    /// Copies a single entry, using the target copy service when available.
    /// </summary>
    /// <param name="sourceFileSystem">The source file system.</param>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="sourceVersions">The source versions.</param>
    /// <param name="targetFileSystem">The target file system.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="targetVersion">The target version.</param>
    /// <param name="options">The options.</param>
    /// <param name="callback">The copy callback.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    private static (bool success, bool hasVersionAttributes) CopySingle(IFileSystem9 sourceFileSystem, AnyPath sourcePath, DateTime?[]? sourceVersions,
        IFileSystem9 targetFileSystem, AnyPath targetPath, DateTime? targetVersion, EntryCopyOptions options, FileSystem9CopyCallback? callback,
        TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        // A target copy service that handles the request does the whole copy, and attributes are
        // reported as not set.
        if (targetFileSystem.IfService<ICopyFileSystem9, bool>(copyFileSystem =>
                copyFileSystem.TryCopyFrom(sourceFileSystem, sourcePath, sourceVersions, targetPath, options, callback, transactionSource, identitySource)))
            return (true, false);
        return CopyNoRecurse(sourceFileSystem, sourcePath, sourceVersions, targetFileSystem, targetPath, targetVersion, options, callback, transactionSource, identitySource);
    }

    /// <summary>
    /// Copies the specified source file system.
    /// </summary>
    /// <param name="sourceFileSystem">The source file system.</param>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="sourceVersions">The source versions.</param>
    /// <param name="targetFileSystem">The target file system.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="targetVersion">The target version.</param>
    /// <param name="options">The options.</param>
    /// <param name="callback">The callback.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    /// <exception cref="System.ArgumentNullException">
    /// sourceFileSystem
    /// or
    /// targetFileSystem
    /// </exception>
    private static Boolean CopyRecursive(this IFileSystem9 sourceFileSystem, AnyPath sourcePath, DateTime?[]? sourceVersions,
        IFileSystem9 targetFileSystem, AnyPath targetPath, DateTime? targetVersion, EntryCopyOptions options, FileSystem9CopyCallback? callback,
        TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        if (sourceFileSystem == null)
            throw new ArgumentNullException(nameof(sourceFileSystem));
        if (targetFileSystem == null)
            throw new ArgumentNullException(nameof(targetFileSystem));
        if (targetFileSystem.IfService<ICopyFileSystem9, bool>(copyFileSystem =>
                copyFileSystem.TryCopyFrom(sourceFileSystem, sourcePath, sourceVersions, targetPath, options, callback, transactionSource, identitySource)))
            return true;
        // Recurse is removed so CopyInternal copies this entry alone; children are handled by the
        // loop below.
        var (success, hasVersionAttributes) = CopyInternal(sourceFileSystem, sourcePath, sourceVersions, targetFileSystem, targetPath, targetVersion, options & ~EntryCopyOptions.Recurse, callback, transactionSource, identitySource);
        // Children are visited only for a successful copy that kept version attributes, which
        // means reparse points copied as-is are not descended into.
        if (!success || !hasVersionAttributes)
            return success;
        var sourceEntryPath = sourceFileSystem.TryGetEntryPath(sourcePath);
        var targetEntryPath = targetFileSystem.TryGetEntryPath(targetPath);
        foreach (var childEntryPath in sourceFileSystem.GetChildren(sourceEntryPath, EntryAccess.Read, null, null))
        {
            if (childEntryPath == null)
            {
                Log9.WriteError($"Found null child in {sourceEntryPath}");
                continue;
            }
            // The child's target path is rebuilt from the parsed target path plus the child's
            // name, and the first child that fails stops the rest.
            if (!sourceFileSystem.CopyRecursive(childEntryPath, sourceVersions, targetFileSystem, targetEntryPath / childEntryPath.Name, targetVersion, options, callback, transactionSource, identitySource))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Copies the from the source file system to the current file system.
    /// </summary>
    /// <param name="sourceFileSystem">The source file system.</param>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="sourceVersions">The source versions.</param>
    /// <param name="targetFileSystem">The target file system.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="targetVersion">The target version.</param>
    /// <param name="options">The options.</param>
    /// <param name="callback">The copy callback.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    public static Boolean Copy(this IFileSystem9 sourceFileSystem, AnyPath sourcePath, DateTime?[]? sourceVersions,
        IFileSystem9 targetFileSystem, AnyPath targetPath, DateTime? targetVersion, EntryCopyOptions options = EntryCopyOptions.None,
        FileSystem9CopyCallback? callback = null, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        return CopyInternal(sourceFileSystem, sourcePath, sourceVersions, targetFileSystem, targetPath, targetVersion, options,
            callback, transactionSource, identitySource).success;
    }

    /// <summary>
    /// Copies the from the source file system to the current file system.
    /// </summary>
    /// <param name="sourceFileSystem">The source file system.</param>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="sourceVersions">The source versions.</param>
    /// <param name="targetFileSystem">The target file system.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="targetVersion">The target version.</param>
    /// <param name="options">The options.</param>
    /// <param name="callback">The copy callback.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>Whether the copy succeeded, and whether version attributes were set.</returns>
    private static (bool success, bool hasVersionAttributes) CopyInternal(this IFileSystem9 sourceFileSystem, AnyPath sourcePath, DateTime?[]? sourceVersions,
        IFileSystem9 targetFileSystem, AnyPath targetPath, DateTime? targetVersion, EntryCopyOptions options = EntryCopyOptions.None,
        FileSystem9CopyCallback? callback = null, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        if (options.HasAny(EntryCopyOptions.Recurse))
            return (sourceFileSystem.CopyRecursive(sourcePath, sourceVersions, targetFileSystem, targetPath, targetVersion, options, callback, transactionSource, identitySource), false);
        return CopySingle(sourceFileSystem, sourcePath, sourceVersions, targetFileSystem, targetPath, targetVersion, options, callback, transactionSource, identitySource);
    }

    /// <summary>
    /// Copies from source.
    /// </summary>
    /// <param name="sourceFileSystem">The source file system.</param>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="sourceVersion">The source version.</param>
    /// <param name="targetFileSystem">The target file system.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="targetVersion">The target version.</param>
    /// <param name="options">The options.</param>
    /// <param name="callback">The callback.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    public static Boolean Copy(this IFileSystem9 sourceFileSystem, AnyPath sourcePath, DateTime sourceVersion,
        IFileSystem9 targetFileSystem, AnyPath targetPath, DateTime? targetVersion, EntryCopyOptions options = EntryCopyOptions.None, FileSystem9CopyCallback? callback = null, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        return sourceFileSystem.Copy(sourcePath, new DateTime?[] { sourceVersion }, targetFileSystem, targetPath, targetVersion, options, callback, transactionSource, identitySource);
    }

    /// <summary>
    /// Copies version from source to target.
    /// </summary>
    /// <param name="sourceFileSystem">The source file system.</param>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="sourceVersions">The source versions.</param>
    /// <param name="targetFileSystem">The target file system.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="targetVersion">The target version.</param>
    /// <param name="options">The options.</param>
    /// <param name="callback">The copy callback.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    private static (bool success, bool hasVersionAttributes) CopyNoRecurse(this IFileSystem9 sourceFileSystem, AnyPath sourcePath, DateTime?[]? sourceVersions,
        IFileSystem9 targetFileSystem, AnyPath targetPath, DateTime? targetVersion, EntryCopyOptions options,
        FileSystem9CopyCallback? callback = null, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        AssertValidCopyArguments(sourceFileSystem, sourcePath, targetFileSystem, targetPath);
        var sourceEntryPath = sourceFileSystem.TryParse(sourcePath, true);
        var sourceEntryVersions = sourceFileSystem.GetVersions(sourceEntryPath, EntryAccess.Read, transactionSource, identitySource);
        if (sourceEntryVersions == null)
            throw new FileSystem9EntryNotFoundException("Source not found", sourceEntryPath);
        // Null means every source version, oldest to newest as GetVersions returns them; Read
        // materialises the list so Count is cheap.
        var versionsToCopy = sourceVersions ?? sourceEntryVersions.Value.Select(fs => (DateTime?)fs.Version).Read();
        // Several source versions cannot share one explicit target version, because each copied
        // version becomes a target version of its own.
        if (targetVersion != null && versionsToCopy.Count > 1)
            throw new InvalidOperationException("You can’t copy multiple source versions to a single target version");
        var access = GetTargetAccess(options);
        var readAccess = GetSourceAccess(options);
        var hasVersionAttributes = true;
        foreach (var sourceVersion in versionsToCopy)
            if (!CopyOneVersion(sourceFileSystem, sourceEntryPath, readAccess, sourceVersion, targetFileSystem,
                    sourceEntryVersions, targetPath, targetVersion, access,
                    options, callback, transactionSource, identitySource, ref hasVersionAttributes))
                return (false, hasVersionAttributes);
        return (true, hasVersionAttributes);
    }

    /// <summary>
    /// Copies one version.
    /// </summary>
    /// <param name="sourceFileSystem">The source file system.</param>
    /// <param name="sourceEntryPath">The source entry path.</param>
    /// <param name="readAccess">The read access.</param>
    /// <param name="sourceVersion">The source version.</param>
    /// <param name="targetFileSystem">The target file system.</param>
    /// <param name="sourceEntryVersions">The source entry versions.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="targetVersion">The target version.</param>
    /// <param name="access">The access.</param>
    /// <param name="options">The options.</param>
    /// <param name="callback">The copy callback.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <param name="hasVersionAttributes"></param>
    /// <returns></returns>
    /// <exception cref="FileSystem9EntryNotFoundException">Not found</exception>
    private static bool CopyOneVersion(IFileSystem9 sourceFileSystem, EntryPath sourceEntryPath, EntryAccess readAccess,
        DateTime? sourceVersion, IFileSystem9 targetFileSystem, ImmutableArray<EntryVersionInformation>? sourceEntryVersions, AnyPath targetPath,
        DateTime? targetVersion, EntryAccess access, EntryCopyOptions options, FileSystem9CopyCallback? callback,
        TransactionSource? transactionSource, IdentitySource? identitySource, ref bool hasVersionAttributes)
    {
        // With no source version, or one that does not match any known version, the latest version
        // is copied instead; a version that matches several entries makes SingleOrDefault throw.
        var sourceVersionInformation = sourceVersion == null
            ? sourceEntryVersions.Value.MaxBy(fs => fs.Version)
            : sourceEntryVersions.Value.SingleOrDefault(fs => fs.Version == sourceVersion)
              ?? sourceEntryVersions.Value.MaxBy(fs => fs.Version);
        if (sourceVersionInformation == null)
            throw new FileSystem9EntryNotFoundException("Not found", sourceEntryPath);
        // normally, we should set the source version here
        // but setup a bit of black magic to precisely set attributes afterwards
        var created = targetVersion ?? sourceVersionInformation.Version;
        // The last known target version is passed to Create, presumably so the backend can link
        // the new version to it.
        var previousVersion = targetFileSystem.GetVersions(targetPath, EntryAccess.Read)?.LastOrDefault();
        using var entryStream = targetFileSystem.Create(targetPath, created, access, GetTargetEntryVersionType(sourceVersionInformation.Type, options), EntryVersionAttributes.None,
            transactionSource, identitySource, previousVersion: previousVersion);
        // A reparse point copied as-is leaves hasVersionAttributes false, which stops
        // CopyRecursive from going into its children.
        if (sourceVersionInformation.Type.IsReparse() && options.HasAny(EntryCopyOptions.HandleReparsePoint))
            hasVersionAttributes = false;
        var forks = FilterForkInformations(sourceFileSystem, sourceEntryPath, sourceVersion, readAccess, options, targetFileSystem, transactionSource, identitySource).ToImmutableArray();
        if (CopyForks(sourceFileSystem, sourceEntryPath, readAccess, sourceVersion, forks, targetFileSystem, entryStream, access, options,
                callback, transactionSource, identitySource))
        {
            // Only after every fork is copied does the source record this target version as its
            // new change-tracking reference; a failed copy keeps the old reference so the next run
            // compares against a version that really exists.
            if (readAccess.HasAny(EntryAccess.UseChangeTracking))
            {
                sourceFileSystem.AsService<IChangeBlockFileSystem9>()?.SetReferenceVersion(sourceEntryPath, created);
            }
            // Attributes are set last so writing the forks does not overwrite the copied write and
            // creation times.
            SetVersionAttributes(targetFileSystem, entryStream, sourceVersionInformation, created, transactionSource, identitySource);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Filters the fork informations.
    /// </summary>
    /// <param name="sourceFileSystem">The source file system.</param>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="sourceEntryVersion">The source entry version.</param>
    /// <param name="access">The access.</param>
    /// <param name="options">The options.</param>
    /// <param name="targetFileSystem">The target file system.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    private static IEnumerable<EntryForkInformation> FilterForkInformations(IFileSystem9 sourceFileSystem, EntryPath entryPath, DateTime? sourceEntryVersion, EntryAccess access,
        EntryCopyOptions options, IFileSystem9 targetFileSystem, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // if the target FS is NOT a fragment FS, then we have to convert the fragment fork to a file fork
        if (targetFileSystem.AsService<IFragmentFileSystem9>() == null)
            access &= ~EntryAccess.Fragment;
        // filter out security/main fork when so requested
        return sourceFileSystem.GetForks(entryPath, sourceEntryVersion, access, transactionSource, identitySource).Where(a => FilterFork(a, options));

    }

    /// <summary>
    /// Filters the fork.
    /// </summary>
    /// <param name="entryFork">The entry fork.</param>
    /// <param name="options">The options.</param>
    /// <returns></returns>
    private static bool FilterFork(EntryForkID entryFork, EntryCopyOptions options)
    {
        if (entryFork.IsSecurity() && options.HasAny(EntryCopyOptions.IgnoreSecurity))
            return false;
        if (!entryFork.IsMainData() && options.HasAny(EntryCopyOptions.MainDataForkOnly))
            return false;
        return true;
    }

    /// <summary>
    /// Checks given arguments. If some are illegal, logs failures.
    /// </summary>
    /// <param name="sourceFileSystem">The source file system.</param>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="targetFileSystem">The target file system.</param>
    /// <param name="targetPath">The target path.</param>
    private static void AssertValidCopyArguments(IFileSystem9 sourceFileSystem, AnyPath sourcePath, IFileSystem9 targetFileSystem, AnyPath targetPath)
    {
        // These checks only log; they never throw, and the first call that uses a bad argument
        // fails further on.
        if (sourceFileSystem is null)
            Log9.WriteFailure("SourceFS is null");
        if (targetFileSystem is null)
            Log9.WriteFailure("TargetFS is null");
        if (sourcePath.IsNull)
            Log9.WriteFailure("SourcePath is null");
        if (sourcePath.EntryPath is not null && sourcePath.EntryPath.Length == 0)
            Log9.WriteFailure("SourcePath is empty");
        if (targetPath.IsNull)
            Log9.WriteFailure("TargetPath is null");
    }

    /// <summary>
    /// Gets the type of the target entry version.
    /// This is useful if you try to copy a mount point.
    /// If you don't need to copy the mount point themselves, say because you want to copy the data under the mount point, the type is converted to directory.
    /// </summary>
    /// <param name="sourceVersionType">Type of the source version.</param>
    /// <param name="options">The options.</param>
    /// <returns></returns>
    private static EntryVersionType GetTargetEntryVersionType(EntryVersionType sourceVersionType, EntryCopyOptions options)
    {
        // Without HandleReparsePoint, links and mount points become plain files or directories, so
        // the data behind them is copied instead of the link itself.
        var convert = !options.HasAny(EntryCopyOptions.HandleReparsePoint);
        return sourceVersionType switch
        {
            EntryVersionType.MountPoint when convert => EntryVersionType.Directory,
            EntryVersionType.FileSymlink when convert => EntryVersionType.File,
            EntryVersionType.DirectorySymlink when convert => EntryVersionType.Directory,
            _ => sourceVersionType
        };
    }

    /// <summary>
    /// Sets the version attributes.
    /// </summary>
    /// <param name="targetFileSystem">The target file system.</param>
    /// <param name="fileStream">The entry stream.</param>
    /// <param name="sourceVersion">The source version.</param>
    /// <param name="targetVersion">The target version.</param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    private static void SetVersionAttributes(IFileSystem9 targetFileSystem, EntryStream fileStream,
        EntryVersionInformation sourceVersion, DateTime targetVersion, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // Setting attributes is best effort: file-system and not-found errors are logged as
        // warnings, and backends that do not support it are ignored without a message.
        try
        {
            targetFileSystem.SetVersionAttributes((AnyPath)fileStream, targetVersion, EntryVersionAttributes.None, sourceVersion.Attributes,
                sourceVersion.LastWriteTimeUtc, sourceVersion.CreationTimeUtc, transactionSource, identitySource);
        }
        catch (FileSystem9Exception fs)
        {
            Log9.WriteWarning($"Error while setting attributes to {fileStream.EntryPath}: {fs}");
        }
        catch (FileNotFoundException ex)
        {
            Log9.WriteWarning($"Error while setting attributes to {fileStream.EntryPath} (not found): {ex}");
        }
        catch (NotSupportedException)
        {
        }
        catch (NotImplementedException)
        {
        }
    }

    /// <summary>
    /// Transfers the specified source file system.
    /// </summary>
    /// <param name="sourceFileSystem">The source file system.</param>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="sourceAccess">The access.</param>
    /// <param name="sourceVersion">The source version.</param>
    /// <param name="forks">The forks.</param>
    /// <param name="targetFileSystem">The target file system.</param>
    /// <param name="entryStream">The destination.</param>
    /// <param name="targetAccess">The access.</param>
    /// <param name="options">The options.</param>
    /// <param name="callback">The callback.</param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    /// <returns></returns>
    /// <exception cref="NotSupportedException"></exception>
    private static bool CopyForks(IFileSystem9 sourceFileSystem, EntryPath sourcePath, EntryAccess sourceAccess, DateTime? sourceVersion,
        IEnumerable<EntryForkInformation> forks, IFileSystem9 targetFileSystem, EntryStream entryStream, EntryAccess targetAccess, EntryCopyOptions options,
        FileSystem9CopyCallback? callback, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        var totalBytesRead = 0L;
        var stop = false;
        // Counts bytes across all forks of the entry and reports them to the callback. With no
        // transaction, a false reply is ignored and copying carries on; only inside a transaction
        // does it stop and set the flag checked after each fork.
        bool ProgressCallback(long bytesRead, long totalBytes)
        {
            if (callback == null)
                return true;
            totalBytesRead+=bytesRead;
            var continueCopy = callback(new FileSystem9CopyStatus(sourcePath, bytesRead, totalBytesRead));
            if (transactionSource.IsNone())
                return true;
            if (!continueCopy)
                stop = true;
            return continueCopy;
        }

        long? none = null;
        // Materialised once, because the forks are enumerated twice: once for the debug listing
        // and once for the copy.
        forks = forks.Read();
        Log9.WriteDebug($"Forks for {sourcePath}");
        foreach (var fork in forks)
        {
            var entryFork = fork;
            Log9.WriteDebug($"- {entryFork.Name}/{entryFork.Type}/{entryFork.Precedence}");
        }

        foreach (var fork in forks)
        {
            Log9.WriteDebug($"Copying fork {fork.Name}/{fork.Type}/{fork.Precedence} of entry {sourcePath}");
            try
            {
                using var sourceStream = sourceFileSystem.OpenFork(sourcePath, fork, sourceVersion, sourceAccess,
                    transactionSource, identitySource);
                var sourceLength = sourceStream.CanSeek ? (ulong?)sourceStream.Length : null;
                using var destinationStream = targetFileSystem.CreateFork(entryStream, fork, targetAccess,
                    transactionSource, identitySource, sourceLength);
                var readStream = GalrozaOne.Reflection.ServiceProviderUtility.AsService<IChangeBlockFileSystem9>(sourceFileSystem);
                var writeStream = GalrozaOne.Reflection.ServiceProviderUtility.AsService<IFragmentFileSystem9>(targetFileSystem);
                if(readStream != null && writeStream != null)
                {
                    var changeBlockStream = GalrozaOne.Reflection.ServiceProviderUtility.AsService<IChangeBlockStream>(sourceStream);
                    // The reference version is the target version stamped by CopyOneVersion after
                    // the last change-tracked copy; changeTrackId identifies the tracking state at
                    // that point.
                    var (readSequence, changeTrackId) = readStream.GetReferenceVersion(sourcePath);
                    var targetVersions = targetFileSystem.GetVersions((AnyPath)entryStream, EntryAccess.Read);
                    if (changeBlockStream != null && readSequence != null)
                    {
                        // Fragments are reused only when the target still holds exactly the
                        // version that was recorded as the reference; otherwise the whole fork is
                        // copied.
                        var version = targetVersions?.SingleOrDefault(fs => fs.Version == readSequence);
                        Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Path = {sourcePath}; version is not null = {version != null} && !changeTrackId.IsNullOrEmpty() = {!changeTrackId.IsNullOrEmpty()}");
                        // A known source length is required because the loop below walks the
                        // stream in fragment-sized steps up to that length.
                        if (version != null && !changeTrackId.IsNullOrEmpty() && sourceLength.HasValue)
                        {
                            Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Path = {sourcePath}; changeTrackId = {changeTrackId}");
                            // This read opens the reference version, the one the change
                            // tracking compares against, which supplies unchanged fragments.
                            using var grainStream = targetFileSystem.OpenFork((AnyPath)entryStream, fork, readSequence, EntryAccess.Read, null, null);
                            if (grainStream == null)
                            {
                                return false;
                            }
                            var fragmentedStream = GalrozaOne.Reflection.ServiceProviderUtility.AsService<IFragmentStream>(destinationStream);
                            // Fragment reuse only works when the destination's fragment size
                            // matches the size the target writes with; a mismatch or a
                            // non-fragment stream falls back to a full copy.
                            if (fragmentedStream is null || fragmentedStream.FragmentSize != writeStream.WriteFragmentSize)
                            {
                                none = sourceStream.Copy(destinationStream, null, ProgressCallback);
                            }
                            else
                            {
                                var fragmentSize = fragmentedStream.FragmentSize;
                                var position = 0UL;
                                // Walks the source in fixed fragments, for example 10,000 bytes
                                // with a 4,096-byte fragment gives steps at 0, 4,096 and 8,192;
                                // the last step is shorter than a full fragment.
                                while (position < sourceLength.Value)
                                {
                                    // Position is set each time because HasChanged is asked about
                                    // the fragment that starts at the current source position.
                                    sourceStream.Position = (long)position;
                                    if (changeBlockStream.HasChanged(fragmentSize, changeTrackId))
                                    {
                                        none = sourceStream.Copy(destinationStream, fragmentSize, ProgressCallback);
                                    }
                                    else
                                    {
                                        // Unchanged fragment: the same range is taken from the
                                        // reference target version instead of reading the source.
                                        grainStream.Position = (long)position;
                                        none = fragmentedStream.CopyFragment(grainStream, fragmentSize, ProgressCallback);
                                    }
                                    // Advances by a full fragment even on the last, shorter step,
                                    // so the loop ends once position reaches or passes the length.
                                    position += (ulong)fragmentSize;
                                }
                            }
                        }
                        else
                        {
                            none = sourceStream.Copy(destinationStream, null, ProgressCallback);
                        }
                    }
                    else
                    {
                        none = sourceStream.Copy(destinationStream, null, ProgressCallback);
                    }
                }
                else
                {
                    none = sourceStream.Copy(destinationStream, null, ProgressCallback);
                }
                sourceStream.Close();
                // the fork's stream is released once, by its using: it may be a reference of the entry's own stream
                // Copy and CopyFragment return null when a transfer stops early; the fork, and the
                // entry, then count as failed. Only the last step's result is kept.
                if (none == null)
                    return false;
            }
            catch (NotSupportedException) when (options.HasAny(EntryCopyOptions.NoFailOnFailedNonMainFork))
            {
                if (callback != null && !callback(new FileSystem9CopyStatus(FileSystem9CopyOperation.FailedCreateFork, entryStream.EntryPath)))
                    throw;
            }
            catch (FileSystem9SecurityException) when (options.HasAny(EntryCopyOptions.IgnoreSecurity))
            {
            }

            // Checked after each fork so a cancel from the progress callback takes effect at a
            // fork boundary.
            if (stop)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Gets access to fetch source entry.
    /// </summary>
    /// <param name="options">The options.</param>
    /// <returns></returns>
    private static EntryAccess GetSourceAccess(EntryCopyOptions options)
    {
        var access = EntryAccess.Read;
        if (options.HasAny(EntryCopyOptions.HandleReparsePoint))
            access |= EntryAccess.HandleReparsePoint;
        if (options.HasAny(EntryCopyOptions.UseChangeTracking))
            access |= EntryAccess.UseChangeTracking;
        if (options.HasAny(EntryCopyOptions.ShareWrite))
            access |= EntryAccess.ShareWrite;
        return access;
    }

    /// <summary>
    /// Gets access to create target entry.
    /// </summary>
    /// <param name="options"></param>
    /// <returns></returns>
    private static EntryAccess GetTargetAccess(EntryCopyOptions options)
    {
        var access = EntryAccess.Write;
        if (options.HasAny(EntryCopyOptions.Truncate))
            access |= EntryAccess.Truncate;
        if (options.HasAny(EntryCopyOptions.DoNotTrack))
            access |= EntryAccess.DoNotTrack;
        return access;
    }

    /// <summary>
    /// Moves from specified file system and path to another one.
    /// Equivalent to a copy + delete of source parameters.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="options">The options.</param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    public static void Move(this IFileSystem9 fileSystem, AnyPath sourcePath, AnyPath targetPath, EntryMoveOptions options = EntryMoveOptions.None,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        Move(fileSystem, sourcePath, fileSystem, targetPath, options, transactionSource, identitySource);
    }

    /// <summary>
    /// Moves from specified file system and path to another one.
    /// Equivalent to a copy + delete of source parameters.
    /// </summary>
    /// <param name="sourceFileSystem">The source file system.</param>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="targetFileSystem">The target path.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="options">The options.</param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    public static void Move(this IFileSystem9 sourceFileSystem, AnyPath sourcePath, IFileSystem9 targetFileSystem, AnyPath targetPath, EntryMoveOptions options = EntryMoveOptions.None,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var mergeDirectories = options.HasAny(EntryMoveOptions.MergeDirectories);

        try
        {
            // A move service may do the move natively. If the target already exists and
            // MergeDirectories is set, the code falls back to merging by hand.
            var moveSuccess = sourceFileSystem.IfService<ICopyFileSystem9, bool>(copyFileSystem =>
                copyFileSystem.TryMoveTo(sourcePath, targetFileSystem, targetPath, options, transactionSource, identitySource));
            if (moveSuccess)
                return;
        }
        catch(FileSystem9EntryAlreadyExistsException)
        {
            // if the move failed because the target already existed, but we allow to complete missing entries, let's go manually
            if(!mergeDirectories)
                throw;
        }

        if (mergeDirectories)
        {
            MergeCopy(sourceFileSystem, sourcePath, targetFileSystem, targetPath, options,
                transactionSource, identitySource);
        }
        else
        {
            var copyOptions = EntryCopyOptions.Recurse;
            if (options.HasAny(EntryMoveOptions.DoNotTrack))
                copyOptions |= EntryCopyOptions.DoNotTrack;
            if (options.HasAny(EntryMoveOptions.Truncate))
                copyOptions |= EntryCopyOptions.Truncate;
            // Copy first and remove after, so the source is gone only once the copy has finished.
            // A copy that returns false keeps the source.
            if (Copy(sourceFileSystem, sourcePath, null, targetFileSystem, targetPath, null, copyOptions, null, transactionSource, identitySource))
                Remove(sourceFileSystem, sourcePath, options.HasAny(EntryMoveOptions.DoNotTrack) ? EntryAccess.DoNotTrack : EntryAccess.None, true, transactionSource, identitySource);
        }
    }

    private static void MergeCopy(IFileSystem9 sourceFileSystem, AnyPath sourcePath, IFileSystem9 targetFileSystem,
        AnyPath targetPath,
        EntryMoveOptions options, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        // if we merge directories, and the target does not exist, we fallback to a regular move
        if (!targetFileSystem.Exists(targetPath))
        {
            Move(sourceFileSystem, sourcePath, targetFileSystem, targetPath, options & ~EntryMoveOptions.MergeDirectories, transactionSource, identitySource);
            return;
        }

        // get the source path and the one "merged" with children, to eventually raise the right exception.
        var sourceEntry = sourceFileSystem
            .GetLatestVersions(sourcePath, EntryAccess.Read)?.FirstOrDefault();
        var fullChildEntryPath = targetFileSystem.TryGetEntryPath(targetPath);

        // A file that would land on an existing entry is refused unless IgnoreConflicts is set.
        if (sourceEntry != null && !sourceEntry.Type.IsContainer() && !options.HasAny(EntryMoveOptions.IgnoreConflicts))
            throw new FileSystem9EntryAlreadyExistsException(
                "Source entry is a file, target already exists, can not move",
                fullChildEntryPath);
        foreach (var childSourcePath in sourceFileSystem.GetChildren(sourcePath))
            MergeCopy(sourceFileSystem, childSourcePath, targetFileSystem, fullChildEntryPath / childSourcePath.Name, options,
                transactionSource, identitySource);
        // Each source entry is deleted only after its children have been merged, so directories
        // are emptied from the bottom up.
        sourceFileSystem.Delete(sourcePath, null,
            options.HasAny(EntryMoveOptions.DoNotTrack) ? EntryAccess.DoNotTrack : EntryAccess.None, false, transactionSource, identitySource);
    }

    /// <summary>
    /// Deserializes an object from a file system.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="path">The path.</param>
    /// <param name="serializer">The serializer.</param>
    /// <param name="objectType">Type of the object.</param>
    /// <param name="version">The version.</param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    /// <returns></returns>
    public static Object? Load(this IFileSystem9 fileSystem, AnyPath path, ISerializer? serializer, Type? objectType,
        DateTime? version = null, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        using var fileStream = fileSystem.Open(path, version, EntryAccess.Read | EntryAccess.Buffer, transactionSource, identitySource);
        // An empty entry gives the type's default value, never a deserializer error.
        if (fileStream.Length == 0)
            return TypeUtility.Default(objectType);

        // When no type is given, the type recorded on the stream is used.
        return (serializer ?? MimeSerializer.Default).Deserialize(fileStream, objectType ?? fileStream.SerializedType);
    }

    /// <summary>
    /// Deserializes an object from a file system.
    /// </summary>
    /// <typeparam name="TObject">The type of the object.</typeparam>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="path">The path.</param>
    /// <param name="serializer">The serializer.</param>
    /// <param name="version">The version.</param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    /// <returns></returns>
    public static TObject? Load<TObject>(this IFileSystem9 fileSystem, AnyPath path, ISerializer? serializer = null,
        DateTime? version = null, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        return (TObject)fileSystem.Load(path, serializer, typeof(TObject), version, transactionSource, identitySource);
    }

    /// <summary>
    /// Reads the specified file system and path into a byte array.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="path">The path.</param>
    /// <param name="version">The version.</param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    /// <returns></returns>
    public static Byte[] Read(this IFileSystem9 fileSystem, AnyPath path, DateTime? version = null, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        using var fileStream = fileSystem.Open(path, version, EntryAccess.Read | EntryAccess.Buffer, transactionSource, identitySource);
        // Reads the whole entry into memory in one array sized from the stream length.
        var result = new Byte[fileStream.Length];
        fileStream.ReadAll(result, 0, result.Length);
        return result;
    }

    /// <summary>
    /// Reads the text from the specified file system and path.
    /// </summary>
    /// <param name="fileSystem">The filesystem.</param>
    /// <param name="path">The path.</param>
    /// <param name="version">The version.</param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    /// <param name="encoding">The encoding.</param>
    /// <returns></returns>
    public static String ReadText(this IFileSystem9 fileSystem, AnyPath path, DateTime? version = null, TransactionSource? transactionSource = null, IdentitySource? identitySource = null, Encoding? encoding = null)
    {
        encoding ??= Encoding.UTF8;
        return encoding.GetString(fileSystem.Read(path, version, transactionSource, identitySource));
    }

    /// <summary>
    /// Serializes the specified object into the file system.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="o">The object.</param>
    /// <param name="t">The type.</param>
    /// <param name="path">The path.</param>
    /// <param name="serializer">The serializer.</param>
    /// <param name="version">The version.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    public static void Save(this IFileSystem9 fileSystem, Object? o, Type? t, AnyPath path, ISerializer? serializer = null,
        DateTime? version = null, EntryAccess access = EntryAccess.Write, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        using var fileStream = fileSystem.Create(path, version, access, EntryVersionType.File, EntryVersionAttributes.None, transactionSource, identitySource);
        (serializer ?? MimeSerializer.Default).Serialize(fileStream, o, t);
    }

    /// <summary>
    /// Serializes the specified object into the file system.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="o">The object.</param>
    /// <param name="path">The path.</param>
    /// <param name="serializer">The serializer.</param>
    /// <param name="version">The version.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    public static void Save(this IFileSystem9 fileSystem, Object o, AnyPath path, ISerializer? serializer = null,
        DateTime? version = null, EntryAccess access = EntryAccess.Write, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        fileSystem.Save(o, o.GetType(), path, serializer, version, access, transactionSource, identitySource);
    }

    /// <summary>
    /// Serializes the specified object into the file system.
    /// </summary>
    /// <typeparam name="T">Type to serialize.</typeparam>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="o">The object.</param>
    /// <param name="path">The path.</param>
    /// <param name="serializer">The serializer.</param>
    /// <param name="version">The version.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    public static void Save<T>(this IFileSystem9 fileSystem, Object o, AnyPath path, ISerializer? serializer = null,
        DateTime? version = null, EntryAccess access = EntryAccess.Write, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        fileSystem.Save(o, typeof(T), path, serializer, version, access, transactionSource, identitySource);
    }

    /// <summary>
    /// Serializes data into the file system.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="path">The path.</param>
    /// <param name="data">The data to save.</param>
    /// <param name="access">The access to use to open destination.</param>
    /// <param name="version">The version.</param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    // ReSharper disable once UnusedMember.Global
    public static void Write(this IFileSystem9 fileSystem, AnyPath path, Byte[] data, EntryAccess access = EntryAccess.Write,
        DateTime? version = null, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        using var fileStream = fileSystem.Create(path, version, access, EntryVersionType.File, EntryVersionAttributes.None,
            transactionSource, identitySource);
        fileStream.Write(data, 0, data.Length);
    }

    /// <summary>
    /// Serializes data into the file system.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="path">The path.</param>
    /// <param name="data">The data.</param>
    /// <param name="access">The access.</param>
    /// <param name="version">The version.</param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    /// <param name="encoding">The encoding to use.</param>
    public static void Write(this IFileSystem9 fileSystem, AnyPath path, String data, EntryAccess access = EntryAccess.Write,
        DateTime? version = null, TransactionSource? transactionSource = null, IdentitySource? identitySource = null, Encoding? encoding = null)
    {
        encoding ??= Encoding.UTF8;
        fileSystem.Write(path, encoding.GetBytes(data), access, version, transactionSource, identitySource);
    }

    /// <summary>
    /// Converts into entry path, if possible.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    public static EntryPath? TryGetEntryPath(this IFileSystem9 fileSystem, AnyPath path)
    {
        // An explicit entry path wins, then a URI, then the file system's parser; the parser is
        // called with false, so it may return null.
        if (path.EntryPath != null)
            return path.EntryPath;
        if (path.Uri != null)
            return EntryPath.FromUri(path.Uri);
        return fileSystem.TryParse(path, false);
    }

    /// <summary>
    /// Tries to remove specified entry, silently ignoring all <see cref="FileSystem9Exception"/>.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="anyPath">The any path.</param>
    /// <param name="access">The access.</param>
    /// <param name="recurse">if set to <c>true</c> [recurse]; otherwise, <c>false</c>.</param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    /// <returns></returns>
    public static bool TryRemove(this IFileSystem9 fileSystem, AnyPath anyPath, EntryAccess access = EntryAccess.Write, bool recurse = false, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        try
        {
            fileSystem.Remove(anyPath, access, recurse, transactionSource, identitySource);
            return true;
        }
        catch (FileSystem9Exception)
        {
        }
        return false;
    }

    /// <summary>
    /// Sets the version attributes, if possible.
    /// </summary>
    /// <param name="fileSystem9">The file system9.</param>
    /// <param name="path">The path.</param>
    /// <param name="version">The version.</param>
    /// <param name="removeAttributes">The remove attributes.</param>
    /// <param name="setAttributes">The set attributes.</param>
    /// <param name="lastWriteTime">The last write time.</param>
    /// <param name="creationTime">The creation time.</param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    public static void SetVersionAttributes(this IFileSystem9 fileSystem9, AnyPath path, DateTime? version = null,
        EntryVersionAttributes removeAttributes = EntryVersionAttributes.None, EntryVersionAttributes setAttributes = EntryVersionAttributes.None,
        DateTime? lastWriteTime = null, DateTime? creationTime = null, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        if (fileSystem9.AsService<IAttributesFileSystem9>() is not { } attributesFileSystem)
            return;
        attributesFileSystem.SetVersionAttributes(path, version, removeAttributes, setAttributes,
            lastWriteTime, creationTime, transactionSource, identitySource);
    }

    /// <summary>
    /// Gets children recursively, parents before or after their children depending on direction.
    /// </summary>
    /// <param name="fileSystem9">The file system9.</param>
    /// <param name="path">The path.</param>
    /// <param name="direction">The direction.</param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    /// <returns></returns>
    public static IEnumerable<EntryPath> GetChildrenRecursive(this IFileSystem9 fileSystem9, AnyPath path, RecursionDirection direction = RecursionDirection.TopDown, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // Materialised so the children are listed once, even though both branches below enumerate
        // them.
        var subChildren = fileSystem9.GetChildren(path, EntryAccess.Read, transactionSource, identitySource).Read();
        var childrenRecursive = subChildren.SelectMany(fs => fileSystem9.GetChildrenRecursive(fs, direction, transactionSource, identitySource), (a, b) => b);
        // TopDown yields parents before descendants; DownTop yields descendants first, which is
        // the order Remove needs to purge leaves before their parents.
        return direction == RecursionDirection.TopDown ? subChildren.Concat(childrenRecursive) : childrenRecursive.Concat(subChildren);
    }

    /// <summary>
    /// Removes oldest children of a directory so that the youngest one is not older than specified.
    /// </summary>
    /// <param name="fileSystem9">The file system9.</param>
    /// <param name="directoryPath">The directory path.</param>
    /// <param name="maximumAge">The maximum age.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    public static void RemoveOldChildren(this IFileSystem9 fileSystem9, AnyPath directoryPath, TimeSpan maximumAge, EntryAccess access = EntryAccess.ReadWrite,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        if (!fileSystem9.Exists(directoryPath))
            return;
        var now = Time.Now.DateTimeUtc;
        foreach (var child in fileSystem9.GetChildren(directoryPath, EntryAccess.Read, transactionSource, identitySource))
        {
            // The child's age is its latest write time, taken recursively for directories;
            // children with no date are kept.
            var childTime = fileSystem9.GetAlwaysLatestVersion(child, access, transactionSource, identitySource);
            if (childTime is not { } childTimeUtc)
                continue;
            if (now - childTimeUtc > maximumAge)
                fileSystem9.TryDelete(child, childTime, access, true, transactionSource, identitySource);
        }
    }

    /// <summary>
    /// Gets a directory entry, eventually cleaned of old entries.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="specialDirectory">The special directory.</param>
    /// <param name="relativePath">The relative path.</param>
    /// <param name="siblingsLifeTime">The siblings life time.</param>
    /// <param name="access">The access.</param>
    /// <returns></returns>
    public static EntryPath GetCleanedDirectoryEntry(this IFileSystem9 fileSystem, EntryPath specialDirectory, EntryPath relativePath,
        TimeSpan? siblingsLifeTime, EntryAccess access = EntryAccess.None)
    {
        var parentRelativePath = specialDirectory / relativePath.GetParent();
        // Siblings are cleaned only for nested paths, so the special directory's own top-level
        // children are never removed here.
        if (relativePath.Length > 1)
        {
            if (fileSystem.Exists(parentRelativePath) && siblingsLifeTime != null)
                fileSystem.RemoveOldChildren(parentRelativePath, siblingsLifeTime.Value, access);
        }
        return specialDirectory / relativePath;
    }

    /// <summary>
    /// Removes an entry with all its versions, purging them when the file system supports it.
    /// </summary>
    /// <param name="fileSystem9">The file system9.</param>
    /// <param name="path">The path.</param>
    /// <param name="access">The access.</param>
    /// <param name="recurse">if set to <c>true</c> [recurse].</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    public static void Remove(this IFileSystem9 fileSystem9, AnyPath path, EntryAccess access = EntryAccess.Write, bool recurse = false,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // A purge service removes versions permanently; otherwise a plain Delete is used.
        if (fileSystem9.AsService<IPurgeFileSystem9>() is { } purgeFileSystem9)
        {
            var entryPath = fileSystem9.TryParse(path, false);
            var entryPaths = ImmutableArray.Create(entryPath);
            if (recurse)
                entryPaths = ImmutableCollectionsMarshal.AsImmutableArray(fileSystem9.GetChildrenRecursive(entryPath, RecursionDirection.DownTop, transactionSource, identitySource).Concat(entryPaths).ToArray());
            foreach (var purgedPath in entryPaths)
            {
                var versions = fileSystem9.GetVersions(purgedPath)?.Select(fs => fs.Version).ToArray();
                if (versions != null)
                    purgeFileSystem9.Purge(versions.Select(v => new AnyVersion(purgedPath, v)), null, access, transactionSource, identitySource);
            }
        }
        else
        {
            fileSystem9.Delete(path, null, access, recurse, transactionSource, identitySource);
        }
    }

    /// <summary>
    /// Changes the root of the specified file system.
    /// This is not magic, it's prepending given root path to all commands
    /// </summary>
    /// <param name="fileSystem9">The file system9.</param>
    /// <param name="newRoot">The new root.</param>
    /// <param name="absolute">if set to <c>true</c> [absolute].</param>
    /// <returns></returns>
    // ReSharper disable once ArrangeTypeMemberModifiers
    public static IFileSystem9 Chroot(this IFileSystem9 fileSystem9, AnyPath newRoot, bool absolute = false)
    {
        return ChrootFileSystem9.Create(fileSystem9, newRoot, absolute);
    }

    /// <summary>
    /// Gets the immutable value stored as a path.
    /// </summary>
    /// <param name="fileSystem9">The file system9.</param>
    /// <param name="valuePath">The value path.</param>
    /// <returns></returns>
    public static string? GetImmutableValue(this IFileSystem9 fileSystem9, EntryPath valuePath)
    {
        try
        {
            var versions = fileSystem9.GetChildren(valuePath).ToArray();
            // A value is stored as the single child name; a name with a leading dot holds a hashed
            // name, and the value itself is read from the first line of its content.
            switch(versions.Length)
            {
                case 1:
                    if (versions[0].Name.StartsWith('.'))
                    {
                        using var readValueStream = new StreamReader(fileSystem9.Open(versions[0]));
                        return readValueStream.ReadLine();
                    }
                    else
                    {
                        return versions[0].Name;
                    }
                // Zero or several children both throw here, and only a missing directory returns
                // null.
                default:
                    throw new FileSystem9EntryException("Multiple values found", valuePath);
            }
        }
        catch (FileSystem9EntryNotFoundException ex)
        {
            Log9Utility.WriteFormat(Event9.PersistentLog, Log9Level.Debug, $"Immutable value directory not found: {valuePath} ({ex})");
        }
        return null;
    }

    /// <summary>
    /// Sets the immutable value as a path.
    /// </summary>
    /// <param name="fileSystem9">The file system9.</param>
    /// <param name="valuePath">The value path.</param>
    /// <param name="value">The value.</param>
    /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
    public static void SetImmutableValue(this IFileSystem9 fileSystem9, EntryPath valuePath, string value, bool overwrite = true)
    {
        // Overwrite clears every earlier child first, so the value directory keeps exactly one
        // child.
        if (overwrite)
        {
            fileSystem9.RemoveImmutableValue(valuePath);
        }
        else
        {
            try
            {
                // Without overwrite, an existing child refuses the write; a missing directory
                // counts as no value.
                if (fileSystem9.GetChildren(valuePath).Any())
                    throw new FileSystem9EntryAlreadyExistsException("A value is already set", valuePath);
            }
            catch (FileSystem9EntryNotFoundException) { }
        }

        var valueName = GetImmutableValueName(value);

        using var writeValueStream = new StreamWriter(fileSystem9.Create(valuePath / valueName, null, EntryAccess.Write | EntryAccess.Truncate | EntryAccess.DoNotTrack), GalrozaOne.Text.Encodings.UTF8NoBom);
        writeValueStream.WriteLine(value);
    }

    /// <summary>
    /// Gets the entry name used to store an immutable value.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    private static string GetImmutableValueName(string value)
    {
        // looks like a VFAT invalid file names
        // https://stackoverflow.com/questions/1976007/what-characters-are-forbidden-in-windows-and-linux-directory-names
        if (value.Length < 100 && value.All(c => char.IsLetterOrDigit(c) || c == '-' || c == '{' || c == '}'))
            return value;
        // hashed names always start with a '.'
        var valueBytes = Encoding.UTF8.GetBytes(value);
        using var sha1 = SHA1.Create();
        return "." + BytesUtility.ToBase32String(sha1.ComputeHash(valueBytes), false);
    }

    /// <summary>
    /// Removes the immutable value.
    /// </summary>
    /// <param name="fileSystem9">The file system9.</param>
    /// <param name="valuePath">The value path.</param>
    public static void RemoveImmutableValue(this IFileSystem9 fileSystem9, EntryPath valuePath)
    {
        fileSystem9.TryRemove(valuePath, recurse : true);
    }

    internal static bool IsPathSupported(this IComponentSystem9 fileSystem9, EntryPath relativePath)
    {
        if (fileSystem9.IsRelativeWithoutProtocols(relativePath)) return true;
        return fileSystem9.IsProtocolSupported(relativePath);
    }

    internal static bool IsRelativeWithoutProtocols(this IComponentSystem9 fileSystem9, EntryPath relativePath)
    {
        // A relative path counts only when the file system declares no protocol list.
        if (!relativePath.IsAbsolute)
            return fileSystem9.SupportedProtocols is null;
        return false;
    }

    internal static bool IsProtocolSupported(this IComponentSystem9 fileSystem9, EntryPath entryPath)
    {
        if (!entryPath.IsAbsolute)
            return false;
        // An absolute path is accepted when it has no protocol or the file system declares no
        // protocol list; otherwise its protocol must be in that list.
        return (entryPath.Protocol is null || fileSystem9.SupportedProtocols is null) ||
               fileSystem9.SupportedProtocols.Contains(entryPath.Protocol);
    }

    /// <summary>
    /// Get a legal entry name that can be created under a given path.
    /// </summary>
    /// <param name="fileSystem"></param>
    /// <param name="parentFolderPath"></param>
    /// <param name="rawEntryName"></param>
    /// <returns></returns>
    public static string GetCreatableEntryName(this IFileSystem9 fileSystem, AnyPath parentFolderPath, string rawEntryName) =>
        fileSystem.AsService<INameFileSystem9>() is { } nameFileSystem && nameFileSystem.GetCreatableEntryName(parentFolderPath, rawEntryName) is { } creatableEntryName
            ? creatableEntryName
            : rawEntryName;

    /// <summary>
    /// Get a legal entry path that can be created.
    /// </summary>
    /// <param name="fileSystem"></param>
    /// <param name="path"></param>
    /// <returns></returns>
    public static EntryPath GetCreatablePath(this IFileSystem9 fileSystem, EntryPath path) =>
    fileSystem.AsService<INameFileSystem9>() is { } nameFileSystem && nameFileSystem.GetCreatablePath(path) is { } creatablePath
        ? creatablePath
        : path;

    /// <summary>
    /// Tries to delete an entry, silently fails if it's not possible. 
    /// </summary>
    /// <param name="fileSystem"></param>
    /// <param name="anyPath"></param>
    /// <param name="version"></param>
    /// <param name="access"></param>
    /// <param name="recurse"></param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    /// <returns><code>true</code> if deletion was successful, <code>false</code> otherwise</returns>
    public static bool TryDelete(this IFileSystem9 fileSystem, AnyPath anyPath, DateTime? version = null, EntryAccess access = EntryAccess.None,
        bool recurse = false, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        try
        {
            fileSystem.Delete(anyPath, version, access, recurse, transactionSource, identitySource);
            return true;
        }
        catch (FileSystem9Exception ex)
        {
            Log9.WriteDebug($"Exception while trying to remove {anyPath}: {ex}");
        }
        return false;
    }


    /// <summary>
    /// Try to delete multiple entries.
    /// </summary>
    /// <param name="fileSystem"></param>
    /// <param name="entryPaths"></param>
    /// <param name="access"></param>
    /// <param name="recurse"></param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    /// <returns><code>true</code> if entries deletion was successful, or <code>false</code> otherwise</returns>
    public static bool TryDelete(this IFileSystem9 fileSystem, IEnumerable<AnyPath> entryPaths, EntryAccess access = EntryAccess.Write,
        bool recurse = false, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var batchFileSystem = fileSystem.AsService<IBatchFileSystem9>();
        var entryPathList = entryPaths.Read();
        if (batchFileSystem != null)
        {
            // If the batch delete fails, every entry is tried again one by one. The batch call is
            // given no recurse flag.
            if (batchFileSystem.TryDelete(entryPathList, access, transactionSource, identitySource))
                return true;
        }

        var success = true;
        foreach (var entryPath in entryPathList)
            success = fileSystem.TryDelete(entryPath,  null, access, recurse, transactionSource, identitySource) & success;
        return success;
    }

    /// <summary>
    /// Try to write multiple entries.
    /// </summary>
    /// <param name="fileSystem"></param>
    /// <param name="files"></param>
    /// <param name="access"></param>
    /// <param name="transactionSource"></param>
    /// <param name="identitySource"></param>
    /// <returns></returns>
    public static bool TryWrite(this IFileSystem9 fileSystem, IEnumerable<(AnyPath, byte[])> files, EntryAccess access = EntryAccess.Write | EntryAccess.Truncate,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var batchFileSystem = fileSystem.AsService<IBatchFileSystem9>();
        var fileArray = files.Read();
        if(batchFileSystem != null)
        {
            // If the batch write fails, every file is written one at a time.
            if(batchFileSystem.TryWrite(fileArray, access, transactionSource, identitySource))
                return true;
        }

        var success = true;
        foreach (var file in fileArray)
        {
            try
            {
                fileSystem.Write(file.Item1, file.Item2, access, null, transactionSource, identitySource);
            }
            catch (FileSystem9Exception)
            {
                // One failed write marks the batch as failed, but the other files are still
                // written.
                success = false;
            }
        }
        return success;
    }

    /// <summary>
    /// Creates a temporary file in the file system. File name is guaranteed to be unique, and contains both date and random information (plus provided base name). 
    /// </summary>
    /// <param name="fileSystem"></param>
    /// <param name="baseName"></param>
    /// <param name="toolRelativePath"></param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException"></exception>
    public static Stream CreateTemporaryFile(this IFileSystem9 fileSystem, string baseName, EntryPath? toolRelativePath = null)
    {
        if (fileSystem.AsService<ISpecialDirectoriesFileSystem9>() is not { } specialDirectoriesFileSystem9)
            throw new InvalidOperationException("File system must implement ISpecialDirectoriesFileSystem9");
        // Retries until Create succeeds. Only FileSystem9EntryAlreadyExistsException restarts the
        // loop; any other failure leaves the method.
        while (true)
        {
            try
            {
                var now = Time.Now.DateTimeUtc;
                // The counter makes names unique within the process and the six-digit random part
                // separates processes that share the temp directory; a collision still ends in the
                // already-exists catch and a fresh name.
                var tempFileName = $"{now:yyyyMMdd}-{Interlocked.Increment(ref _temporaryCounter):D10}-{RandomGenerator.GenerateInt(0, 1000000):D6}-{baseName}.galroza.tmp";
                var tempPath = specialDirectoriesFileSystem9.GetTempDirectory(toolRelativePath) / tempFileName;
                // The stream is wrapped with the file system so the caller owns both; disposing
                // the wrapper is the caller's job.
                return new TransactionalEntryStream(fileSystem.Create(tempPath, null, EntryAccess.ReadWrite), fileSystem);
            }
            catch (FileSystem9EntryAlreadyExistsException)
            {
            }
        }
    }

    static void MoveWriting(this IFileSystem9 fileSystem, EntryPath path, Action<Stream> writeNewContent, EntryAccess access, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        // The temp entry sits beside the target in the same parent, named with a leading dot, the
        // original name and eight random bytes' worth of lower-case base32, so the final step is a
        // move inside one directory.
        var tempPath = path.GetParent() / ("." + path.Name + ".atomic-" + BytesUtility.ToBase32String(RandomGenerator.GenerateBytes(4), false).ToLower());
        try
        {
            // The temp stream is disposed before the move so all written content is closed and
            // flushed first; moving an entry that is still open would depend on backend behaviour.
            using (var newStream = fileSystem.Create(tempPath, null, access, EntryVersionType.File, EntryVersionAttributes.None, transactionSource, identitySource))
                writeNewContent(newStream);
            var moveOptions = EntryMoveOptions.None;
            // Truncate and DoNotTrack are carried from the write access to the move, so the target
            // is replaced and tracking is skipped the same way a direct write would do it.
            if(access.HasAny(EntryAccess.Truncate))
                moveOptions |= EntryMoveOptions.Truncate;
            if (access.HasAny(EntryAccess.DoNotTrack))
                moveOptions |= EntryMoveOptions.DoNotTrack;
            fileSystem.Move(tempPath, path, moveOptions, transactionSource, identitySource);
        }
        catch
        {
            fileSystem.TryRemove(tempPath, transactionSource: transactionSource, identitySource: identitySource);
            throw;
        }
    }

    /// <summary>
    /// Write an entry "atomically". It is guaranteed that the entry will either contain old contents, or fully update contents.
    /// </summary>
    /// <param name="fileSystem"></param>
    /// <param name="entryPath"></param>
    /// <param name="writeNewContent">A callback that writes the entry content.</param>
    /// <param name="access"></param>
    /// <param name="identitySource"></param>
    public static void WriteAtOnce(this IFileSystem9 fileSystem, EntryPath entryPath, Action<Stream> writeNewContent,
        EntryAccess access = EntryAccess.Write | EntryAccess.Truncate,  IdentitySource? identitySource = null)
    {
        // A backend that reports it can write this entry atomically does the whole job itself;
        // otherwise the write-to-temp-then-move fallback is used.
        if (fileSystem.AsService<IAtomicFileSystem>() is { } atomicFileSystem)
        {
            if(atomicFileSystem.CanWriteAtOnce(entryPath))
            {
                atomicFileSystem.WriteAtOnce(entryPath, access, writeNewContent, identitySource);
                return;
            }
        }
        // The fallback always runs outside any transaction, because this method takes no
        // transaction source.
        fileSystem.MoveWriting(entryPath, writeNewContent, access, TransactionSource.None, identitySource);
    }

    /// <summary>
    /// Gets the latest versions of the entry: the versions with the newest version date (usually one),
    /// an empty array for an entry without versions (such as a folder), or null when the file system
    /// gives no version information.
    /// </summary>
    public static ImmutableArray<EntryVersionInformation>? GetLatestVersions(this IFileSystem9 fileSystem, AnyPath path,
        EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var versions = fileSystem.GetVersions(path, access, transactionSource, identitySource);
        if (versions is not { Length: > 0 } allVersions)
            return versions;
        var latest = allVersions.Max(v => v.Version);
        return allVersions.Where(v => v.Version == latest).ToImmutableArray();
    }

    /// <summary>
    /// Gets the most recent version of an entry; if the entry is a directory, it's the most recent date contained in it.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException">Wrong number of versions (got " + versionCount + ")</exception>
    public static DateTime? GetAlwaysLatestVersion(this IFileSystem9 fileSystem, EntryPath entryPath,
        EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        DateTime? lastWriteTimeUtc;
        var versionsArray = fileSystem.GetLatestVersions(entryPath, access, transactionSource, identitySource);
        switch (versionsArray?.Length)
        {
            case null:
                lastWriteTimeUtc = null;
                break;
            case 0:
                // An empty version list is treated as a container: its date is the newest date
                // found among its descendants, or null if there is none.
                lastWriteTimeUtc = fileSystem.GetChildren(entryPath, EntryAccess.Read)
                    .Select(childPath => fileSystem.GetAlwaysLatestVersion(childPath, access, transactionSource, identitySource))
                    .Where(d => d.HasValue)
                    .OrderByDescending(d => d)
                    .Select(d => d)
                    .FirstOrDefault();
                break;
            case 1:
                lastWriteTimeUtc = versionsArray.Value[0].LastWriteTimeUtc;
                break;
            // More than one latest version is treated as an error.
            default:
                var versionCount = versionsArray.Value.Length;
                throw new InvalidOperationException($"Wrong number of versions (got {versionCount})");
        }

        return lastWriteTimeUtc;
    }
}

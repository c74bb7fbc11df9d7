using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Reflection;
using GalrozaOne.Values;
using System.Collections.Immutable;
using GalrozaOne.Log.Descriptors;

namespace GalrozaOne.IO.FS9;

#pragma warning disable IDE0079
#pragma warning disable CA1716 // Identifiers should not match keywords
#pragma warning disable CA1063 // Implement IDisposable Correctly
/// <summary>
/// File system abstract base class
/// </summary>
/// <typeparam name="TEntry">Entry type</typeparam>
[FileSystem9ExceptionWrapper]
public abstract partial class FileSystem9<TEntry> : ComponentSystem9<TEntry>, IFileSystem9 where TEntry : EntryPath
{
    #region Create File

    /// <summary>
    /// Creates a file with the specified version.
    /// </summary>
    /// <param name="path">The path to the file.</param>
    /// <param name="version">The requested version.</param>
    /// <param name="access">The access.</param>
    /// <param name="type">Type of the version.</param>
    /// <param name="attributes">The attributes.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <param name="length">The requested version length; if specified, avoids adding too much data to stream</param>
    /// <param name="previousVersion">The previous version of that entry, if any</param>
    /// <returns>
    /// Read-write, seekable stream
    /// </returns>
    /// <exception cref="GalrozaOne.IO.FS9.Exceptions.FileSystem9IOException">If IO failed</exception>
    /// <exception cref="GalrozaOne.IO.FS9.Exceptions.FileSystem9NotImplementedException">If such operation is not implemented</exception>
    public abstract EntryStream? Create(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, EntryVersionType type = EntryVersionType.File, EntryVersionAttributes attributes = EntryVersionAttributes.None, TransactionSource? transactionSource = null, IdentitySource? identitySource = null, ulong? length = null, EntryVersionInformation? previousVersion = null);

    #endregion

    #region Open File

    /// <summary>
    /// Opens an existing file.
    /// </summary>
    /// <param name="path">The path to the file.</param>
    /// <param name="version">The requested version.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>
    /// Read-write, seekable stream
    /// </returns>
    /// <exception cref="GalrozaOne.IO.FS9.Exceptions.FileSystem9IOException">If IO failed</exception>
    /// <exception cref="GalrozaOne.IO.FS9.Exceptions.FileSystem9ForkNotFoundException">If the file does not exist in that file system</exception>
    public abstract EntryStream? Open(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

    #endregion

    #region Get forks

    /// <summary>
    /// Gets the fork information.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="version">The requested version.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>Collection of available forks, obviously including main data stream</returns>
    public abstract IEnumerable<EntryForkInformation> GetForks(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

    #endregion

    #region Delete file

    /// <summary>
    /// Deletes the specified path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="version">The requested version</param>
    /// <param name="access">The access.</param>
    /// <param name="recurse">Performs a recursive directory deletion.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <exception cref="GalrozaOne.IO.FS9.Exceptions.FileSystem9IOException">If IO failed</exception>
    /// <exception cref="GalrozaOne.IO.FS9.Exceptions.FileSystem9EntryNotFoundException">If the file or directory does not exist in that file system</exception>
    public abstract void Delete(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, bool recurse = false,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

    #endregion

    #region Get children, versions

    /// <summary>
    /// Pairs a path with its versions
    /// </summary>
    /// <param name="path">The path given by <see cref="GetChildren"/></param>
    /// <param name="transactionSource">The transaction source used to list the children</param>
    /// <param name="identitySource">The identity source used to list the children</param>
    /// <returns>The tuple of <c>path</c> and versions</returns>
    private (EntryPath Path, ImmutableArray<EntryVersionInformation>? Versions) ProjectVersions(EntryPath path, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        // Versions are always read with read access, regardless of the access used to list the
        // children, and with the transaction and identity sources used to list them.
        return (path, GetVersions(path, EntryAccess.Read, transactionSource, identitySource));
    }

    /// <summary>
    /// Tells whether the path is accepted; any path is accepted by default
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>Always <c>true</c></returns>
    private bool AcceptsPathCore(AnyPath path)
    {
        return true;
    }

    /// <summary>
    /// Gets the children, with versions
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>Collection with path and versions, for children having versions</returns>
    /// <exception cref="GalrozaOne.IO.FS9.Exceptions.FileSystem9IOException">If IO failed</exception>
    /// <exception cref="GalrozaOne.IO.FS9.Exceptions.FileSystem9EntryNotFoundException">If the path does not exist in that file system</exception>
    private IEnumerable<(EntryPath Path, ImmutableArray<EntryVersionInformation> Versions)> GetChildrenWithVersionsCore(AnyPath path, EntryAccess access, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        // GetChildren is enumerated lazily, and each child triggers its own GetVersions call with
        // read access and the transaction and identity passed here. Children whose
        // versions come back null are dropped, so with the default GetVersions that returns null
        // the result is always empty.
        return GetChildren(path, access, transactionSource, identitySource)
            .Select(a => ProjectVersions(a, transactionSource, identitySource))
            .Where(a => a.Versions.HasValue)
            .Select(a => (a.Path, a.Versions!.Value));
    }

    /// <summary>
    /// Gets the entry path from the given path
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>The parsed entry path</returns>
    /// <exception cref="ArgumentException">If the path holds no information</exception>
    private EntryPath GetEntryPathCore(AnyPath path)
    {
        // The second argument is false, and a null result is the only failure handled here; it is
        // turned into a regular ArgumentException rather than an IO error.
        var entryPath = TryParse(path, false, null, null);
        if (entryPath is null)
            throw Regular(new ArgumentException("Provided path must have some information"));
        return entryPath;
    }

    /// <summary>
    /// Gets the versions of the path; none by default
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns><c>null</c></returns>
    private ImmutableArray<EntryVersionInformation>? GetVersionsCore(AnyPath path, EntryAccess access, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        // Null here means no version information at all, which is distinct from an empty array;
        // GetChildrenWithVersions drops null but keeps empty.
        return default;
    }

    #endregion

    #region Get non main data fork stream

    /// <summary>
    /// Gets the stream for the requested fork.
    /// The main data stream is referenced again, other forks are created by <see cref="CreateNonMainDataFork"/>
    /// </summary>
    /// <param name="stream">The container stream.</param>
    /// <param name="forkID">The fork identifier.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <param name="length">The requested version length; if specified, avoids adding too much data to stream</param>
    /// <param name="previousVersion">The previous version of that entry, if any</param>
    /// <returns>
    /// Seekable stream
    /// </returns>
    /// <exception cref="GalrozaOne.IO.FS9.Exceptions.FileSystem9IOException">If IO failed</exception>
    /// <exception cref="GalrozaOne.IO.FS9.Exceptions.FileSystem9ForkNotFoundException">If the fork does not exist</exception>
    private EntryStream? CreateForkCore(EntryStream stream, EntryForkID forkID, EntryAccess access, TransactionSource? transactionSource, IdentitySource? identitySource, ulong? length, EntryVersionInformation? previousVersion)
    {
        // When both the container stream and the requested fork are main data, the same stream is
        // handed back as a new reference rather than a new stream; any other combination,
        // including a non-main container asked for main data, goes to CreateNonMainDataFork.
        if (stream.ForkID.IsMainData() && forkID.IsMainData()) return stream.Reference();
        return CreateNonMainDataFork(stream, forkID, access, transactionSource, identitySource, length, previousVersion);
    }

    /// <summary>
    /// Gets the stream for any fork other than main data.
    /// By default it throws a <see cref="NotSupportedException"/>
    /// </summary>
    /// <param name="stream">The container stream.</param>
    /// <param name="forkID">The fork identifier.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <param name="length">The requested version length; if specified, avoids adding too much data to stream</param>
    /// <param name="previousVersion">The previous version of that entry, if any</param>
    /// <returns>
    /// Seekable stream
    /// </returns>
    /// <exception cref="NotSupportedException"></exception>
    private EntryStream? CreateNonMainDataForkCore(EntryStream? stream, EntryForkID forkID, EntryAccess access, TransactionSource? transactionSource, IdentitySource? identitySource, ulong? length, EntryVersionInformation? previousVersion)
    {
        // Derived classes that support extra forks must override this; the exception is flagged
        // regular so it is treated as an expected refusal.
        throw Regular(new NotSupportedException());
    }
    #endregion

    #region Open non main data fork stream

    /// <summary>
    /// Gets the stream for the requested fork.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="version">The requested version.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <param name="forkID">The fork identifier.</param>
    /// <returns>
    /// Seekable stream
    /// </returns>
    /// <exception cref="GalrozaOne.IO.FS9.Exceptions.FileSystem9IOException">If IO failed</exception>
    /// <exception cref="GalrozaOne.IO.FS9.Exceptions.FileSystem9ForkNotFoundException">If the fork does not exist</exception>
    private EntryStream? OpenForkCore(AnyPath path, EntryForkID forkID, DateTime? version, EntryAccess access, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        if (path.EntryStream != null)
        {
            // A container stream already travels with the path, so main data is returned as a new
            // reference to that stream, which the caller may dispose.
            if (forkID.IsMainData()) return path.EntryStream.Reference();
            return OpenNonMainDataFork(path, forkID, version, access, transactionSource, identitySource);
        }

        // Without a container stream, main data falls back to Open, so a missing file surfaces as
        // Open's fork-not-found error rather than the entry-not-found thrown by
        // OpenNonMainDataFork.
        if (forkID.IsMainData())
            return Open(path, version, access, transactionSource, identitySource);
        return OpenNonMainDataFork(path, forkID, version, access, transactionSource, identitySource);
    }

    /// <summary>
    /// Gets the specific fork stream, where we know for sure no container stream is available
    /// By default it throws a <see cref="FileSystem9EntryNotFoundException"/>
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="version">The requested version.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <param name="forkID">The fork identifier.</param>
    /// <returns>
    /// Seekable stream
    /// </returns>
    /// <exception cref="GalrozaOne.IO.FS9.Exceptions.FileSystem9EntryNotFoundException">If the fork does not exist</exception>
    private EntryStream? OpenNonMainDataForkCore(AnyPath path, EntryForkID forkID, DateTime? version, EntryAccess access, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        // The default has no way to reach forks, so any non-main fork is reported as absent;
        // GetEntryPath runs first and will throw ArgumentException instead if the path holds no
        // information.
        throw new FileSystem9EntryNotFoundException("Fork does not exist", GetEntryPath(path), (ValueLog9EventDescriptor<PathValue>?)null);
    }

    private static TException RegularCore<TException>(TException ex) where TException : Exception
    {
        // Marks the exception in its Data dictionary so code that inspects it can tell this
        // expected, deliberate failure apart from an unexpected one; the same instance is returned
        // so the call can sit inside a throw expression.
        ex.Data["Regular"] = true;
        return ex;
    }

    #endregion

    #region Copy

    /// <summary>
    /// Tries to copy that path to the specified file system.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="versions">The version(s); first is always primary, the rest is optional</param>
    /// <param name="destination">The destination.</param>
    /// <param name="options">The options.</param>
    /// <param name="callback">The callback.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns><c>true</c> if it was handled, <c>false</c> otherwise</returns>
    private bool TryCopyCore(AnyPath path, DateTime?[] versions, AnyPath destination, EntryCopyOptions options, FileSystem9CopyCallback? callback, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        return false;
    }

    /// <summary>
    /// Tries to copy a path from the specified component system to this file system.
    /// </summary>
    /// <param name="destination">The component system holding the path.</param>
    /// <param name="path">The path.</param>
    /// <param name="versions">The version(s); first is always primary, the rest is optional</param>
    /// <param name="destinationPath">The destination path.</param>
    /// <param name="options">The options.</param>
    /// <param name="callback">The callback.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns><c>true</c> if it was handled, <c>false</c> otherwise</returns>
    private bool TryCopyFromCore(IComponentSystem9 destination, AnyPath path, DateTime?[] versions, AnyPath destinationPath, EntryCopyOptions options, FileSystem9CopyCallback? callback, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        // The copy is delegated to the other component system, with this file system passed as the
        // target, so it works only when that system exposes the copy service.
        var copyableDestination = destination.AsService<ICopyFileSystem9>();

        // A system without the copy service is not an error; false lets the caller use another
        // strategy.
        if (copyableDestination == default)
            return false;

        return copyableDestination.TryCopyTo(path, versions, this, destinationPath, options, callback, transactionSource, identitySource);
    }

    /// <summary>
    /// Copies this file system to the specified path.
    /// Implementation checks <see cref="CopyFrom"/> first
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="versions">The version(s); first is always primary, the rest is optional</param>
    /// <param name="destination">The destination.</param>
    /// <param name="destinationPath">The destination path.</param>
    /// <param name="options">The options.</param>
    /// <param name="callback">The callback.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns><c>true</c> if it was handled, <c>false</c> otherwise</returns>
    private bool CopyToCore(AnyPath path, DateTime?[] versions, IComponentSystem9 destination, AnyPath destinationPath, EntryCopyOptions options, FileSystem9CopyCallback? callback, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        // Both the destination and this file system must be instances of the CopyFrom type before
        // the in-system copy service is tried; with the default CopyFrom, the destination must be
        // of this runtime type or derived from it.
        if (!CopyFrom.IsInstanceOfType(destination)) return false;

        if (!CopyFrom.IsInstanceOfType(this))
            return false;
        // A missing copy service gives false rather than throwing, so the caller can fall back to
        // another way of copying.
        return this.AsService<ICopyFileSystem9>()?.TryCopy(path, versions, destinationPath, options, callback, transactionSource, identitySource) ?? false;
    }

    #endregion

    #region Move

    /// <summary>
    /// Tries to move that path within this file system.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="destination">The destination.</param>
    /// <param name="options">The options.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns><c>true</c> if it was handled, <c>false</c> otherwise</returns>
    private bool TryMoveCore(AnyPath path, AnyPath destination, EntryMoveOptions options, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        return false;
    }

    /// <summary>
    /// Moves from the source file system to the specified path.
    /// Implementation checks <see cref="CopyFrom"/> first
    /// </summary>
    /// <param name="source">The source file system.</param>
    /// <param name="path">The path in source FS.</param>
    /// <param name="destination">The destination.</param>
    /// <param name="options">The options.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>
    /// <c>true</c> if it was handled, <c>false</c> otherwise
    /// </returns>
    private bool TryMoveFromCore(IFileSystem9 source, AnyPath path, AnyPath destination, EntryMoveOptions options, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        // The move is done inside this file system through TryMove, which is only meaningful when
        // the source is of the accepted CopyFrom type; otherwise false is returned so another path
        // can be taken.
        if (!CopyFrom.IsInstanceOfType(source))
            return false;
        if (!CopyFrom.IsInstanceOfType(this))
            return false;
        // The default TryMove returns false, so this reports unhandled unless a derived class
        // overrides the move.
        return TryMove(path, destination, options, transactionSource, identitySource);
    }

    /// <summary>
    /// Moves to this file system from another provider
    /// </summary>
    /// <param name="path">The path</param>
    /// <param name="source">The source</param>
    /// <param name="destination">The destination path</param>
    /// <param name="options">The options.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source</param>
    private bool MoveFromCore(AnyPath path, IFileSystem9 source, AnyPath destination, EntryMoveOptions options, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        // The move is handed back to the source with this file system as the target, so the source
        // decides how entries leave it.
        var copyFileSystem9 = source.AsService<ICopyFileSystem9>();
        // A source without the copy service gives false, not an exception.
        if (copyFileSystem9 == default) return false;
        return copyFileSystem9.TryMoveFrom(this, path, destination, options, transactionSource, identitySource);
    }


    #endregion

    /// <summary>
    /// Type accepted as copy source; this file system's own type
    /// </summary>
    private Type GetCopyFromCore() => GetType();

    /// <summary>
    /// Returns copy source types through providers
    /// </summary>
    private IEnumerable<string> GetCopyFromTypesCore() => Array.Empty<string>();
}

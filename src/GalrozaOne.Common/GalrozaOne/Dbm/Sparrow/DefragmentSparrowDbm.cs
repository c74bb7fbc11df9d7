using GalrozaOne.Dbm.Concurrent;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.Utility;

namespace GalrozaOne.Dbm.Sparrow;

/// <summary>
/// Defragmentable SparrowDbm.
/// </summary>
/// <seealso cref="DefragmentDbm&lt;SparrowDbm&gt;" />
public class DefragmentSparrowDbm : DefragmentDbm<SparrowDbm>
{
    /// <summary>
    /// Entry path of the <see cref="IDbm"/> file
    /// </summary>
    /// <see cref="GalrozaOne.IO.FS9.EntryPath"/>
    private readonly EntryPath entryPath;

    /// <summary>
    /// The maximum key length.
    /// </summary>
    private readonly int maximumKeyLength;

    /// <summary>
    /// Size of an internal offset (one that refers to the start of something else).
    /// </summary>
    private readonly int offsetByteSize;

    /// <summary>
    /// The file system.
    /// </summary>
    private readonly IFileSystem9 fileSystem;

    /// <summary>
    /// Initializes a new instance of the <see cref="DefragmentSparrowDbm"/> class.
    /// </summary>
    /// <param name="filePath">The FileSystem9 path.</param>
    /// <param name="maximumKeyLength">The maximum length for a key, must be constant.</param>
    /// <param name="offsetByteSize">Size of an offset (which refers to internal information, like a balancing node or a key file).</param>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="asyncDefragment">if set to <c>true</c>, defragment is asynchronous.</param>
    public DefragmentSparrowDbm(AnyPath filePath, int maximumKeyLength, int offsetByteSize, IFileSystem9 fileSystem = null, bool asyncDefragment = true)
    {
        // A null file system falls back to the local one, and this same instance is used for every
        // sibling file.
        this.fileSystem = fileSystem ?? UnifiedFileSystem9.Local;
        entryPath = this.fileSystem.TryParse(filePath);
        this.maximumKeyLength = maximumKeyLength;
        this.offsetByteSize = offsetByteSize;
        // The main file and the logs are all opened with the same key length and offset size, so
        // entries can move between them during compaction.
        Initialize(() => new SparrowDbm(entryPath, this.maximumKeyLength, this.offsetByteSize, 8, this.fileSystem), () => OpenLog(true), OpenDeletionLog, OpenNewMain, FinalizeNewMain, asyncDefragment);
    }

    /// <summary>
    /// Siblings live in the same directory as the main file. For example, main "data" with suffix
    /// "log+" gives "data-log+".
    /// </summary>
    private EntryPath GetSiblingPath(string suffix) => entryPath.GetParent() / (entryPath.Name + "-" + suffix);

    private EntryPath GetInsertionLogPath() => GetSiblingPath("log+");

    private EntryPath GetDeletionLogPath() => GetSiblingPath("log-");

    private EntryPath GetNewMainPath() => GetSiblingPath("new");

    /// <summary>
    /// Asks whether to defragment.
    /// </summary>
    /// <param name="seekOrigin">The previous location of defragmentation.</param>
    /// <param name="mainDbm">The main DBM, so that actual length() can be called</param>
    /// <returns></returns>
    protected override bool DoAskDefragment(System.IO.SeekOrigin seekOrigin, SparrowDbm mainDbm)
    {
        // Defragmenting is proposed by default only when the previous location is End. Handlers of
        // OnAskDefragment may change Defragment before it is read back.
        var a = new DbmDefragmentEventArgs(seekOrigin, (long)mainDbm.OverwrittenEntriesCount, (long)mainDbm.EntriesCount, (long)mainDbm.OverwrittenBytesCount, (long)mainDbm.Length) { Defragment = seekOrigin == System.IO.SeekOrigin.End };
        OnAskDefragment(a);
        return a.Defragment;
    }

    /// <summary>
    /// Opens the insertion or deletion log.
    /// </summary>
    /// <param name="insertion">if set to <c>true</c>, opens the insertion log, otherwise the deletion log.</param>
    /// <returns></returns>
    private SparrowDbm OpenLog(bool insertion)
    {
        var b = insertion ? GetInsertionLogPath() : GetDeletionLogPath();
        // Any leftover log from an earlier run is removed first, so each compaction starts with an
        // empty log.
        fileSystem.TryDelete(b);
        return new SparrowDbm(b, maximumKeyLength, offsetByteSize, 8, fileSystem);
    }

    /// <summary>
    /// Opens the new entry.
    /// </summary>
    private SparrowDbm OpenNewMain()
    {
        var a = GetNewMainPath();
        // Any stale new main from an interrupted compaction is removed, so the rebuilt file starts
        // empty.
        fileSystem.TryDelete(a);
        return new SparrowDbm(a, maximumKeyLength, offsetByteSize, 8, fileSystem);
    }

    /// <summary>
    /// Finalizes the new main by deleting the old main file and renaming the new one to it.
    /// </summary>
    private void FinalizeNewMain(SparrowDbm a, SparrowDbm b, SparrowDbm c, SparrowDbm d)
    {
        // All four instances are disposed before any file is deleted or moved, so none of them
        // still refers to a file that is about to be removed or renamed.
        a.SafeDispose();
        b.SafeDispose();
        c.SafeDispose();
        d.SafeDispose();
        try
        {
            // Order matters: both logs and the old main are removed before the new file is moved
            // onto the main path. If any delete throws, the move is skipped and the new file stays
            // under its "-new" name.
            fileSystem.Delete(GetInsertionLogPath(), null, EntryAccess.Write);
            fileSystem.Delete(GetDeletionLogPath(), null, EntryAccess.Write);
            fileSystem.Delete(entryPath, null, EntryAccess.Write);
            fileSystem.Move(GetNewMainPath(), fileSystem, entryPath);
        }
        catch (FileSystem9Exception fileSystemException)
        {
            // Failures are logged and rethrown, so the caller is told that the commit did not
            // complete.
            Log9.WriteError($"Error while committing dbm: {fileSystemException}");
            throw;
        }
        catch (System.IO.IOException ioException)
        {
            Log9.WriteError($"Error while committing dbm: {ioException}");
            throw;
        }
    }

    /// <summary>
    /// Opens a <see cref="IDbm"/> that handles concurrency while its id is the same.
    /// </summary>
    /// <param name="id">The identifier of the shared <see cref="IDbm" />.</param>
    /// <param name="entryPath">The entry path of dbm (which encapsulates the file path).</param>
    /// <param name="maximumKeyLength">Maximum length of the key.</param>
    /// <param name="offsetByteSize">Size in bytes of an offset.</param>
    /// <param name="fileSystem">The file system.</param>
    /// <returns>
    /// shared <see cref="IDbm" />
    /// </returns>
    /// <see cref="SparrowDbm"/>
    /// <see cref="EntryPath"/>
    public static IDbm OpenShared(string id, AnyPath entryPath, int maximumKeyLength, int offsetByteSize, IFileSystem9 fileSystem = null)
    {
        // The defaulted file system is captured by both delegates, so creation and removal act on
        // the same store.
        fileSystem ??= UnifiedFileSystem9.Local;
        return new ConcurrentDbm(id,
                        () => new DefragmentSparrowDbm(entryPath, maximumKeyLength, offsetByteSize, fileSystem),
                        () => fileSystem.TryRemove(entryPath, EntryAccess.Write));
    }

    /// <summary>
    /// The deletion log lives beside the insertion log and is recreated empty in the same way.
    /// </summary>
    private SparrowDbm OpenDeletionLog() => OpenLog(false);
}

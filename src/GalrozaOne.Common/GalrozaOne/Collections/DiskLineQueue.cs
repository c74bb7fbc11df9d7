using System.Text;
using GalrozaOne.Aspect;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.Reflection;
using GalrozaOne.Utility;

namespace GalrozaOne.Collections;

/// <summary>
/// A line queue that works on a file system.
/// The queue is organized as a family of files. Each first-level sibling is a file, that has a unique
/// name (timestamp, GUID). Once pulled, all second-level files are taken, globbed, and removed from file system.
/// </summary>
[LightDispose]
public class DiskLineQueue : IAutoDisposable
{
    private IFileSystem9 _fileSystem9;
    private readonly IdentitySource _identitySource;
    private readonly EntryPath _rootPath;
    private DateTime _siblingDate;
    private Stream _siblingStream;
    private readonly object _updateLock = new();
    /// <summary>
    /// The separator is encoded once and appended after every pushed line.
    /// </summary>
    private static readonly byte[] _lineSeparatorBytes = GetUTF8Encoding().GetBytes(Environment.NewLine);

    private static Encoding GetUTF8Encoding()
    {
        return Encoding.UTF8;
    }

    public DiskLineQueue(IFileSystem9 fileSystem9, EntryPath relativePath, IdentitySource identitySource = null,
        TimeSpan? siblingsLifeTime = null)
    {
        _fileSystem9 = fileSystem9;
        _identitySource = identitySource;
        var spoolEntryPath =
            fileSystem9.AsService<ISpecialDirectoriesFileSystem9>()?.GetSpoolDirectory() ?? EntryPath.Absolute();
        // The queue's root lies under the spool directory when the file system provides one, and
        // under the absolute root otherwise.
        _rootPath = fileSystem9.GetCleanedDirectoryEntry(spoolEntryPath, relativePath, siblingsLifeTime);
    }

    void IAutoDisposable.LightDispose(bool disposing)
    {
        _fileSystem9?.Dispose();
        _fileSystem9 = null;
        ProtectedDispose();
    }

    private void ProtectedDispose()
    {
        lock (_updateLock)
        {
            _siblingStream?.Dispose();
            _siblingStream = null;
        }
    }

    /// <summary>
    /// Pushes the specified line.
    /// </summary>
    /// <param name="line">The line.</param>
    public void Push(string line)
    {
        Push(line.ToSingleton());
    }

    /// <summary>
    /// Pushes the specified lines.
    /// </summary>
    /// <param name="lines">The lines.</param>
    public void Push(IEnumerable<string> lines)
    {
        lock (_updateLock)
        {
            Stream stream = null;
            // No file is created until at least one line is present, so pushing an empty sequence
            // leaves the disk untouched.
            foreach (var line in lines)
            {
                stream ??= OpenSibling();
                var writeBytes = GetUTF8Encoding().GetBytes(line);
                stream.Write(writeBytes, 0, writeBytes.Length);
                stream.Write(_lineSeparatorBytes, 0, _lineSeparatorBytes.Length);
            }

            if (stream == null)
                return;
            stream.Flush();
        }
    }

    /// <summary>
    /// Pulls the specified lines.
    /// </summary>
    public IReadOnlyCollection<string> Pull()
    {
        lock (_updateLock)
        {
            // The open sibling is closed first, so the file currently being written can be read
            // and removed along with the rest.
            ProtectedDispose();
            if (!_fileSystem9.Exists(_rootPath, identitySource: _identitySource))
                return [];

            try
            {
                // Names begin with a UTC timestamp, so ordering by name drains lines in the order
                // they were written.
                return _fileSystem9.GetChildren(_rootPath, identitySource: _identitySource).OrderBy(ee => ee.Name).SelectMany(PullSibling).Read();
            }
            catch (FileSystem9EntryNotFoundException)
            {
                // we know someone else could do the job
                return [];
            }
        }
    }

    private IEnumerable<string> PullSibling(EntryPath path)
    {
        try
        {
            var lines = ReadSibling(path);
            _fileSystem9.TryRemove(path, identitySource: _identitySource);
            // This removal of the root is attempted after every sibling is drained, which lets the
            // root directory disappear once it is empty.
            _fileSystem9.TryRemove(_rootPath, identitySource: _identitySource);
            return lines;
        }
        catch (FileSystem9SharingViolationException)
        {
            // A file still held open elsewhere is skipped and stays on disk, to be drained by a
            // later Pull.
            return [];
        }
        catch (FileSystem9EntryNotFoundException)
        {
            // another puller already took this sibling; the others are still collected
            return [];
        }
    }

    private IReadOnlyCollection<string> ReadSibling(EntryPath path)
    {
        using var reader = new StreamReader(_fileSystem9.Open(path, identitySource: _identitySource), GetUTF8Encoding());
        return reader.ReadLines().Read();
    }

    /// <summary>
    /// Gets the new sibling.
    /// </summary>
    /// <returns></returns>
    private Stream OpenSibling()
    {
        // new date / null
        var now = Time.Now.DateTimeUtc;
        // elapsed time or first file
        if (_siblingStream == null || (now - _siblingDate).TotalHours >= 1)
        {
            ProtectedDispose();

            // Example: 14:05:09.123 UTC on 3 March 2024 gives "20240303T140509.123Z-<32 hex
            // digits>.txt". The GUID keeps names unique within the same millisecond.
            var siblingName = $"{now:yyyyMMdd\\THHmmss.fff\\Z}-{Guid.NewGuid():N}.txt";
            _siblingStream = _fileSystem9.Create(_rootPath / siblingName, identitySource: _identitySource);
            _siblingDate = now;
        }

        return _siblingStream;
    }

    public void Dispose()
    {
        LightDispose.DisposeSurrogate(this);
    }
}

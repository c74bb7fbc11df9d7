using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using GalrozaOne.Dimensional;
using GalrozaOne.Information;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Reflection;
using GalrozaOne.Threading;
using GalrozaOne.Time;
using GalrozaOne.Utility;
using JetBrains.Annotations;

namespace GalrozaOne.Log.File;

/// <summary>
/// CSV Log9 writer.
/// Appends chronologically sorted lines to <c>.log9.csv</c>.
/// When the file is new, a header describes columns.
/// </summary>
public class CsvLog9Writer : ILog9Writer
{
    /// <summary>
    /// Header writer.
    /// </summary>
    /// <param name="textWriter">The text writer.</param>
    protected void WriteHeader(TextWriter textWriter)
    {
        // Column order must match the argument order passed to the CSV writer in WriteStats;
        // changing one without the other shifts every value under the wrong header.
        _csvWriter.WriteLine(textWriter, new[] { "Time", "Level", "Group", "ID", "Description", "Value", "Type", "Specifier", "Method", "Class", "Thread", "Application" });
    }

    /// <summary>
    /// The rotation.
    /// </summary>
    private readonly CsvLog9WriterRotation _rotation;

    /// <summary>
    /// The path created.
    /// </summary>
    private DateTime? _pathCreated;

    /// <summary>
    /// The lock.
    /// </summary>
    private readonly object _lock = new();

    /// <summary>
    /// The suffix.
    /// </summary>
    private string _suffix;

    /// <summary>
    /// The CSV writer.
    /// </summary>
    private readonly CsvWriter _csvWriter;

    /// <summary>
    /// Is this writer enabled?
    /// </summary>
    private bool _enabled;

    private static IFileSystem9 FileSystem9 => UnifiedFileSystem9.Local;

    /// <inheritdoc/>
    public bool Enabled
    {
        get => _enabled;
        set => _enabled = value;
    }

    private readonly Log9Level _minimumLevel;

    /// <inheritdoc/>
    public Log9Level MinimumLevel => _minimumLevel;

    /// <summary>
    /// The name.
    /// </summary>
    private EntryPath _entryPath;

    /// <summary>
    /// Path for today.
    /// It will get re-evaluated if a day has passed.
    /// </summary>
    protected virtual EntryPath Path
    {
        get
        {
            var now = Time.Now.DateTimeUtc;
            // The path is rebuilt once 24 hours have passed since it was computed, not at
            // midnight, so a weekly name can switch up to a day after the week changes.
            if (_pathCreated.HasValue && (now - _pathCreated.Value).TotalDays >= 1)
                _entryPath = null;
            if (_entryPath == null)
            {
                _pathCreated = now;
                _entryPath = GetFilePath(now);
            }

            return _entryPath;
        }
    }

    /// <inheritdoc/>
    public void Dispose()
    {
    }

    /// <inheritdoc/>
    public void Write(IEnumerable<Log9Entry> entries)
    {
        if (!_enabled)
            return;
        lock (_lock)
            BeTryHard(() =>
            {
                // A fresh writer is opened and disposed for each batch, so nothing is buffered
                // between calls; an empty batch still opens, and may create, the file.
                using (var textWriter = Append(Path))
                    foreach (var entry in entries)
                        WriteStats(entry, textWriter);
            });
    }

    /// <inheritdoc/>
    public void Flush()
    {
    }

    /// <summary>
    /// Gets the file path.
    /// </summary>
    /// <param name="time">The time.</param>
    /// <returns></returns>
    protected virtual EntryPath GetFilePath(DateTime time)
    {
        var fileName = GetFileName(time);
        return FileSystem9.AsService<ISpecialDirectoriesFileSystem9>().GetLogDirectory() / fileName;
    }

    /// <summary>
    /// Gets the name of the file.
    /// </summary>
    /// <param name="time">The time.</param>
    /// <returns></returns>
    protected virtual string GetFileName(DateTime time)
    {
        switch (_rotation)
        {
            case CsvLog9WriterRotation.None:
            case CsvLog9WriterRotation.Truncate:
                return OSInformation.MachineName + _suffix + ".log9.csv";
            case CsvLog9WriterRotation.Weekly:
                // FirstDay with Monday means week 1 is the week holding 1 January, so early
                // January dates get W01 even while the same Monday-to-Sunday span sits in the
                // previous year's last week.
                var week = CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(time, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
                // For example a machine named HOST on 2024-01-10 with no suffix gives
                // "HOST-2024W02Z.log9.csv".
                return $"{OSInformation.MachineName}-{time.Year:0000}W{week:00}Z{_suffix}.log9.csv";
            default:
                throw new InvalidOperationException($"Unsupported rotation {_rotation}");
        }
    }

    protected TextWriter Append(EntryPath path)
    {
        // for the first we acknowledge there's no file if it doesn't exist (until proven otherwise)
        var isNew = !FileSystem9.Exists(path, EntryAccess.Read);
        // There is no upper bound here; the loop ends only when TryOpenAppend returns a writer,
        // and its catch branches either retry or, after ten tries, hand back TextWriter.Null.
        for (var i = 0;; ++i)
        {
            var textWriter = TryOpenAppend(path, i, ref isNew);
            if (textWriter != null)
                return textWriter;
        }
    }


    private TextWriter TryOpenAppend(EntryPath path, int tryCount, ref bool isNew)
    {
        try
        {
            TextWriter textWriter = new StreamWriter(OpenAppend(path, isNew), Encoding.UTF8);
            if (isNew)
                WriteHeader(textWriter);
            return textWriter;
        }
        catch (FileNotFoundException)
        {
            isNew = true;
        }
        catch (FileSystem9EntryNotFoundException)
        {
            isNew = true;
        }
        catch (ObjectDisposedException)
        {
            isNew = true;
        }
        catch (UnauthorizedAccessException)
        {
            // Once a suffix is set, a further access failure retries, and after more than ten
            // tries hands back TextWriter.Null.
            if (!string.IsNullOrEmpty(_suffix))
                return tryCount > 10 ? TextWriter.Null : null;
            // After more than ten refusals the writer falls back to an ".alt" file; clearing
            // _entryPath makes the next Path read build the new name.
            if (tryCount > 10)
            {
                _suffix = ".alt";
                isNew = true;

                // force new path creation
                _entryPath = null;
            }
        }
        catch (IOException)
        {
            if (tryCount > 10)
                return TextWriter.Null; // dead
        }
        catch
        {
            if (tryCount > 10)
                return TextWriter.Null; // dead
            // An unknown failure may mean the file vanished or was created meanwhile, so the
            // header decision is made again from what is on disk.
            isNew = !FileSystem9.Exists(path, EntryAccess.Read); // check again, better be safe
        }

        return null;
    }

    private static EntryStream OpenAppend(EntryPath path, bool isNew)
    {
        if (!isNew)
        {
            var entryStream = FileSystem9.Open(path, null, EntryAccess.ReadWrite);
            // This assignment only changes the local copy, so an existing but empty file gets a
            // BOM here and no header in TryOpenAppend.
            isNew = entryStream.Seek(0, SeekOrigin.End) == 0;
            if (isNew)
                WriteBom(entryStream);
            return entryStream;
        }

        // Creation is serialized across processes so two writers do not both truncate and head the
        // same file; the lock waits at most 5000 ms.
        using (Threading.Lock.GlobalLock.Enter("csv9lock", 5000, false))
        {
            var entryStream = FileSystem9.Create(path);
            WriteBom(entryStream);
            return entryStream;
        }
    }

    private static void WriteBom(EntryStream entryStream)
    {
        // These three bytes are the UTF-8 byte order mark, written only at offset zero of a new or
        // empty file.
        entryStream.WriteByte(0xEF);
        entryStream.WriteByte(0xBB);
        entryStream.WriteByte(0xBF);
    }

    // make it throw nothing
    private static void BeTryHard([InstantHandle] Action a)
    {
        // A batch that fails three times is dropped silently, so a logging failure never reaches
        // the caller.
        for (var i = 0; i < 3; i++)
        {
            try
            {
                a();
                break;
            }
            catch
            {
            }
        }
    }

    private void WriteStats(Log9Entry entry, TextWriter textWriter)
    {
        if (textWriter == null)
            return;
        // Each row is stamped with the time of writing, not the entry's own time.
        var time = Time.Now.DateTimeOffset.ToIsoString();
        var group = entry.Group?.ID ?? "";
        var level = GetLevel(entry.Level);
        var id = string.Join(".", entry.Event.ID);
        var callContext = entry.GetLog9CallContext() ?? Log9CallContext.FromCurrentContext();
        foreach (var value in GetValues(entry))
            _csvWriter.WriteLine(textWriter, time, level, group, id, entry.Event.FriendlyName, value.Value?.StringValue,
                value.Value?.GetDimension(CultureInfo.InvariantCulture), value.Key,
                callContext.MethodName, callContext.ClassName, callContext.ThreadName, callContext.ApplicationName);
    }

    private static IEnumerable<KeyValuePair<string, AnyValue>> GetValues(Log9Entry entry)
    {
        // this is dirty
        var values = entry.Values.Where(i => !i.Key.StartsWith(".")).ToArray();
        // An entry with no visible values still gets exactly one row, with empty value and
        // specifier columns.
        if (values.Length == 0)
            return new SingleItemList<KeyValuePair<string, AnyValue>>(new KeyValuePair<string, AnyValue>("", null));
        // The unnamed value, keyed "", sorts first; other rows keep their dictionary order.
        return values.OrderBy(i => i.Key != "");
    }

    /// <summary>
    /// Gets the name of the level.
    /// </summary>
    /// <param name="logLevel">The log level.</param>
    /// <returns>The level name</returns>
    private static string GetLevel(Log9Level logLevel)
    {
        switch (logLevel)
        {
            case Log9Level.LowDebug: return "………";
            case Log9Level.Debug: return "...";
            case Log9Level.Default: return "   ";
            case Log9Level.Warning: return "/!\\";
            case Log9Level.Error: return "ERR";
            case Log9Level.Failure: return "FAIL";
            default:
                // Any level added to Log9Level must be mapped here, or writing that entry throws
                // and is swallowed by the retry loop.
                throw new ArgumentOutOfRangeException(nameof(logLevel));
        }
    }
}

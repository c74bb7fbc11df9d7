/*
 * Keeps agent status in a JSON file under a fast temp directory. Each mutation writes the whole
 * object immediately under a global named lock. Instance is one shared in-memory copy, while Load
 * reads a fresh one from disk. SetOnReload returns a scope whose disposal puts back and saves the
 * previous entry.
 */
using System.Runtime.Serialization;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.MetaAssembly.Threading;
using GalrozaOne.Reflection;
using GalrozaOne.Threading.Lock;

namespace GalrozaOne.Backup.Api.Objects;

[DataContract(Name = nameof(AgentStatus))]
public class AgentStatus
{
    public static readonly AgentStatus Instance = new();

    [DataMember(Name = nameof(Step))]
    public AgentStatusStep Step { get; set; }

    [DataMember(Name = nameof(OnReload))]
    public Log9Entry? OnReload { get; set; }

    public void SetStep(AgentStatusStep value)
    {
        Step = value;
        Save();
    }

    /// <summary>
    /// The stored entry is handed out once: it is cleared and saved, so a later call returns null,
    /// and the returned copy is restamped with the current time.
    /// </summary>
    public Log9Entry? PullPreviousOnReload()
    {
        var onReload = OnReload;
        if (onReload == null)
            return null;
        OnReload = null;
        Save();
        return onReload.WithTime(DateTimeOffset.Now);
    }

    /// <summary>
    /// Disposing the result restores the entry that was there before this call and saves again.
    /// </summary>
    public IDisposable SetOnReload(Log9Entry? entry)
    {
        var onReload = OnReload;
        OnReload = entry;
        Save();
        return Disposable.Create<Log9Entry?>(RestoreOnReload, onReload);
    }

    private void RestoreOnReload(Log9Entry? entry)
    {
        OnReload = entry;
        Save();
    }

    private static EntryPath GetStatusPath(IFileSystem9 fs)
    {
        var specialDirectories = fs.AsService<ISpecialDirectoriesFileSystem9>()!;
        return specialDirectories.GetFastTempDirectory(specialDirectories.EditorRelativePath) / EntryPath.GetNice("AgentStatus.json");
    }

    public static AgentStatus? Load()
    {
        try
        {
            using var _ = GetLock();
            var fs = UnifiedFileSystem9.Local;
            return fs.Load<AgentStatus>(GetStatusPath(fs));
        }
        catch (FileSystem9EntryNotFoundException)
        {
            // A missing file means no status was saved yet, so null is returned instead of
            // throwing.
            return null;
        }
    }

    /// <summary>
    /// Load and Save share this named lock, so a read cannot interleave with a write.
    /// </summary>
    private static IDisposable? GetLock()
        => GlobalLock.Enter("AgentStatus", 5000, false);

    private void Save()
    {
        using var __ = GetLock();
        // Only sharing violations are retried, at most three times. If all three attempts fail,
        // nothing is saved, and any other exception propagates.
        for (var i = 0; i < 3; i++)
        {
            try
            {
                var fs = UnifiedFileSystem9.Local;
                fs.Save(this, GetStatusPath(fs));
                break;
            }
            catch (FileSystem9SharingViolationException) { }
        }
    }
}

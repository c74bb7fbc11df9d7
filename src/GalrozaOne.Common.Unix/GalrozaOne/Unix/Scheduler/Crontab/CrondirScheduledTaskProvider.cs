using GalrozaOne.Information;
using GalrozaOne.Scheduler;

namespace GalrozaOne.Unix.Scheduler.Crontab;

/// <summary>
/// Scheduled tasks as crontab files (with a user column) in a cron.d folder, one file per task name.
/// </summary>
public abstract class CrondirScheduledTaskProvider : ILocalScheduledTaskProvider, ICrondirScheduledTaskProvider
{
    /// <summary>
    /// Gets the cron.d folder.
    /// </summary>
    public abstract string Crondir { get; }

    /// <summary>
    /// Gets the user the tasks run as (files in cron.d are run by the system cron).
    /// </summary>
    protected virtual string User => "root";

    public bool CanLimitTasks => false;

    public bool CanStartWhenAvailable => false;

    public virtual int Priority => 10;

    /// <summary>
    /// Usable when the cron.d folder exists.
    /// </summary>
    public bool Load() => Directory.Exists(Crondir);

    /// <summary>
    /// Cron only runs files in cron.d whose names are letters, digits, '-' and '_':
    /// "Galroza One Backup update" becomes "galroza-one-backup-update".
    /// </summary>
    protected virtual string GetFileName(string? displayName)
    {
        var name = new string((displayName ?? "scheduled-task").ToLowerInvariant().Select(c => char.IsAsciiLetterOrDigit(c) || c == '_' ? c : '-').ToArray());
        return name.Trim('-');
    }

    private IReadOnlyList<CrontabFile> LoadFiles()
    {
        var files = new List<CrontabFile>();
        if (!Directory.Exists(Crondir))
            return files;
        foreach (var path in Directory.EnumerateFiles(Crondir).Order())
        {
            try
            {
                files.Add(CrontabFile.Load(path, true));
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
        return files;
    }

    public IEnumerable<ScheduledTask> GetTasks() => LoadFiles().SelectMany(f => f.Tasks).ToList();

    public void Create(string? optionalDisplayName, string? optionalAuthor, string? optionalComment, Func<CrontabScheduledTask, string> getLogFileName, params ScheduledTask[] scheduledTasks)
    {
        var path = Path.Combine(Crondir, GetFileName(optionalDisplayName));
        var file = File.Exists(path)
            ? CrontabFile.Load(path, true, getLogFileName)
            : CrontabFile.Create(path, optionalAuthor, optionalComment ?? optionalDisplayName, true, getLogFileName);
        foreach (var scheduledTask in scheduledTasks)
        {
            // a task already in the file is not written twice
            if (file.Tasks.Concat(file.MutableTaskCrontabLine.Tasks).Any(t => ((ScheduledTask)t).Equals(scheduledTask)))
                continue;
            file.MutableTaskCrontabLine.Add(new CrontabScheduledTask(scheduledTask.ApplicationPath, scheduledTask.Parameters,
                scheduledTask.DayOfWeek, scheduledTask.StartHourOfDay, User, file.MutableTaskCrontabLine));
        }
        file.Save(OSInformation.System);
    }

    public bool Delete(params ScheduledTask[] scheduledTasks)
    {
        var files = LoadFiles();
        var found = scheduledTasks.Select(t => Find(files, t)).Where(t => t != null).Select(t => t!).ToList();
        foreach (var task in found)
            task.CrontabLine.Remove(task);
        foreach (var file in found.Select(t => t.CrontabLine.File).Distinct())
            file.Save(OSInformation.System);
        return found.Count > 0;
    }

    public DateTime? GetNextSchedule(ScheduledTask scheduledTask, DateTime? from) => scheduledTask.GetNextSchedule(from);

    public bool Owns(ScheduledTask scheduledTask) => Find(LoadFiles(), scheduledTask) != null;

    /// <summary>
    /// Finds the task in the files: by value (command, day and time) and, for a crontab task, by user too.
    /// </summary>
    private static CrontabScheduledTask? Find(IEnumerable<CrontabFile> files, ScheduledTask scheduledTask)
    {
        return files.SelectMany(f => f.Tasks).FirstOrDefault(t => scheduledTask is CrontabScheduledTask crontabScheduledTask
            ? t.Equals(crontabScheduledTask)
            : ((ScheduledTask)t).Equals(scheduledTask));
    }
}

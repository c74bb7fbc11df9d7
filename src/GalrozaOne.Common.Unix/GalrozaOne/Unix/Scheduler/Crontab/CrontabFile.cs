using Mono.Unix.Native;

namespace GalrozaOne.Unix.Scheduler.Crontab;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Crontab file
/// </summary>
public class CrontabFile
{
    private readonly Func<CrontabScheduledTask, string> _getLogFileName;
    private readonly string _filePath;
    private readonly CrontabLine[] _lines;
    private readonly TaskCrontabLine _taskCrontabLine;
    private readonly CrontabFormatting _formatting;
    private readonly bool _hasUser;

    private CrontabFile(string filePath, bool hasUser, Func<CrontabScheduledTask, string>? getLogFileName)
    {
        string? logFileName = null;
        // The default log name is the file name, computed on first use and then reused for every
        // task of this file.
        _getLogFileName = getLogFileName ?? (_ => logFileName ??= System.IO.Path.GetFileName(filePath));
        _filePath = filePath;
        _formatting = new CrontabFormatting();
        _hasUser = hasUser;
        // Lines are read eagerly here because ReadLines holds the file open only while it is
        // enumerated; a missing file makes construction throw.
        _lines = ReadLines(Path, Formatting, this).ToArray();
        // The mutable line starts empty; tasks added through it are written after the last task
        // line read from the file.
        _taskCrontabLine = new TaskCrontabLine(this);
    }

    private CrontabFile(string filePath, CrontabFormatting formatting, bool hasUser, Func<CrontabScheduledTask, string> getLogFileName, params string[] lines)
    {
        _getLogFileName = getLogFileName;
        _hasUser = hasUser;
        _filePath = filePath;
        _formatting = formatting;
        // Every given line is kept as raw text, so a created file holds no task line until tasks
        // are added to the mutable line.
        _lines = (from l in lines select (CrontabLine)new RawCrontabLine(l)).ToArray();
        _taskCrontabLine = new TaskCrontabLine(this);
    }

    /// <summary>
    /// Gets the path of this file.
    /// </summary>
    public string Path => _filePath;

    /// <summary>
    /// Gets the lines.
    /// </summary>
    public CrontabLine[] Lines => _lines;

    /// <summary>
    /// Writable line, for user programs.
    /// </summary>
    public TaskCrontabLine MutableTaskCrontabLine => _taskCrontabLine;

    /// <summary>
    /// Gets all tasks.
    /// </summary>
    public IEnumerable<CrontabScheduledTask> Tasks => Lines.OfType<TaskCrontabLine>().SelectMany(s => s.Tasks);

    /// <summary>
    /// Gets the formatting, related to this file.
    /// </summary>
    public CrontabFormatting Formatting => _formatting;

    /// <summary>
    /// Gets a value indicating whether there is a user in lines.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance has user; otherwise, <c>false</c>.
    /// </value>
    public bool HasUser => _hasUser;

    /// <summary>
    /// Finds the scheduled task by paramters, since it has the same hash code.
    /// May be used to find the actual task.
    /// </summary>
    /// <param name="scheduledTask">The task, regardless of what file it belongs to.</param>
    /// <returns></returns>
    public CrontabScheduledTask? FindScheduledTask(GalrozaOne.Scheduler.ScheduledTask scheduledTask)
    {
        // The cast throws for a task that is not a CrontabScheduledTask.
        var crontabScheduledTask = (CrontabScheduledTask)scheduledTask;
        // A task already belonging to this file is returned as is; a task from another file is
        // matched by value.
        if (crontabScheduledTask.CrontabLine.File == this)
            return crontabScheduledTask;
        return Lines.OfType<TaskCrontabLine>().SelectMany(s => s.Tasks).FirstOrDefault(s => s.Equals(crontabScheduledTask));
    }

    /// <summary>
    /// Loads the specified crontab file.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <param name="hasUser">if set to <c>true</c> user columns exist.</param>
    /// <param name="getLogFileName"></param>
    /// <returns>The loaded crontab file</returns>
    public static CrontabFile Load(string filePath, bool hasUser, Func<CrontabScheduledTask, string>? getLogFileName = null) => new(filePath, hasUser, getLogFileName);

    public static CrontabFile Create(string filePath, string? optionalAuthor, string? optionalComment, bool hasUser, Func<CrontabScheduledTask, string> getLogFileName)
    {
        // Column widths for a new file, matching the header line written below.
        var formatting = new CrontabFormatting
        {
            MnLength = 4,
            HrLength = 3,
            DLength = 2,
            MoLength = 3,
            DowLength = 21,
            UserLength = 7
        };
        return new CrontabFile(filePath, formatting, hasUser, getLogFileName,
            "# " + (optionalAuthor ?? "Generated crontab file"),
            "# " + optionalComment,
            "",
            hasUser ? "PATH=" + Environment.GetEnvironmentVariable("PATH") : "# using default path",
            "",
            hasUser ? "#mn hr d mo dow                  user   command" : "#mn hr d mo dow                  command"
            );
    }

    /// <summary>
    /// Reads the lines of the given crontab file.
    /// </summary>
    private static IEnumerable<CrontabLine> ReadLines(string filePath, CrontabFormatting formatting, CrontabFile file)
    {
        using var reader = File.OpenText(filePath);
        string? rawLine;
        while ((rawLine = reader.ReadLine()) != null)
            yield return CrontabLine.Read(rawLine, formatting, file);
    }

    /// <summary>
    /// Saves the file.
    /// </summary>
    /// <param name="systemInformation"></param>
    public void Save(GalrozaOne.Information.SystemInformation systemInformation)
    {
        // A file with no task left is deleted rather than written empty.
        if (!Tasks.Any() && !MutableTaskCrontabLine.Tasks.Any())
        {
            File.Delete(_filePath);
            return;
        }
        Save(systemInformation, Path);
    }

    /// <summary>
    /// Saves the file.
    /// </summary>
    private void Save(GalrozaOne.Information.SystemInformation systemInformation, string path)
    {
        TaskCrontabLine? lastTaskCrontabLine;
        CrontabLine[] lines;
        // The file is rewritten from scratch, raw lines included, in their read order.
        using (var stream = File.CreateText(_filePath))
        {
            lastTaskCrontabLine = Lines.OfType<TaskCrontabLine>().LastOrDefault();
            lines = Lines;
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                Write(stream, line);
                // New tasks are inserted right after the last parsed task line, keeping them
                // grouped with existing tasks.
                if (line == lastTaskCrontabLine)
                    Write(stream, MutableTaskCrontabLine);
            }
            // When no task line was read, new tasks go at the end of the file.
            if (lastTaskCrontabLine == null)
                Write(stream, MutableTaskCrontabLine);
        }
        // On macOS the file is limited to owner read and write after every save.
        if (systemInformation.Kernel == GalrozaOne.Information.OSKernelType.MacOS)
        {
            Syscall.chmod(path, FilePermissions.S_IRUSR | FilePermissions.S_IWUSR); // 0600
        }
    }

    /// <summary>
    /// Writes all text lines of the given line.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <param name="line">The line.</param>
    private void Write(TextWriter stream, CrontabLine line)
    {
        foreach (var l in line.GetLines(Formatting, HasUser, _getLogFileName))
        {
            stream.WriteLine(l);
        }
    }
}

namespace GalrozaOne.Unix.Scheduler.Crontab;

using System;
using System.Collections.Generic;

/// <summary>
/// Base crontab line.
/// </summary>
public abstract class CrontabLine
{
    /// <summary>
    /// Gets the lines, to be written to crontab file.
    /// </summary>
    /// <param name="formatting"></param>
    /// <param name="hasUser">If true, takes user seriously, and prepend command with unix username. Otherwise, unix username is discarded, and the command is run as current user.</param>
    /// <param name="getLogFileName"></param>
    public abstract IEnumerable<string> GetLines(CrontabFormatting formatting, bool hasUser, Func<CrontabScheduledTask, string> getLogFileName);

    /// <summary>
    /// Reads the specified crontab line.
    /// </summary>
    /// <param name="rawLine">The raw line.</param>
    /// <param name="formatting">The formatting.</param>
    /// <param name="file">The file.</param>
    /// <returns>Read crontab line</returns>
    public static CrontabLine Read(string rawLine, CrontabFormatting formatting, CrontabFile file) => TaskCrontabLine.TryParse(rawLine, formatting, file) ?? (CrontabLine)new RawCrontabLine(rawLine);
}

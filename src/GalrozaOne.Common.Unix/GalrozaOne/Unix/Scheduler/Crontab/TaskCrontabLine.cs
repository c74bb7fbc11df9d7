/*
 * Parses one crontab schedule line into weekly scheduled tasks, and writes such tasks back out as
 * crontab lines. TryParse calls ParseTasks, which accepts a line only if its day-of-month and
 * month fields are "*" and its minute and hour fields are numbers, lists or ranges. It expands the
 * minute, hour and day-of-week fields into one task per combination. While parsing, the widths of
 * the columns it sees are recorded in a shared CrontabFormatting so that rewritten lines can line
 * up. GetLines echoes the raw text until Add or Remove changes the task list; after that, tasks
 * that share a time of day are regrouped into one line each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GalrozaOne.Text;
using GalrozaOne.Utility;

namespace GalrozaOne.Unix.Scheduler.Crontab
{
    /// <summary>
    /// Task crontab line
    /// </summary>
    public class TaskCrontabLine : CrontabLine
    {
        /// <summary>
        /// Expanded tasks, one per combination of day of week, hour and minute.
        /// </summary>
        private readonly IList<CrontabScheduledTask> _tasks;

        /// <summary>
        /// Owning file: its HasUser picks the parse pattern in TryParse, and its Formatting gives
        /// the column widths used by GetLine.
        /// </summary>
        private readonly CrontabFile _file;

        /// <summary>
        /// Reconstitute line unless it is modified.
        /// </summary>
        private string _reconstitutedLine;
        /// <summary>
        /// Initializes a new instance of the <see cref="TaskCrontabLine"/> class.
        /// </summary>
        public TaskCrontabLine(CrontabFile file)
        {
            _file = file;
            _tasks = new List<CrontabScheduledTask>();
        }

        /// <summary>
        /// Cron fields are separated by runs of spaces, and each separator is captured (mnsp, hrsp,
        /// ...) so that the width of a field plus its gap can be measured. The user field sits
        /// between the day of week and the command, and the command takes the rest of the line.
        /// </summary>
        static private readonly Regex UserRegex = RegexFactory.Create(@"(?<mn>[^ ]+)(?<mnsp> +)(?<hr>[^ ]+)(?<hrsp> +)(?<d>[^ ]+)(?<dsp> +)(?<mo>[^ ]+)(?<mosp> +)(?<dow>[^ ]+)(?<dowsp> +)(?<user>[^ ]+)(?<usersp> +)(?<command>.*)", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// Same pattern without the user field; the user and usersp groups then read as empty
        /// strings.
        /// </summary>
        static private readonly Regex NotUserRegex = RegexFactory.Create(@"(?<mn>[^ ]+)(?<mnsp> +)(?<hr>[^ ]+)(?<hrsp> +)(?<d>[^ ]+)(?<dsp> +)(?<mo>[^ ]+)(?<mosp> +)(?<dow>[^ ]+)(?<dowsp> +)(?<command>.*)", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// The "-" and "+" entries give the lowest and highest value of the field, used for "*" and
        /// for missing range ends; sun maps to 0, as in DayOfWeek numbering.
        /// </summary>
        static private readonly Dictionary<string, int> DowKeywords = new Dictionary<string, int> { { "-", 0 }, { "+", 6 }, { "mon", 1 }, { "tue", 2 }, { "wed", 3 }, { "thu", 4 }, { "fri", 5 }, { "sat", 6 }, { "sun", 0 } };
        /// <summary>
        /// Names used when writing the day-of-week column back out.
        /// </summary>
        static private readonly Dictionary<DayOfWeek, string> DowNames = new Dictionary<DayOfWeek, string> { { DayOfWeek.Monday, "mon" }, { DayOfWeek.Tuesday, "tue" }, { DayOfWeek.Wednesday, "wed" }, { DayOfWeek.Thursday, "thu" }, { DayOfWeek.Friday, "fri" }, { DayOfWeek.Saturday, "sat" }, { DayOfWeek.Sunday, "sun" } };
        /// <summary>
        /// Hours run from 0 to 23 and minutes from 0 to 59.
        /// </summary>
        static private readonly Dictionary<string, int> HrKeywords = new Dictionary<string, int> { { "-", 0 }, { "+", 23 } };
        static private readonly Dictionary<string, int> MnKeywords = new Dictionary<string, int> { { "-", 0 }, { "+", 59 } };

        /// <summary>
        /// Gets the tasks.
        /// </summary>
        /// <value>
        /// The tasks.
        /// </value>
        public IList<CrontabScheduledTask> Tasks => _tasks;

        /// <summary>
        /// Gets the file.
        /// </summary>
        /// <value>
        /// The file.
        /// </value>
        public CrontabFile File => _file;

        /// <summary>
        /// Parses the specified line.
        /// </summary>
        /// <param name="rawLine">The line.</param>
        /// <param name="formatting">The formatting.</param>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        public static TaskCrontabLine TryParse(string rawLine, CrontabFormatting formatting, CrontabFile file)
        {
            var crontabLine = new TaskCrontabLine(file);
            // The same formatting object is passed for every line, so widths accumulate across the
            // file.
            var tasks = ParseTasks(rawLine, formatting, crontabLine, file.HasUser);
            if (tasks == null)
                return null;
            crontabLine.Tasks.AddRange(tasks);
            // Keeping the raw text makes GetLines reproduce the line exactly, spacing and
            // redirection included, until the task list changes.
            crontabLine._reconstitutedLine = rawLine;
            return crontabLine;
        }

        /// <summary>
        /// Removes the specified task.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns></returns>
        public bool Remove(CrontabScheduledTask task)
        {
            // Clearing the kept text makes GetLines rebuild this line from its tasks.
            _reconstitutedLine = null;
            return Tasks.Remove(task);
        }

        /// <summary>
        /// Adds the specified task.
        /// </summary>
        /// <param name="task">The task.</param>
        public void Add(CrontabScheduledTask task)
        {
            _reconstitutedLine = null;
            Tasks.Add(task);
        }

        /// <summary>
        /// Parses the tasks.
        /// </summary>
        public static IEnumerable<CrontabScheduledTask> ParseTasks(string line, CrontabFormatting formatting, TaskCrontabLine crontabLine, bool hasUser)
        {
            // Blank lines and comments return null, which TryParse treats as not a task line.
            line = line.Trim();
            if (line.IsNullOrEmpty())
                return null;
            if (line.StartsWith("#"))
                return null;

            var match = (hasUser ? UserRegex : NotUserRegex).Match(line);

            if (!match.Success)
            {
                return null;
            }

            var mn = match.Groups["mn"].Value;
            var hr = match.Groups["hr"].Value;
            var d = match.Groups["d"].Value;
            var mo = match.Groups["mo"].Value;
            var dow = match.Groups["dow"].Value;

            var user = match.Groups["user"].Value;

            // Widths are widened before the field checks below, so a line rejected afterwards
            // still affects column alignment.
            if (formatting != null)
            {
                formatting.MnLength = Math.Max(formatting.MnLength, mn.Length + match.Groups["mnsp"].Value.Length);
                formatting.HrLength = Math.Max(formatting.HrLength, hr.Length + match.Groups["hrsp"].Value.Length);
                formatting.DLength = Math.Max(formatting.DLength, d.Length + match.Groups["dsp"].Value.Length);
                formatting.MoLength = Math.Max(formatting.MoLength, mo.Length + match.Groups["mosp"].Value.Length);
                formatting.DowLength = Math.Max(formatting.DowLength, dow.Length + match.Groups["dowsp"].Value.Length);
                formatting.UserLength = Math.Max(formatting.UserLength, user.Length + match.Groups["usersp"].Value.Length);
            }

            // year is not supported
            if (d != "*" || mo != "*")
            {
                return null;
            }

            // don't know what to do with * in the hour of day
            // and we only accept numeric minutes and hours, single or in lists and ranges
            if (!IsNumeric(hr) || !IsNumeric(mn))
            {
                return null;
            }

            var rawCommand = match.Groups["command"].Value;
            const StringComparison comparison = StringComparison.Ordinal;
            // Element 0 becomes the application path; element 1, if present, holds the parameters.
            var rawTask = rawCommand.SplitQuotes(" ", "'", StringSplitOptions.None, 2, false, "\t").ToArray();
            var app = rawTask[0];
            string parameters;
            if (rawTask.Length > 1)
            {
                parameters = rawTask[1].Trim();
                // Everything from the first '>' onward is dropped, so output redirection is not
                // kept as a parameter; GetLine appends its own redirect.
                var redirectorIndex = parameters.IndexOf('>', comparison);
                if (redirectorIndex >= 0)
                    parameters = parameters.Substring(0, redirectorIndex).TrimEnd(' ', '\t');
                // Escaped quotes are unescaped here and escaped again by GetLine.
                parameters = parameters.Replace("\\'", "'");
            }
            else
                parameters = null;
            // Template task whose Monday and zero time are replaced by the Apply steps below.
            var scheduledTask = new CrontabScheduledTask(app, parameters,
                DayOfWeek.Monday, TimeSpan.Zero,
                user, crontabLine);
            // Cross product of days, hours and minutes. For example, dow "mon,wed", hr "8,20" and
            // mn "30" give four tasks: Mon 8:30, Mon 20:30, Wed 8:30 and Wed 20:30. The sequence
            // is lazy and is built only when enumerated.
            var schedules = EnumerateValues(dow, DowKeywords)
                .Select(i => ApplyWeekDay(scheduledTask, i))
                .SelectMany(s => EnumerateValues(hr, HrKeywords).Select(i => ApplyHour(s, i)))
                .SelectMany(s => EnumerateValues(mn, MnKeywords).Select(i => ApplyMinute(s, i)));
            return schedules;
        }

        static private bool IsNumeric(string s)
        {
            return int.TryParse(s, out _) || s.Split(',', '-').All(p => int.TryParse(p, out _));
        }

        /// <summary>
        /// Each Apply method builds a new task that copies the other fields and replaces only the
        /// hour, the minute or the day.
        /// </summary>
        static private CrontabScheduledTask ApplyHour(CrontabScheduledTask s, int x)
        {
            var startHourOfDay = s.StartHourOfDay;
            return new CrontabScheduledTask(s.ApplicationPath, s.Parameters,
                s.DayOfWeek, new TimeSpan(x, startHourOfDay.Minutes, 0),
                s.User, s.CrontabLine);
        }

        static private CrontabScheduledTask ApplyMinute(CrontabScheduledTask s, int x)
        {
            var startHourOfDay = s.StartHourOfDay;
            return new CrontabScheduledTask(s.ApplicationPath, s.Parameters,
                s.DayOfWeek, new TimeSpan(startHourOfDay.Hours, x, 0),
                s.User, s.CrontabLine);
        }

        static private CrontabScheduledTask ApplyWeekDay(CrontabScheduledTask s, int x)
        {
            // Folds 7 to 0, so both 0 and 7 give Sunday.
            if (x >= 7)
                x -= 7;
            return new CrontabScheduledTask(s.ApplicationPath, s.Parameters,
                (DayOfWeek)x, s.StartHourOfDay,
                s.User, s.CrontabLine);
        }

        /// <summary>
        /// Enumerates the "literal values", a * yields all
        /// </summary>
        /// <param name="literalValues">The literal values.</param>
        /// <param name="keywords">keywords to numbers</param>
        /// <returns></returns>
        public static IEnumerable<int> EnumerateValues(string literalValues, IDictionary<string, int> keywords)
        {
            // Each comma-separated item is expanded on its own, and the results are concatenated
            // in order.
            foreach (var literalValue in literalValues.Split(","))
            {
                string s;
                var slashIndex = literalValue.IndexOf('/');
                int stride;
                if (slashIndex >= 0)
                {
                    s = literalValue.Substring(0, slashIndex);
                    // A stride that cannot be parsed falls back to 1.
                    stride = ParseValue(literalValue.Substring(slashIndex + 1), null, 1);
                }
                else
                {
                    s = literalValue;
                    stride = 1;
                }
                int start, end;
                // "*" covers the whole field range taken from the keyword bounds.
                if (s == "*")
                {
                    start = keywords["-"];
                    end = keywords["+"];
                }
                else
                {
                    var dashIndex = s.IndexOf('-');
                    if (dashIndex >= 0)
                    {
                        // A range end that is neither a keyword nor a number falls back to the
                        // field bound, so "-" alone covers the whole range.
                        start = ParseValue(s.Substring(0, dashIndex), keywords, keywords["-"]);
                        end = ParseValue(s.Substring(dashIndex + 1), keywords, keywords["+"]);
                    }
                    else
                        start = end = ParseValue(s, keywords, keywords["-"]);
                }
                for (var i = start; i <= end; i += stride)
                    yield return i;
            }
        }

        static private int ParseValue(string s, IDictionary<string, int> keywords, int forDefaultValue)
        {
            int value;
            // Keyword lookup is case-insensitive through lowercasing, so "Mon" gives 1; text that
            // is neither a keyword nor a number gives forDefaultValue.
            if (keywords != null && keywords.TryGetValue(s.ToLower(), out value))
                return value;
            if (int.TryParse(s, out value))
                return value;
            return forDefaultValue;
        }

        static private string PadValue(object s, int l)
        {
            // Appends one space before padding, so columns stay separated even when a value is as
            // wide as l or wider; for example, PadValue(5, 4) gives "5   ", and null prints as
            // empty.
            return (s?.ToString() + " ").PadRight(l);
        }

        /// <summary>
        /// Gets the lines.
        /// </summary>
        /// <param name="formatting">The formatting</param>
        /// <param name="hasUser">if set to <c>true</c> [has user].</param>
        /// <param name="getLogFileName">Name of the get log file.</param>
        /// <returns></returns>
        public override IEnumerable<string> GetLines(CrontabFormatting formatting, bool hasUser, Func<CrontabScheduledTask, string> getLogFileName)
        {
            // An unmodified line is returned exactly as it was read.
            if (_reconstitutedLine != null)
            {
                yield return _reconstitutedLine;
                yield break;
            }
            // Tasks at the same time of day share one output line; for example, Mon 8:30, Wed 8:30
            // and Mon 20:30 become a "mon,wed" line at 8:30 and a "mon" line at 20:30.
            foreach (var group in Tasks.GroupBy(s => s.StartHourOfDay))
            {
                // The first task of each group supplies the command, parameters, user and log file
                // name.
                var task = group.First();
                var daysOfWeek = group.Select(s => s.DayOfWeek);
                yield return GetLine(task, daysOfWeek, hasUser, getLogFileName(task));
            }
        }

        /// <summary>
        /// Gets the line for a task and its days of week.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="daysOfWeek">The days of week.</param>
        /// <param name="hasUser">if set to <c>true</c> [has user].</param>
        /// <param name="logFileName">Name of the log file.</param>
        /// <returns></returns>
        private string GetLine(CrontabScheduledTask task, IEnumerable<DayOfWeek> daysOfWeek, bool hasUser, string logFileName)
        {
            // Sends standard output to /var/log/<name>.log, and 2>&1 merges standard error into
            // it.
            var redirect = ">  /var/log/" + logFileName + ".log 2>&1";
            // Column widths come from the owning file's Formatting, not from the formatting
            // argument of GetLines.
            var formatting = File.Formatting;
            // Columns are minute, hour, "*", "*", day of week and, if hasUser, user, then the
            // command; null Parameters concatenates as empty, leaving two spaces before the
            // redirect.
            return PadValue(task.StartHourOfDay.Minutes, formatting.MnLength) + PadValue(task.StartHourOfDay.Hours, formatting.HrLength) +
                PadValue("*", formatting.DLength) + PadValue("*", formatting.MoLength) + PadValue(GetDowString(daysOfWeek), formatting.DowLength) +
                (hasUser ? PadValue(task.User ?? "", formatting.UserLength) : "") +
                task.ApplicationPath.EnquoteIfNecessary(" ", "'", true) + " " + task.Parameters?.Replace("'", @"\'") + " " + redirect;
        }

        private static string GetDowString(IEnumerable<DayOfWeek> daysOfWeek)
        {
            // Sunday is 0, so it sorts first: Sun, Mon and Tue give "sun-tue".
            var days = daysOfWeek.OrderBy(s => s).ToArray();
            // All seven days give "*", a consecutive run gives "first-last" such as "mon-fri", and
            // anything else, including a single day, gives a comma list such as "mon,wed,fri".
            if (AreConsecutive(days))
            {
                if (days.Length == 7)
                    return "*";
                return DowNames[days[0]] + "-" + DowNames[days[days.Length - 1]];
            }
            return string.Join(",", days.Select(s => DowNames[s]));
        }

        private static bool AreConsecutive(IList<DayOfWeek> days)
        {
            // Fewer than two days never count as a run, so a single day is written by name rather
            // than as "mon-mon".
            if (days.Count < 2)
                return false;
            for (var i = 1; i < days.Count; i++)
            {
                // Each day must be exactly i days after the first; duplicates fail this check, so
                // "mon,mon" is written as a list.
                if (days[i] - days[0] != i)
                    return false;
            }
            return true;
        }
    }
}

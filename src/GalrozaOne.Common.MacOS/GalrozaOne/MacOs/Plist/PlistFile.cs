using GalrozaOne.Diagnostic.Arguments;
using System.Globalization;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.MacOs.Plist;

/// <summary>
/// A launchd job, as its property list file holds it: label, program and arguments, keep-alive and weekly start times.
/// Keys that this class does not know are kept as read and written back.
/// </summary>
public class PlistFile
{
    private const string LabelKey = "Label";
    private const string ProgramKey = "Program";
    private const string ProgramArgumentsKey = "ProgramArguments";
    private const string KeepAliveKey = "KeepAlive";
    private const string RunAtLoadKey = "RunAtLoad";
    private const string StartCalendarIntervalKey = "StartCalendarInterval";
    private const string WeekdayKey = "Weekday";
    private const string HourKey = "Hour";
    private const string MinuteKey = "Minute";

    private readonly Dictionary<string, object> _values;

    /// <summary>
    /// Gets the path of the property list file.
    /// </summary>
    public EntryPath Path { get; }

    /// <summary>
    /// Gets the job label, which launchctl takes as the job name.
    /// </summary>
    public string? Label => _values.TryGetValue(LabelKey, out var label) ? label as string : null;

    /// <summary>
    /// Gets or sets the program started by the job.
    /// </summary>
    public string? ApplicationPath { get; set; }

    /// <summary>
    /// Gets or sets the arguments given to the program.
    /// </summary>
    public CommandLineArguments Arguments { get; set; } = CommandLineArguments.Empty;

    /// <summary>
    /// Gets or sets whether launchd keeps the job running (a service).
    /// </summary>
    public bool KeepAlive { get; set; }

    /// <summary>
    /// Gets the weekly start times of the job.
    /// </summary>
    public List<GalrozaOne.Time.HourOfWeek> Schedules { get; } = new();

    /// <summary>
    /// Initializes a new job, labelled <paramref name="label"/>, to be saved at <paramref name="path"/>.
    /// </summary>
    public PlistFile(EntryPath path, string label)
        : this(path, new Dictionary<string, object> { [LabelKey] = label })
    {
    }

    /// <summary>
    /// Initializes a job from the values read from its file.
    /// </summary>
    public PlistFile(EntryPath path, Dictionary<string, object> values)
    {
        Path = path;
        _values = values;
        // "Program", when present, is the executable; else it is the first of "ProgramArguments"
        var programArguments = values.TryGetValue(ProgramArgumentsKey, out var a) && a is object[] array
            ? array.Select(o => System.Convert.ToString(o, CultureInfo.InvariantCulture)!).ToArray()
            : [];
        if (values.TryGetValue(ProgramKey, out var program) && program is string programPath)
            ApplicationPath = programPath;
        else if (programArguments.Length > 0)
            ApplicationPath = programArguments[0];
        if (programArguments.Length > 1)
            Arguments = CommandLineArguments.FromArguments(programArguments.Skip(1));
        // KeepAlive is either a boolean or a dictionary of conditions (which keeps the job alive too)
        KeepAlive = values.TryGetValue(KeepAliveKey, out var keepAlive) && keepAlive is true or Dictionary<string, object>;
        if (values.TryGetValue(StartCalendarIntervalKey, out var intervals))
        {
            // one interval is a dictionary, several are an array of dictionaries
            var intervalList = intervals as object[] ?? [intervals];
            foreach (var interval in intervalList.OfType<Dictionary<string, object>>())
            {
                // only weekly intervals (a day of week and an hour) are schedules of this kind
                if (!interval.TryGetValue(WeekdayKey, out var weekday) || !interval.TryGetValue(HourKey, out var hour))
                    continue;
                var minute = interval.TryGetValue(MinuteKey, out var m) ? System.Convert.ToInt32(m, CultureInfo.InvariantCulture) : 0;
                // launchd counts 0 and 7 as Sunday
                Schedules.Add(new GalrozaOne.Time.HourOfWeek((DayOfWeek)(System.Convert.ToInt32(weekday, CultureInfo.InvariantCulture) % 7),
                    new TimeSpan(System.Convert.ToInt32(hour, CultureInfo.InvariantCulture), minute, 0)));
            }
        }
    }

    /// <summary>
    /// Gets the values to write in the property list file.
    /// </summary>
    public Dictionary<string, object> ToDictionary()
    {
        var values = new Dictionary<string, object>(_values);
        values.Remove(ProgramKey);
        values[ProgramArgumentsKey] = new object[] { ApplicationPath ?? "" }.Concat(Arguments.Arguments).ToArray();
        if (KeepAlive)
            values[KeepAliveKey] = true;
        else
            values.Remove(KeepAliveKey);
        if (Schedules.Count > 0)
            values[StartCalendarIntervalKey] = Schedules.Select(s => (object)new Dictionary<string, object>
            {
                [WeekdayKey] = (int)s.DayOfWeek,
                [HourKey] = s.HourOfDay.Hours,
                [MinuteKey] = s.HourOfDay.Minutes,
            }).ToArray();
        else
            values.Remove(StartCalendarIntervalKey);
        // a job without start times runs as soon as it is loaded (a detached process, or a service)
        values[RunAtLoadKey] = Schedules.Count == 0;
        return values;
    }
}

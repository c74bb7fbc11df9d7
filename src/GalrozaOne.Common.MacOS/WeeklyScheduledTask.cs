using GalrozaOne.MacOs.Plist;
using GalrozaOne.Scheduler;
using GalrozaOne.Time;

/// <summary>
/// A scheduled task
/// </summary>
/// <seealso cref="GalrozaOne.Scheduler.ScheduledTask" />
internal sealed class WeeklyScheduledTask : GalrozaOne.Scheduler.ScheduledTask
{
    /// <summary>
    /// Kept so the task can be traced back to the plist file it was read from.
    /// </summary>
    private readonly PlistFile _plistFile;

    /// <summary>
    /// Initializes a new instance of the <see cref="WeeklyScheduledTask"/> class.
    /// </summary>
    /// <param name="plistFile">The plist file.</param>
    /// <param name="hourOfWeek">The hour of week.</param>
    public WeeklyScheduledTask(PlistFile plistFile, HourOfWeek hourOfWeek)
        : base(plistFile.ApplicationPath, plistFile.Arguments, hourOfWeek.DayOfWeek, hourOfWeek.HourOfDay)
    {
        // Path, arguments, day and hour are copied into the base at construction, so later plist
        // edits do not change them.
        _plistFile = plistFile;
    }

    /// <summary>
    /// Gets the plist file of this instance.
    /// </summary>
    /// <returns></returns>
    public PlistFile GetPlistFile() => _plistFile;
}

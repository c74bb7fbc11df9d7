/*
 * Tests the crondir scheduled-task provider against a temporary folder. A nested subclass
 * overrides Crondir so that every file the provider reads or writes lands in that folder, and
 * Dispose deletes the folder after each test. One test creates a task, then checks its cron line,
 * ownership, listing and removal. The other writes a cron line by hand and checks that a list of
 * minutes and a range of hours expand into one task per start time.
 */
using System;
using System.IO;
using System.Linq;
using GalrozaOne.Linux.Scheduler;
using GalrozaOne.Scheduler;
using Xunit;

namespace GalrozaOne.Tests.Platform;

public class CrondirSchedulerTests : IDisposable
{
    /// <summary>
    /// The primary-constructor parameter replaces Crondir, so Create, GetTasks, Owns and Delete all
    /// work inside the test's own folder.
    /// </summary>
    private sealed class TemporaryCrondir(string folder) : LinuxCrondirScheduledTaskProvider
    {
        public override string Crondir => folder;
    }

    private readonly string folder = Directory.CreateTempSubdirectory("galroza-crond-").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public void ATaskIsWrittenAsACronLineReadBackAndRemoved()
    {
        var provider = new TemporaryCrondir(folder);
        var task = new ScheduledTask("/opt/galroza/updater", "--run", DayOfWeek.Tuesday, new TimeSpan(3, 15, 0));

        provider.Create("Galroza One Backup update", null, null, _ => "galroza-updater", task);

        // The file name the test expects comes from the name given to Create, lowercased with
        // spaces turned into hyphens: "Galroza One Backup update" becomes
        // galroza-one-backup-update.
        var file = Path.Combine(folder, "galroza-one-backup-update");
        var line = Assert.Single(File.ReadAllLines(file), l => l.Contains("/opt/galroza/updater"));
        // The fields are minute 15, hour 3, any day of month, any month, weekday tue, user root,
        // then the program and its argument; Take(8) ignores anything after them.
        Assert.Equal(new[] { "15", "3", "*", "*", "tue", "root", "/opt/galroza/updater", "--run" },
            line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(8));
        Assert.True(provider.Owns(task));
        Assert.Contains(provider.GetTasks(), t => t.Equals(task));

        Assert.True(provider.Delete(task));
        Assert.False(provider.Owns(task));
        // Deleting may remove the file or leave it holding other lines; either way, the task's
        // line must be gone.
        Assert.False(File.Exists(file) && File.ReadAllText(file).Contains("/opt/galroza/updater"));
    }

    [Fact]
    public void ALineWithAListOfMinutesAndARangeOfHoursGivesATaskForEach()
    {
        File.WriteAllLines(Path.Combine(folder, "galroza-backup"), new[] { "0,30 8-9 * * mon root /opt/galroza/agent --backup" });

        // "0,30" times "8-9" gives 2 × 2 = 4 tasks; sorted by start, they are 8:00, 8:30, 9:00 and
        // 9:30.
        var starts = new TemporaryCrondir(folder).GetTasks().Select(t => t.StartHourOfDay).OrderBy(t => t);

        Assert.Equal(new[] { new TimeSpan(8, 0, 0), new TimeSpan(8, 30, 0), new TimeSpan(9, 0, 0), new TimeSpan(9, 30, 0) }, starts);
    }
}

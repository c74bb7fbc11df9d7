using System;
using GalrozaOne.Scheduler;
using Xunit;

namespace GalrozaOne.Tests.Common;

public class ScheduledTaskTests
{
    [Theory]
    // 2026-12-14 is a Monday
    [InlineData("2026-12-14T10:00", "2026-12-15T03:15")] // later in the same week
    [InlineData("2026-12-15T03:15", "2026-12-15T03:15")] // at the start time itself
    [InlineData("2026-12-15T04:00", "2026-12-22T03:15")] // just missed: the next week
    [InlineData("2026-12-20T23:00", "2026-12-22T03:15")] // Sunday evening, across the week's end
    public void TheNextRunIsTheFirstStartOfTheWeekAtOrAfterTheGivenTime(string from, string expected)
    {
        var task = new ScheduledTask("/opt/galroza/agent", "--backup", DayOfWeek.Tuesday, new TimeSpan(3, 15, 0));
        Assert.Equal(DateTime.Parse(expected), task.GetNextSchedule(DateTime.Parse(from)));
    }
}

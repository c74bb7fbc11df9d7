/*
 * Prepares the schedule part by enriching each schedule entry dictionary in place with values used
 * for rendering. These are the computed end day and hour, formattable weekdays, paired true/false
 * flags and the resolved selection-set dictionaries. Both the "schedule" and "selectionSets"
 * parameters are read with hard casts, so a missing key or a wrong type throws.
 */
using GalrozaOne.Utility;
using System.Globalization;
using GalrozaOne.Dimensional;

namespace GalrozaOne.Backup.Core.Report.Parts;

public class ConfigurationScheduleReportPart : ReportPart
{
    public override IEnumerable<ReportPartRequirement> Requirements => [];

    protected override void PrepareData(
        ReportData data,
        IDictionary<string, object?> namedParameters,
        ReportErrors reportErrors,
        double percent,
        CultureInfo cultureInfo)
    {
        var selectionSets = (IDictionary<string, IDictionary<string, object?>>)namedParameters["selectionSets"];
        foreach (var scheduleEntry in (IDictionary<string, object?>[])namedParameters["schedule"])
        {
            var startDay = (DayOfWeek)scheduleEntry["startDay"]!;
            var startHour = (TimeSpan)scheduleEntry["startHour"]!;
            var duration = (TimeSpan)scheduleEntry["duration"]!;
            var sheduleSelectionSets = (string[]?)scheduleEntry["selectionSets"];

            // The start weekday and hour become a span, the duration is added, and the sum is
            // split back into a weekday and an hour, so a duration that crosses midnight moves
            // endDay forward.
            var (endDay, endHour) = (startDay.ToTimeSpan(startHour.TotalHours) + duration).ToDayOfWeekAndHourOfDay();
            scheduleEntry["endDay"] = endDay;
            scheduleEntry["endHour"] = endHour.h();

            scheduleEntry["startDayOfWeek"] = startDay.ToFormattable();
            scheduleEntry["endDayOfWeek"] = endDay.ToFormattable();

            // Both flags are always written, one true and one false.
            scheduleEntry["sameDay"] = startDay == endDay;
            scheduleEntry["notSameDay"] = startDay != endDay;

            scheduleEntry["hasSelectionSets"] = sheduleSelectionSets is not null;
            scheduleEntry["hasNoSelectionSets"] = sheduleSelectionSets is null;

            if (sheduleSelectionSets is not null)
            {
                scheduleEntry["selection"] = sheduleSelectionSets.Select(a => GetOrCreateSelection(a, selectionSets)).ToArray();
            }
        }
    }

    /// <summary>
    /// An unknown id gets a new fallback dictionary that uses the id as its label and black as its
    /// color, and this fallback is not stored back into the selections.
    /// </summary>
    private static IDictionary<string, object?> GetOrCreateSelection(string id, IDictionary<string, IDictionary<string, object?>> selections)
    {
        if (selections.TryGetValue(id, out var selection))
            return selection;
        return new Dictionary<string, object?>
        {
            ["id"] = id,
            ["label"] = id,
            ["color"] = "#000000",
        };
    }
}

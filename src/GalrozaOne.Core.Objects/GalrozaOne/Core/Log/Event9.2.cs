using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Utility;
using GalrozaOne.Values;

#pragma warning disable CS1591

namespace GalrozaOne.Core.Log;

public static partial class Event9
{
    /// <summary>
    /// Gets the latest quota measured event
    /// </summary>
    public static (DateTime Time, long Quota)? GetQuotaMeasured(this IEnumerable<Log9Entry> entries)
    {
        // Returns null when the sequence is empty, so callers can tell that no quota has been
        // measured yet.
        var latest = entries.LatestOrDefault();
        if (latest is null)
            return null;

        return (latest.Time.UtcDateTime, latest.TryGet<SizeValue>().Value);
    }

    /// <summary>
    /// Gets the log entry for a quota measured
    /// </summary>
    public static Log9Entry[] GetQuotaMeasured(this ValueLog9EventDescriptor<SizeValue> quota, long value)
        => quota.GetLog9Entry((SizeValue)value).ToSingleton();

    /// <summary>
    /// Built on first access and kept in the field, so every later call returns the same array
    /// instance.
    /// </summary>
    public static Log9Event[] TransferAssessmentEnds => cf ??= new Log9Event[] { TransferAssessmentEnd, TransferAssessmentLegacyEnd };
}

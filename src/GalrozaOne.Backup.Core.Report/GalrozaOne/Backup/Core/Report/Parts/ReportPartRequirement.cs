using GalrozaOne.Log.Descriptors;

namespace GalrozaOne.Backup.Core.Report.Parts;

/// <summary>
/// Data a report part needs: an event's entries (of the session, the interval or the latest), or a kind of data.
/// </summary>
public class ReportPartRequirement
{
    public Log9EventDescriptor? Log9Event { get; }

    public ReportPartRequirementType Type { get; }

    /// <summary>
    /// The most detail entries to load, or null for the default.
    /// </summary>
    public int? DetailsLimit { get; }

    public ReportPartRequirement(Log9EventDescriptor log9Event, ReportPartRequirementType type, int? detailsLimit = null)
    {
        Log9Event = log9Event;
        Type = type;
        DetailsLimit = detailsLimit;
    }

    public ReportPartRequirement(ReportPartRequirementType type)
    {
        Type = type;
    }
}

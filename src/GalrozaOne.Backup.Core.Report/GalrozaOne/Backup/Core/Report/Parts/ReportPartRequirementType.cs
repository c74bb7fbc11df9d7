namespace GalrozaOne.Backup.Core.Report.Parts;

/// <summary>
/// The data a report part needs.
/// </summary>
public enum ReportPartRequirementType
{
    /// <summary>The log entries of the reported session (its group).</summary>
    Session,
    /// <summary>The log entries of the report interval.</summary>
    Interval,
    /// <summary>The latest entries of an event.</summary>
    Latest,
    /// <summary>The account and its descendants, not only the account.</summary>
    AccountAndDescendants,
    /// <summary>The supervision events.</summary>
    SupervisionEvents,
}

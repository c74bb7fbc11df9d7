/*
 * Builds the template parameters for a supervision events report section. PrepareData sets a
 * truncation flag, a count of events that have no priority, and a flat list of rows. To build the
 * rows, accounts are ordered by how many critical, then major, then minor events they have. Each
 * account then yields either one placeholder row, or its prioritized events sorted with
 * SupervisionEventComparer and cut to the requested fraction. Every row carries the account name
 * (on the account's first row only), a priority key, a localized priority label and a description.
 */
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Objects.Supervision;
using GalrozaOne.Core.Supervision;
using GalrozaOne.Localization;
using GalrozaOne.Utility;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;

namespace GalrozaOne.Backup.Core.Report.Parts;

/// <summary>
/// Supervision events for one account
/// </summary>
// ReSharper disable once InconsistentNaming
public class SupervisionEventsReportPart : ReportPart
{
    /// <summary>
    /// This part can only be prepared once both the supervision events and the account with its
    /// descendants are available.
    /// </summary>
    private readonly IEnumerable<ReportPartRequirement> _requirements =
    [
        new ReportPartRequirement(ReportPartRequirementType.SupervisionEvents),
        new ReportPartRequirement(ReportPartRequirementType.AccountAndDescendants)
    ];

    /// <inheritdoc />
    public override IEnumerable<ReportPartRequirement> Requirements
    {
        get
        {
            return _requirements;
        }
    }

    /// <inheritdoc />
    protected override void PrepareData(ReportData data, IDictionary<string, object?> namedParameters, ReportErrors reportErrors, double percent, System.Globalization.CultureInfo cultureInfo)
    {
        // Any fraction other than 1.0 means rows were cut per account, so the template is told the
        // list is truncated.
        namedParameters["isTruncated"] = !percent.IsEqualTo(1.0);

        namedParameters["events"] = PrepareEvents(data, percent, cultureInfo);

        // hasIgnored: is there at least one event without priority
        var ignored = data.SupervisionEvents.Sum(se => se.Events.Count(e => e.Priority == PriorityLevel.None));
        // This count covers every account regardless of percent. These events never appear as
        // rows, because PrepareEvents drops priority None.
        namedParameters["ignored"] = ignored;
        namedParameters["hasIgnored"] = ignored > 0;
    }

    private static IEnumerable<IDictionary<string, object?>> PrepareEvents(ReportData data, double percent, System.Globalization.CultureInfo cultureInfo)
    {
        return OrderByAccountAndPriority(data.SupervisionEvents)
            .SelectMany(se => PrepareEvents(se, data, percent, cultureInfo));
    }

    [SuppressMessage("Maintainability", "CA1502:Avoid excessive complexity", Justification = "This is business logic")]
    private static IOrderedEnumerable<SupervisionEvents> OrderByAccountAndPriority(IEnumerable<SupervisionEvents> candidate)
    {
        // For example, account A with 2 critical events sorts before account B with 1 critical and
        // 5 major. Accounts with equal counts at all three levels fall back to name order.
        return candidate
            // Account order
            .OrderByDescending(se => se.Events.Count(e => e.Priority == PriorityLevel.Critical))
            .ThenByDescending(se => se.Events.Count(e => e.Priority == PriorityLevel.Major))
            .ThenByDescending(se => se.Events.Count(e => e.Priority == PriorityLevel.Minor))
            .ThenBy(se => se.AccountName);
    }

    private static IEnumerable<IDictionary<string, object?>> PrepareEvents(SupervisionEvents se, ReportData data, double percent, System.Globalization.CultureInfo cultureInfo)
    {
        // Filter on priority
        var candidates = se.Events.Where(se => se.Priority > PriorityLevel.None).ToImmutableArray();
        // An account whose events are all priority None still gets one row, so it stays visible in
        // the report with the no-event text.
        if (candidates.Length == 0)
        {
            return new Dictionary<string, object?>
            {
                ["firstLineAccount"] = GetDisplayAccountName(se.AccountName, data, cultureInfo),
                ["priority"] = PriorityString(PriorityLevel.None),
                ["literalPriority"] = LiteralPriority(PriorityLevel.None, cultureInfo),
                ["description"] = LocalizedResource.GetLocalizedString(() => SupervisionEventsLocales.NoEvent, cultureInfo)
            }.ToSingleton();
        }

        var comparer = new SupervisionEventComparer(cultureInfo);
        // Take truncates per account. With percent 0.5 and 5 events, (int)2.5 keeps the first 2
        // after sorting. With percent 0.1 it keeps 0, and the account contributes no rows.
        return candidates
            .OrderBy(e => e, comparer)
            .Take((int)(percent * candidates.Length))
            .Select((e, i) =>
            {
                var namedParameters = new Dictionary<string, object?>();
                // The index counts rows after Take, so only the account's first kept row shows its
                // name. Later rows get a zero-width character instead, which leaves the account
                // cell visually blank.
                namedParameters["firstLineAccount"] = i == 0 ? GetDisplayAccountName(se.AccountName, data, cultureInfo) : "\uFEFF";
                namedParameters["priority"] = PriorityString(e.Priority);
                namedParameters["literalPriority"] = LiteralPriority(e.Priority, cultureInfo);
                namedParameters["description"] = e.GetDescription(true, cultureInfo);
                return namedParameters;
            });
    }

    /// <summary>
    /// Unknown values fall back to "none" here, whereas LiteralPriority throws for them.
    /// </summary>
    private static string PriorityString(PriorityLevel priority)
    {
        return priority switch
        {
            PriorityLevel.None => "none",
            PriorityLevel.Minor => "vigilance",
            PriorityLevel.Major => "important",
            PriorityLevel.Critical => "urgent",
            _ => "none"
        };
    }

    private static string LiteralPriority(PriorityLevel priority, System.Globalization.CultureInfo cultureInfo)
    {
        return priority switch
        {
            PriorityLevel.None => LocalizedResource.GetLocalizedString(() => SupervisionEventsLocales.NoProblem, cultureInfo),
            PriorityLevel.Minor => LocalizedResource.GetLocalizedString(() => SupervisionEventsLocales.MinorProblem, cultureInfo),
            PriorityLevel.Major => LocalizedResource.GetLocalizedString(() => SupervisionEventsLocales.MajorProblem, cultureInfo),
            PriorityLevel.Critical => LocalizedResource.GetLocalizedString(() => SupervisionEventsLocales.CriticalProblem, cultureInfo),
            _ => throw new ArgumentOutOfRangeException(nameof(priority), priority, null)
        };
    }
}

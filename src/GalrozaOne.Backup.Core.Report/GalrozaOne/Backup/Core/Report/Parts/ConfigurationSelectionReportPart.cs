/*
 * Adds display-ready keys to each backup selection entry in the report's named parameters,
 * rewriting them in place for later rendering. For every entry in "selection", PrepareData builds
 * a platform-specific literal path and path flags, then passes the nested "selection", "filters"
 * and "retention" dictionaries to helper methods. PrepareSelection resolves named selection sets
 * through GetSetDescription, using the "selectionSets" lookup. PrepareRetentionRule converts hour
 * counts into the largest whole unit of weeks, days or hours.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalrozaOne.Backup.Core.Report.Utility;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.FS9;
using GalrozaOne.Server.Objects;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Core.Report.Parts;

public class ConfigurationSelectionReportPart : ReportPart
{
    /// <summary>
    /// The part declares no requirements, so its data comes only from the named parameters and not
    /// from recorded events.
    /// </summary>
    private readonly IEnumerable<ReportPartRequirement> _requirements = Array.Empty<ReportPartRequirement>();

    public ConfigurationSelectionReportPart() { }

    public override IEnumerable<ReportPartRequirement> Requirements => _requirements;

    protected override void PrepareData(ReportData data, IDictionary<string, object> namedParameters,
        ReportErrors reportErrors, double percent, CultureInfo cultureInfo)
    {
        // The kernel type comes from the parameters, or from the current platform when the
        // parameters have none, and decides how each path is rendered.
        var kernelType = (OSKernelType)namedParameters.TryGetOrAddNew("kernelType", () => PlatformProvider.Kernel);
        var selectionSets = (IDictionary<string, IDictionary<string, object>>)namedParameters["selectionSets"];
        var selections = (IDictionary<string, object>[])namedParameters["selection"];
        foreach (var selection in selections)
        {
            var path = (EntryPath)selection["path"];
            var displayName = selection["displayName"]?.ToString();
            // A display name, when present, is joined under the parent of the path, so the shown
            // path ends in that name instead of the stored last element.
            if (displayName != null)
                path = path.GetParent() / displayName;
            selection["literalPath"] = path.ToPlatformOrPureDisplay(kernelType);
            // Both the flag and its negation are stored, so a template can test either case
            // directly; an empty path sets only "hasNoPath".
            selection["hasPath"] = path.Length > 0;
            selection["hasNoPath"] = path.Length == 0;

            if (selection.TryGetOrDefault("selection") is IDictionary<string, object> selectionFilter)
                PrepareSelection(selectionFilter, selection, selectionSets);

            if (selection.TryGetOrDefault("filters") is IDictionary<string, object> filtersFilter)
                PrepareFilters(filtersFilter, selection);

            // Each retention rule becomes a new dictionary of unit flags and values stored under
            // "retentionRules"; the original "retention" entry stays unchanged.
            if (selection.TryGetOrDefault("retention") is IEnumerable retention)
                selection["retentionRules"] = retention.Cast<IDictionary<string, object>>()
                    .Select(PrepareRetentionRule).ToArray();
        }
    }

    private static void PrepareFilters(IDictionary<string, object> filters,
        IDictionary<string, object> selectionItem)
    {
        var include = filters.TryGetOrDefault("include") as string[];
        if (include != null)
            selectionItem["filterInclude"] = include;
        var exclude = filters.TryGetOrDefault("exclude") as string[];
        if (exclude != null)
            selectionItem["filterExclude"] = exclude;
        // This key is always written; it holds null when "reset" is missing or is not a bool.
        selectionItem["filterReset"] = filters.TryGetOrDefault("reset") as bool?;
    }

    private static void PrepareSelection(IDictionary<string, object> selection,
        IDictionary<string, object> selectionItem, IDictionary<string, IDictionary<string, object>> selectionSets)
    {
        // Only a stored true marks the sets as read-only; a missing or non-bool value counts as
        // false.
        bool @readonly = selection.TryGetOrDefault("readonly") as bool? == true;
        var include = selection.TryGetOrDefault("include") as string[];
        if (include != null)
            selectionItem["selectionInclude"] = include
                .Select(s => GetSetDescription(s, selectionSets, @readonly)).ToArray();
        var exclude = selection.TryGetOrDefault("exclude") as string[];
        if (exclude != null)
            selectionItem["selectionExclude"] = exclude
                .Select(s => GetSetDescription(s, selectionSets, @readonly)).ToArray();
    }

    private static IDictionary<string, object> PrepareRetentionRule(IDictionary<string, object> rule)
    {
        var result = new Dictionary<string, object>();
        var afterHours = (int)rule["afterHours"];
        // The checks go from largest unit to smallest: 336 hours gives 2 weeks, 48 gives 2 days
        // and 30 stays 30 hours. Zero is divisible by 168, so it becomes 0 weeks.
        if (afterHours % 168 == 0)
        {
            result["hasAfterWeeks"] = true;
            result["afterWeeks"] = afterHours / 168;
        }
        else if (afterHours % 24 == 0)
        {
            result["hasAfterDays"] = true;
            result["afterDays"] = afterHours / 24;
        }
        else
        {
            result["hasAfterHours"] = true;
            result["afterHours"] = afterHours;
        }

        var keepEveryHours = (int?)rule["keepEveryHours"];
        // A null interval means nothing is kept, so "hasKeepNone" is set and no interval value is
        // written.
        if (!keepEveryHours.HasValue)
            result["hasKeepNone"] = true;
        else if (keepEveryHours % 168 == 0)
        {
            result["hasKeepEveryWeeks"] = true;
            result["keepEveryWeeks"] = keepEveryHours / 168;
        }
        else if (keepEveryHours % 24 == 0)
        {
            result["hasKeepEveryDays"] = true;
            result["keepEveryDays"] = keepEveryHours / 24;
        }
        else
        {
            result["hasKeepEveryHours"] = true;
            result["keepEveryHours"] = keepEveryHours;
        }
        return result;
    }

    private static IDictionary<string, object> GetSetDescription(string setName,
        IDictionary<string, IDictionary<string, object>> selectionSets, bool isReadonly)
    {
        if (selectionSets.TryGetValue(setName, out var set))
        {
            // A known set is copied, so adding "readonly" leaves the shared selectionSets entry
            // unchanged.
            var result = new Dictionary<string, object>(set);
            result.Add("readonly", isReadonly);
            return result;
        }
        else
        {
            // An unknown set name still renders, using the name as both id and label with a fixed
            // color.
            return new Dictionary<string, object>
            {
                { "id", setName },
                { "label", setName },
                { "color", "#000000" },
                { "readonly", isReadonly },
            };
        }
    }
}

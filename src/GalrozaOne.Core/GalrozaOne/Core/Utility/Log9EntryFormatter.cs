/*
 * Builds one localized description string for a log entry, optionally enriched with a target unit
 * or storage location and with metric text for error count, warning count and analyzed size. The
 * two convenience overloads fill a Log9EntryFormat and delegate to the format-based overload. That
 * overload takes the entry's own description, swaps marked segments for the error value's
 * description, appends location details, and then joins the metric lines onto the result.
 */
using System.Globalization;
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Dimensional;
using GalrozaOne.Information;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Utility;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Localization;
using GalrozaOne.Values;
using static GalrozaOne.Log.Event9;

namespace GalrozaOne.Core.Utility;

public static partial class Log9EntryFormatter
{
    /// <summary>
    /// Builds a format carrying storage and target-unit context; a null culture falls back to
    /// Log9EntryFormat.DefaultCultureInfo.
    /// </summary>
    public static string GetDescription(this Log9Entry log9Entry,
        StorageDescriptor9 storageDescriptor, TargetUnitSummary targetUnit, OSKernelType? kernelType = null,
        CultureInfo cultureInfo = null,
        Log9EventDescriptionKind kind = default)
    {
        return GetDescription(log9Entry, new Log9EntryFormat
        {
            Kind = kind,
            CultureInfo = cultureInfo ?? Log9EntryFormat.DefaultCultureInfo,
            StorageDescriptor = storageDescriptor,
            TargetUnit = targetUnit,
            KernelType = kernelType,
        });
    }

    /// <summary>
    /// Builds a format from transfer session metrics by passing includeSourceSize and
    /// includeErrorCount to With; a null culture falls back to the default culture.
    /// </summary>
    public static string GetDescription(this Log9Entry log9Entry,
        TransferSessionMetrics transferSessionMetrics,
        bool includeSourceSize,
        bool includeErrorCount = true,
        CultureInfo cultureInfo = null,
        Log9EventDescriptionKind kind = default)
    {
        return GetDescription(log9Entry,
            new Log9EntryFormat
            {
                Kind = kind,
                CultureInfo = cultureInfo ?? Log9EntryFormat.DefaultCultureInfo,
            }.With(transferSessionMetrics, includeSourceSize, includeErrorCount));
    }
    
    /// <summary>
    /// The target unit label takes precedence: when both it and a storage descriptor are set, only
    /// the unit label is appended. Storage details are the kind and path joined with a space by
    /// JoinNonEmpty. Metric lines pass through WhereNonNull before being joined with the localized
    /// JoinMany separator.
    /// </summary>
    public static string GetDescription(this Log9Entry log9Entry, Log9EntryFormat format)
    {
        var text = log9Entry.GetDescription(format.CultureInfo, format.Kind);
        text = SimplifyText(text, log9Entry, format.CultureInfo, format.Kind);
        if (format.TargetUnit != null)
        {
            text = JoinDetails(text, format.TargetUnit.DisplayLabel, format.CultureInfo);
        }
        else if (format.StorageDescriptor != null)
        {
            var (kind, path) = format.StorageDescriptor.GetDescription(format.KernelType, format.CultureInfo);
            var details = new[] { kind, path }.JoinNonEmpty(" ");
            text = JoinDetails(text, details, format.CultureInfo);
        }
        var metricsLines = GetMetricsLines(log9Entry, format);
        var metrics = string.Join(LocalizedResource.GetLocalizedString(() => Log9EntryLocales.JoinMany, format.CultureInfo), metricsLines.WhereNonNull());
        return Join(text, metrics, format.CultureInfo);
    }

    private static string SimplifyText(string text, Log9Entry log9Entry, CultureInfo cultureInfo, Log9EventDescriptionKind kind)
    {
        var error = GalrozaOne.ValueInstance.Error.TryGet(log9Entry);
        if (error == null)
            return text;
        var lines = text.Split('\u200D');
        if (lines.Length == 1)
            return text;
        var ReplacementText = error.Value.GetDescription(cultureInfo, kind);
        return string.Join("", lines.SelectIndex(SelectLine));

        // Even positions keep the original text; odd positions are the spans between joiner pairs.
        string SelectLine(string l, int n) => n % 2 == 0 ? l : ReplacementText;
    }

    /// <summary>
    /// Null or empty details leave the text as is; otherwise the localized JoinDetails pattern is
    /// filled through its named placeholders details and text.
    /// </summary>
    private static string JoinDetails(string text, string details, CultureInfo cultureInfo)
    {
        if (details.IsNullOrEmpty())
            return text;
        return String2.Format(LocalizedResource.GetLocalizedString(() => Log9EntryLocales.JoinDetails, cultureInfo),
            new Dictionary<string, object> { { "details", details }, { "text", text } });
    }

    /// <summary>
    /// If either side is empty, the other is returned, so two empty inputs return metrics. The
    /// localized Join pattern is used only when both sides are present.
    /// </summary>
    private static string Join(string text, string metrics, CultureInfo cultureInfo)
    {
        if (text.IsNullOrEmpty())
            return metrics;
        if (metrics.IsNullOrEmpty())
            return text;
        return String2.Format(LocalizedResource.GetLocalizedString(() => Log9EntryLocales.Join, cultureInfo),
            new Dictionary<string, object> { { "metrics", metrics }, { "text", text } });
    }

    /// <summary>
    /// Lazily yields up to four lines. A missing localized string yields null, which the caller
    /// filters out.
    /// </summary>
    private static IEnumerable<string> GetMetricsLines(Log9Entry log9Entry, Log9EntryFormat format)
    {
        var errorsCount = format.ErroneousEntriesCount?.Value;
        var warningsCount = format.WarningEntriesCount?.Value;
        // Shared named values for every counted pattern below; each localized pattern picks the
        // placeholders it needs.
        var _ = new Dictionary<string, object>
        {
            { "errorsCount", errorsCount },
            { "warningsCount", warningsCount },
            { "analyzedSize", format.AnalyzedSize }
        };

        // A null count is treated as zero, so the state line appears only when no errors and no
        // warnings are counted.
        if ((errorsCount.GetValueOrDefault() == 0) && (warningsCount.GetValueOrDefault() == 0))
        {
            var stateText = GetState(log9Entry, format.CultureInfo);
            yield return stateText;
        }

        // The pattern "is >= 1" is false for null, so an absent count adds no line.
        if (errorsCount is >= 1)
        {
            var errorsText = LocalizedResource.GetLocalizedCountedString(() => Log9EntryLocales.Error1, errorsCount.Value, format.CultureInfo);
            yield return errorsText == null ? null : String2.Format(errorsText, _);
        }

        if (warningsCount is >= 1)
        {
            var warningsText = LocalizedResource.GetLocalizedCountedString(() => Log9EntryLocales.Warning1, warningsCount.Value, format.CultureInfo);
            yield return warningsText == null ? null : String2.Format(warningsText, _);
        }

        // Skipped when AnalyzedSize is null or not positive.
        if (format.AnalyzedSize is { Value: > 0 })
        {
            var analyzedSizeText = LocalizedResource.GetLocalizedCountedString(() => Log9EntryLocales.AnalyzedSize,
                format.AnalyzedSize.Value, format.CultureInfo);
            yield return analyzedSizeText == null ? null : String2.Format(analyzedSizeText, _);
        }
    }

    /// <summary>
    /// Produces a localized warnings or errors label only when the entry's level is above the level
    /// declared by its event descriptor. Entries at or below that level, and command-line usage
    /// entries, give null.
    /// </summary>
    private static string GetState(Log9Entry log9Entry, CultureInfo cultureInfo)
    {
        if (log9Entry == null)
            return null;
        var log9EventDescriptor = Log9Event.TryGet<Log9Event>(log9Entry.Event.ID) as Log9EventDescriptor;

        var level = log9Entry.Level;
        // Lifted comparison: when no descriptor is found it is false, so the entry's level alone
        // decides.
        if (level <= log9EventDescriptor?.Level)
            return null;
        if (log9Entry.Kind == Log9Kind.CommandLineUsage)
            return null;

        // Levels below Warning give null, Warning gives the warnings label, and any higher level
        // gives the errors label.
        return level switch
        {
            Log9Level.Warning => LocalizedResource.GetLocalizedString(() => Log9EntryLocales.Warnings, cultureInfo),
            > Log9Level.Warning => LocalizedResource.GetLocalizedString(() => Log9EntryLocales.Errors, cultureInfo),
            _ => null
        };
    }

}

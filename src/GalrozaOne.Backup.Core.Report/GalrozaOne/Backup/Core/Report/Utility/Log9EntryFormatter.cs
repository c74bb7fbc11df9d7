/*
 * Builds localized, human-readable report text for a Log9Entry, in one of two forms: the entry
 * described together with a storage target, or together with transfer-session metrics. Both public
 * overloads default to the current UI culture. Both start from the entry's own description, then
 * combine it with extra parts through localized join templates whose named placeholders are filled
 * by Format. Only the metrics overload expands embedded error details and counts errors, warnings
 * and analyzed size. If there are no counts, it falls back to a generic "errors"/"warnings" label
 * chosen by the entry's level.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalrozaOne.Backup.Core.Report.Utility;
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Information;
using GalrozaOne.Localization;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Utility;
using GalrozaOne.Values;
// ReSharper disable UnusedMethodReturnValue.Global
// ReSharper disable IdentifierTypo
// ReSharper disable StringLiteralTypo

namespace GalrozaOne.Backup.Core.Report.Utility;

/// <summary>
/// Get nice description from log9 entries
/// </summary>
public static class Log9EntryFormatter
{
    /// <summary>
    /// Gets the description, based on a Log9Entry
    /// </summary>
    /// <param name="log9Entry">The log9 entry.</param>
    /// <param name="storageDescriptor">The storage descriptor.</param>
    /// <param name="kernelType">OS kernel type</param>
    /// <param name="kind">Decription kind</param>
    /// <returns></returns>
    public static string GetDescription(this Log9Entry log9Entry, StorageDescriptor9 storageDescriptor, OSKernelType? kernelType = null, CultureInfo cultureInfo = null, Log9EventDescriptionKind kind = Log9EventDescriptionKind.LongText)
    {
        if (cultureInfo == null)
            cultureInfo = CultureInfo.CurrentUICulture;
        var baseDescription = GetBaseDescription(log9Entry, cultureInfo, kind);
        // The storage formatter returns a label and a value; either may be null, for example when
        // the descriptor itself is null.
        var (label, value) = StorageDescriptor9Formatter.GetDescription(storageDescriptor, kernelType, cultureInfo);
        // JoinNonEmpty puts a single space between the label and the value.
        var storageDescription = new[] { label, value }.JoinNonEmpty(" ");
        // If there is no storage text, the base description comes back unchanged, with no template
        // applied.
        return JoinDetails(baseDescription, storageDescription, cultureInfo);
    }

    /// <summary>
    /// Gets the data..
    /// </summary>
    /// <param name="log9Entry">The log9 entry.</param>
    /// <param name="transferSessionMetrics">The transfer session metrics.</param>
    /// <param name="includeSourceSize">if set to <c>true</c> [include source size].</param>
    /// <returns></returns>
    public static string GetDescription(this Log9Entry log9Entry, TransferSessionMetrics transferSessionMetrics, bool includeSourceSize, CultureInfo cultureInfo = null, Log9EventDescriptionKind kind = Log9EventDescriptionKind.LongText)
    {
        if (cultureInfo == null)
            cultureInfo = CultureInfo.CurrentUICulture;
        var text = GetBaseDescription(log9Entry, cultureInfo, kind);
        // This replaces marked segments of the base text with the description of the entry's Error
        // value, if it has one.
        text = GetDetailedText(text, log9Entry, cultureInfo, kind);
        var tsmText = GetTransferSessionMetricsDescription(log9Entry, transferSessionMetrics, includeSourceSize, cultureInfo);
        // WhereNonNull drops null parts, such as an insignificant entry or a missing counted
        // resource. The rest are joined with the localized JoinMany separator.
        var descriptions = string.Join(LocalizedResource.GetLocalizedString(() => Log9EntryLocales.JoinMany, cultureInfo), tsmText.WhereNonNull());
        return JoinTexts(text, descriptions, cultureInfo);
    }

    /// <summary>
    /// When log9Entry contains its own description
    /// </summary>
    /// <param name="baseText"></param>
    /// <param name="log9Entry"></param>
    /// <param name="cultureInfo"></param>
    /// <param name="kind"></param>
    /// <returns></returns>
    private static string GetDetailedText(string baseText, Log9Entry log9Entry, CultureInfo cultureInfo, Log9EventDescriptionKind kind)
    {
        // Entries without an Error value keep their base text as it is.
        if (ValueInstance.Error.TryGet(log9Entry) is not { } detailsValue)
            return baseText;
        // U+200D (zero-width joiner) marks where details belong. The fields at odd indexes lie
        // between the markers.
        var textFields = baseText.Split('\u200d');
        // A text with no marker has nothing to replace.
        if (textFields.Length == 1)
            return baseText;
        var details = GetBaseDescription(detailsValue.Value, cultureInfo, kind);
        return string.Join("", textFields.SelectIndex((field, i) => i % 2 == 0 ? field : details));
    }

    private static string JoinDetails(string text, string details, CultureInfo cultureInfo)
    {
        // Only the details are checked. An empty base text is still passed into the template.
        if (details.IsNullOrEmpty())
            return text;
        var joinParameters = new Dictionary<string, object>
        {
            { "details", details },
            { "text", text },
        };
        return LocalizedResource.GetLocalizedString(() => Log9EntryLocales.JoinDetails, cultureInfo).Format(joinParameters);
    }

    private static string JoinTexts(string firstText, string otherTexts, CultureInfo cultureInfo)
    {
        // If either side is empty, the other is returned as is, so the template is used only when
        // both texts exist.
        if (firstText.IsNullOrEmpty())
            return otherTexts;
        if (otherTexts.IsNullOrEmpty())
            return firstText;
        var joinParameters = new Dictionary<string, object>
        {
            { "metrics", otherTexts },
            { "text", firstText },
        };
        // The template receives the metrics text as "metrics" and the entry text as "text".
        return LocalizedResource.GetLocalizedString(() => Log9EntryLocales.Join, cultureInfo).Format(joinParameters);
    }

    private static IEnumerable<string> GetTransferSessionMetricsDescription(Log9Entry log9Entry, TransferSessionMetrics transferSessionMetrics, bool includeSourceSize, CultureInfo cultureInfo)
    {
        var errorsCount = transferSessionMetrics?.ErroneousProcessedEntriesCount?.Value;
        var warningsCount = transferSessionMetrics?.WarningProcessedEntriesCount?.Value;
        var analyzedSize = transferSessionMetrics?.AnalyzedSize;
        // All three values go into every template, so each localized string can refer to any of
        // them by name.
        var parameters = new Dictionary<string, object>
        {
            { "errorsCount", errorsCount },
            { "warningsCount", warningsCount },
            { "analyzedSize", analyzedSize },
        };
        // Both counts must be absent or zero. Only then does a single generic level label stand in
        // for the counts.
        if (errorsCount is null or 0 && warningsCount is null or 0) // then no point of displaying them
            yield return GetSignificantDescription(log9Entry, cultureInfo);
        else
        {
            // The count picks the plural form of the resource, for example one versus several
            // errors.
            if (errorsCount is >= 1)
                yield return LocalizedResource.GetLocalizedCountedString(() => Log9EntryLocales.Error1, errorsCount.Value, cultureInfo)?.Format(parameters);
            if (warningsCount is >= 1)
                yield return LocalizedResource.GetLocalizedCountedString(() => Log9EntryLocales.Warning1, warningsCount.Value, cultureInfo)?.Format(parameters);
        }
        // The size part is independent of the branch above. It is added for any positive size when
        // includeSourceSize is set.
        if (includeSourceSize && analyzedSize is not null && analyzedSize.Value > 0)
            yield return LocalizedResource.GetLocalizedCountedString(() => Log9EntryLocales.AnalyzedSize, analyzedSize.Value, cultureInfo)?.Format(parameters);
    }

    /// <summary>
    /// Gets the significant text.
    /// </summary>
    /// <param name="log9Entry">The log9 entry.</param>
    /// <param name="cultureInfo"></param>
    /// <returns></returns>
    private static string? GetSignificantDescription(Log9Entry? log9Entry, CultureInfo cultureInfo)
    {
        if (log9Entry == null)
            return null;
        // An entry logged below the minimum level set by its event's registered descriptor is not
        // considered significant.
        if (Log9Event.TryGet<Log9Event>(log9Entry.Event.ID) is Log9EventDescriptor eventDescriptor && log9Entry.Level < eventDescriptor.Level)
            return null;
        // Debug entries never produce a label, whatever their level.
        if (log9Entry.Kind == Log9Kind.Debug)
            return null;
        // Error and Fatal share the "Errors" text. Levels below Warning give null, which the
        // caller then filters out.
        return log9Entry.Level switch
        {
            Log9Level.Error or Log9Level.Fatal => LocalizedResource.GetLocalizedString(() => Log9EntryLocales.Errors, cultureInfo),
            Log9Level.Warning => LocalizedResource.GetLocalizedString(() => Log9EntryLocales.Warnings, cultureInfo),
            _ => null
        };
    }

    /// <summary>
    /// Gets the base description.
    /// </summary>
    /// <param name="log9Entry">The log9 entry.</param>
    /// <param name="kind"></param>
    /// <param name="cultureInfo"></param>
    /// <returns></returns>
    private static string? GetBaseDescription(Log9Entry? log9Entry, CultureInfo cultureInfo, Log9EventDescriptionKind kind)
    {
        switch (log9Entry)
        {
            case null:
                return null;
            case { Event: var logEvent } when logEvent.Equals(Event9.Log):
                // this should NEVER happen, because a Log entry is a Log entry => we never log them
                throw new NotImplementedException();
            default:
                // Everything else is rendered by the entry's own GetDescription, with the same
                // culture and kind.
                return log9Entry.GetDescription(cultureInfo, kind);
        }
    }
}

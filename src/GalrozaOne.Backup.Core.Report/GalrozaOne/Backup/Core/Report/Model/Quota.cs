/*
 * Builds per-account quota records from log entries that report either measured usage or allowed
 * space, and exposes them to reports. Each matching entry becomes a half-filled quota; these are
 * grouped by account, ordered by date, and merged so that each one carries forward the last known
 * value of its missing half. GetHistory keeps every merged step, newest first, while GetLatest
 * keeps only the final one. Each quota can fill a dictionary of named parameters with its sizes, a
 * localized percentage of use and a warning level.
 */
using GalrozaOne.Core;
using GalrozaOne.Core.Log;
using GalrozaOne.Backup.Core.Report.Parts;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Values;
using GalrozaOne.Dimensional;
using GalrozaOne.Log;
using GalrozaOne.Localization;
using GalrozaOne.Utility;
using GalrozaOne.Values;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

namespace GalrozaOne.Backup.Core.Report.Model;

/// <summary>
/// One quota for an account.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{AccountName.Name}: used={UsedSpace} on {UsedSpaceDate}, allowed={AllowedSpace} on {AllowedSpaceDate}")]
public class Quota : IAccountModel
{
    public Quota(AccountName accountName, SizeValue? usedSpace, SizeValue? allowedSpace)
    {
        AccountName = accountName;
        UsedSpace = usedSpace;
        AllowedSpace = allowedSpace;
    }

    /// <summary>
    /// Keeps both dates, and is used only by the entry reader and the merge below.
    /// </summary>
    private Quota(AccountName accountName, SizeValue? usedSpace, DateTimeOffset? usedSpaceDate, SizeValue? allowedSpace, DateTimeOffset? allowedSpaceDate)
    {
        AccountName = accountName;
        UsedSpace = usedSpace;
        UsedSpaceDate = usedSpaceDate;
        AllowedSpace = allowedSpace;
        AllowedSpaceDate = allowedSpaceDate;
    }

    public AccountName AccountName { get; }

    /// <summary>
    /// Gets the last time the quota was measured.
    /// </summary>
    public DateTimeOffset? UsedSpaceDate { get; }

    /// <summary>
    /// Gets the quota.
    /// </summary>
    /// <value>
    /// The count.
    /// </value>
    public SizeValue? UsedSpace { get; }

    /// <summary>
    /// Gets the last time the quota was consulted.
    /// </summary>
    public DateTimeOffset? AllowedSpaceDate { get; }

    /// <summary>
    /// Gets the quota.
    /// </summary>
    /// <value>
    /// The count.
    /// </value>
    public SizeValue? AllowedSpace { get; }

    /// <summary>
    /// Warning only when use is strictly above 100 percent; a null percent (no usage, or no
    /// positive allowance) gives Information.
    /// </summary>
    public Log9Level UseLevel
        => GetPercent() is > 100 ? Log9Level.Warning : Log9Level.Information;

    private long? GetPercent()
        => GetPercent(UsedSpace);

    private long? GetPercent(SizeValue? sizeValue)
    {
        if (sizeValue is null) return null;
        // Rejects a missing, zero or negative allowance, so the division below never runs with
        // such a divisor.
        if (AllowedSpace is not { Value: > 0 }) return null;
        return (sizeValue * 100 / AllowedSpace).Value;
    }

    /// <summary>
    /// Gets the latest date of this quota.
    /// </summary>
    public DateTimeOffset SortDate
    {
        get
        {
            // A quota with neither date returns MinValue, so it sorts first in the merge.
            if (UsedSpaceDate is not { } usedSpaceDate)
                return AllowedSpaceDate ?? DateTimeOffset.MinValue;
            if (AllowedSpaceDate is not { } allowedSpaceDate)
                return usedSpaceDate;
            return usedSpaceDate > allowedSpaceDate ? usedSpaceDate : allowedSpaceDate;
        }
    }

    /// <summary>
    /// Merged quotas come out oldest first, so Reverse puts the newest at the front of each
    /// account's list.
    /// </summary>
    public static IDictionary<AccountName, IList<Quota>> GetHistory(ReportData data)
        => FromEntriesQuotas(data)
            .GroupBy(q => q.AccountName)
            .ToDictionary(g => g.Key, g => (IList<Quota>)MergeQuotas(g).Reverse().ToArray());

    /// <summary>
    /// After ordering by SortDate, the last merged quota holds the newest known usage and allowance
    /// together.
    /// </summary>
    public static IDictionary<AccountName, Quota> GetLatest(ReportData data)
        => FromEntriesQuotas(data)
            .GroupBy(q => q.AccountName)
            .ToDictionary(g => g.Key, g => MergeQuotas(g).Last());

    private static IEnumerable<Quota> FromEntriesQuotas(ReportData data)
        => FromEntriesQuotas(data.Log9Entries);

    private static IEnumerable<Quota> FromEntriesQuotas(IEnumerable<Log9Entry> log9Entries)
    {
        foreach (var log9Entry in log9Entries)
        {
            // Entries without an account value are skipped.
            if (GalrozaOne.Core.ValueInstance.Account.TryGet(log9Entry) is not { } account)
                continue;
            // QuotaMeasured is tested first, so an entry matching both events yields only usage;
            // an entry matching neither is dropped.
            if (log9Entry.IsSameOrDescendantOf(CoreEvent9.QuotaMeasured))
            {
                yield return new(account.Value, log9Entry.TryGet<SizeValue>(), log9Entry.Time, null, null);
                continue;
            }
            if (log9Entry.IsSameOrDescendantOf(CoreEvent9.QuotaAllowed))
            {
                yield return new(account.Value, null, null, log9Entry.TryGet<SizeValue>(), log9Entry.Time);
            }
        }
    }

    private static IEnumerable<Quota> MergeQuotas(IEnumerable<Quota> quotaEnumerable)
    {
        Quota? lastQuota = null;
        // Carry-forward relies on date order. For example, allowed 100 at t1 followed by measured
        // 40 at t2 yields a second quota with used 40 at t2 and allowed 100 at t1.
        foreach (var quota in quotaEnumerable.OrderBy(q => q.SortDate))
        {
            var quotaToReturn = quota;
            // The earlier date travels with the carried value, so each half keeps the time it was
            // actually reported.
            if (quota.UsedSpace is null && lastQuota?.UsedSpace is { } lastUsedSpace)
                quotaToReturn = new(quotaToReturn.AccountName, lastUsedSpace, lastQuota.UsedSpaceDate, quotaToReturn.AllowedSpace, quotaToReturn.AllowedSpaceDate);
            if (quota.AllowedSpace is null && lastQuota?.AllowedSpace is { } lastAllowedSpace)
                quotaToReturn = new(quotaToReturn.AccountName, quotaToReturn.UsedSpace, quotaToReturn.UsedSpaceDate, lastAllowedSpace, lastQuota.AllowedSpaceDate);
            yield return quotaToReturn;
            // Storing the merged quota rather than the raw one lets a value flow on across several
            // later entries that lack it.
            lastQuota = quotaToReturn;
        }
    }

    public IDictionary<string, object?> GetNamedParameters(CultureInfo cultureInfo)
    {
        return GetNamedParameters(new Dictionary<string, object?>(), cultureInfo);
    }

    public IDictionary<string, object?> GetNamedParameters(IDictionary<string, object?> objects, CultureInfo cultureInfo, string? prefix = null)
    {
        // A missing size is shown as the localized NoUse text instead of null.
        var noUse = LocalizedResource.GetLocalizedString(() => SupervisionQuotasLocales.NoUse, cultureInfo);
        var use = GetPercentString(GetPercent(), cultureInfo);

        // With a Dictionary, passing one that already holds any of these keys throws on Add.
        objects.Add(Prefixed("usedSpace"), (object?)UsedSpace ?? noUse);
        objects.Add(Prefixed("allowedSpace"), (object?)AllowedSpace ?? noUse);
        objects.Add(Prefixed("use"), use);
        objects.Add(Prefixed("useLevel"), UseLevel);
        objects.Add(Prefixed("account"), AccountName);
        return objects;

        // context-specific prefixed
        string Prefixed(string value)
        {
            // With no prefix, keys stay as written; otherwise the first letter is upper-cased, so
            // prefix "quota" turns "usedSpace" into "quotaUsedSpace".
            if (prefix.IsNullOrEmpty())
                return value;

            if (value.Length >= 3 && char.IsUpper(value[2]))
                return prefix + value[..1].ToUpper() + value[2..];
            return prefix + char.ToUpper(value[0]) + value[1..];
        }
    }

    private static string GetPercentString(long? percent, CultureInfo cultureInfo)
    {
        var noUse = LocalizedResource.GetLocalizedString(() => SupervisionQuotasLocales.NoUse, cultureInfo);
        // A defined percent is formatted through the localized Percent pattern; null falls back to
        // NoUse.
        return percent is { } defined
            ? string.Format(LocalizedResource.GetLocalizedString(() => SupervisionQuotasLocales.Percent, cultureInfo), percent)
            : noUse;
    }
}

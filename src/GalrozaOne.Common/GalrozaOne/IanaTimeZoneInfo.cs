using System.Diagnostics;
using System.Runtime.Serialization;
using GalrozaOne.Utility;
using TimeZoneConverter;

namespace GalrozaOne;

/// <summary>
/// Iana time zone
/// </summary>
[DebuggerDisplay("{" + nameof(IanaDisplayName) + "}")]
[DataContract(Name = "IanaTimeZoneInfo")]
public sealed partial class IanaTimeZoneInfo : IEquatable<IanaTimeZoneInfo> {
    /// <summary>
    /// Maps every accepted spelling (IANA name, display name, Windows id, standard name, display
    /// name) to its zone, compared ignoring case.
    /// </summary>
    private static IDictionary<string, IanaTimeZoneInfo> _fromName;
    /// <summary>
    /// Built once on first read and never refreshed; holds each zone only once, sorted by base
    /// offset then name.
    /// </summary>
    private static IanaTimeZoneInfo[] _all;

    private IanaTimeZoneInfo(TimeZoneInfo timeZoneInfo, string ianaName)
    {
        TimeZoneInfo = timeZoneInfo;
        IanaName = ianaName;
    }

    private IanaTimeZoneInfo(TimeZoneInfo timeZoneInfo)
        : this(timeZoneInfo, ToIanaTimeZoneName(timeZoneInfo))
    {
    }

    /// <summary>
    /// Gets the time zone information.
    /// </summary>
    [DataMember(Name="TimeZoneInfo")]
    public TimeZoneInfo TimeZoneInfo { get; init; }

    /// <summary>
    /// Gets (primary) Iana name of the zone
    /// </summary>
    [DataMember(Name="IanaName")]
    public string IanaName { get; init; }

    /// <summary>
    /// Gets literal UTC offset, like UTC, UTC+01:00 or UTC-12:00
    /// </summary>
    public string LiteralOffset
    {
        get
        {
            // Only the base offset is used, so daylight saving time never changes the label.
            var baseUtcOffset = TimeZoneInfo.BaseUtcOffset;
            if (baseUtcOffset == TimeSpan.Zero)
                return "UTC";
            if (baseUtcOffset > TimeSpan.Zero)
                return $"UTC+{baseUtcOffset:hh\\:mm}";
            // Negated so the format prints digits only; a TimeSpan custom format has no sign, e.g.
            // -05:30 becomes "UTC-05:30".
            baseUtcOffset = -baseUtcOffset;
            return $"UTC-{baseUtcOffset:hh\\:mm}";
        }
    }

    /// <summary>
    /// Gets Iana display name, like UTC+01:00 Iana/Name
    /// </summary>
    public string IanaDisplayName => $"({LiteralOffset,-9}) {IanaName}";

    private static IDictionary<string, IanaTimeZoneInfo> GetFromName() =>
        _fromName ??= GetFromNameWithoutCache();

    /// <summary>
    /// All time zones sorted by offset
    /// </summary>
    public static IanaTimeZoneInfo[] All =>
        _all ??= GetAllWithoutCache();

    /// <summary>
    /// Builds a fresh lookup rather than reading the cache, so distinct zones come from the same
    /// source either way.
    /// </summary>
    private static IanaTimeZoneInfo[] GetAllWithoutCache() =>
        GetFromNameWithoutCache().Values
            .Distinct()
            .OrderBy(t => t.TimeZoneInfo.BaseUtcOffset)
            .ThenBy(t => t.IanaName).ToArray();

    /// <summary>
    /// Gets Iana time zone of this computer.
    /// </summary>
    /// <value>
    /// The time zone.
    /// </value>
    public static IanaTimeZoneInfo Local => new IanaTimeZoneInfo(TimeZoneInfo.Local);

    /// <summary>
    /// Performs an implicit conversion from IanaTimeZoneInfo to TimeZoneInfo.
    /// </summary>
    /// <param name="timeZoneInfo">The time zone information.</param>
    /// <returns>
    /// The result of the conversion.
    /// </returns>
    public static implicit operator TimeZoneInfo(IanaTimeZoneInfo timeZoneInfo) => timeZoneInfo.TimeZoneInfo;

    /// <summary>
    /// Find IanaTimeZoneInfo
    /// </summary>
    /// <param name="ianaName">The name.</param>
    /// <returns>Time zone, or null if not found</returns>
    public static IanaTimeZoneInfo Find(string ianaName)
    {
        // First try any accepted spelling directly; otherwise let TimeZoneConverter resolve it and
        // look up the resulting system id.
        if (GetFromName().TryGetValue(ianaName, out var result))
            return result;
        var timeZoneInfo = TryGetTimeZoneInfo(ianaName);
        if (timeZoneInfo != null)
            GetFromName().TryGetValue(timeZoneInfo.Id, out result);
        return result;
    }

    /// <summary>
    /// Several zones can share a Windows id or display name; ToSafeDictionary decides which one a
    /// duplicate key keeps.
    /// </summary>
    private static IDictionary<string, IanaTimeZoneInfo> GetFromNameWithoutCache() =>
        GetAllIanaTimeZoneWithNames()
            .ToSafeDictionary(a => a.name, a => a.tzi, StringComparer.OrdinalIgnoreCase);

    private static IEnumerable<(string name, IanaTimeZoneInfo tzi)> GetAllIanaTimeZoneWithNames() =>
        GetIanaTimeZones()
            .SelectMany(a => new[] { a.IanaName, a.IanaDisplayName, a.TimeZoneInfo.Id, a.TimeZoneInfo.StandardName, a.TimeZoneInfo.DisplayName }.Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(n => (name: n, tzi: a)));

    /// <summary>
    /// IANA names with no matching system zone on this machine are dropped.
    /// </summary>
    private static IEnumerable<IanaTimeZoneInfo> GetIanaTimeZones() =>
        TZConvert.KnownIanaTimeZoneNames
            .Select(iana => { return new IanaTimeZoneInfo(TryGetTimeZoneInfo(iana), iana); })
            .Where(tzi => tzi.TimeZoneInfo != null);

    private static TimeZoneInfo? TryGetTimeZoneInfo(string iana)
    {
        TimeZoneInfo? result;
        TZConvert.TryGetTimeZoneInfo(iana, out result);
        return result;
    }

    private static string? ToIanaTimeZoneName(TimeZoneInfo timeZoneInfo)
    {
        // Without a direct mapping, falls back to the zone whose base offset is closest, e.g.
        // +05:45 against +05:30 and +06:00 picks +05:30 (0.25 h). Ties go to the earlier entry in
        // All.
        if (TZConvert.TryWindowsToIana(timeZoneInfo.Id, out var result))
            return result;
        // as a replacement, compute distance between base UTC offsets:
        // choose the timezone with the closest offset distance 
        return All
            .Select(iana => new { iana, dist = iana.TimeZoneInfo.BaseUtcOffset - timeZoneInfo.BaseUtcOffset })
            .Select(a => new { a.iana, dist = Math.Abs(a.dist.TotalHours) })
            .OrderBy(a => a.dist)
            .Select(a => a.iana)
            .FirstOrDefault()?.IanaName;
    }

    /// <inheritdoc />
    public bool Equals(IanaTimeZoneInfo? other)
    {
        if (other == null)
            return false;
        // Two wrappers are equal only when both the IANA name and the underlying zone match.
        return IanaName == other.IanaName && TimeZoneInfo.Equals(other.TimeZoneInfo);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj) => Equals(obj as IanaTimeZoneInfo);

    /// <inheritdoc />
    public override int GetHashCode() => IanaName.GetHashCode() ^ TimeZoneInfo.GetHashCode();
}

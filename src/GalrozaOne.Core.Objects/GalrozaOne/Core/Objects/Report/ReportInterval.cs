using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Log;
using GalrozaOne.Utility;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Objects.Report;

/// <summary>
/// ReportInterval
/// </summary>
[DataContract(Name = "ReportInterval")]
[DebuggerDisplay("{" + nameof(ToLiteralParameter) + "()}")]
public class ReportInterval : ILiteralParameter, IEquatable<ReportInterval>
{
    /// <summary>
    /// The scheme
    /// </summary>
    public const string Scheme = "backup-supervision-report";

    /// <summary>
    /// Gets the name of the account.
    /// </summary>
    /// <value>
    /// The name of the account.
    /// </value>
    [DataMember(Name = nameof(AccountName), EmitDefaultValue = false)]
    public AccountName AccountName { get; init; }

    /// <summary>
    /// Gets from.
    /// </summary>
    /// <value>
    /// From.
    /// </value>
    [DataMember(Name = nameof(From))]
    public DateTimeOffset From { get; init; }

    /// <summary>
    /// Gets to.
    /// </summary>
    /// <value>
    /// To.
    /// </value>
    [DataMember(Name = nameof(To))]
    public DateTimeOffset To { get; init; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReportInterval" /> class.
    /// </summary>
    /// <param name="accountName">Name of the account.</param>
    /// <param name="from">From.</param>
    /// <param name="to">To.</param>
    public ReportInterval(AccountName accountName, DateTimeOffset from, DateTimeOffset to)
    {
        AccountName = accountName;
        From = from;
        To = to;        
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReportInterval" /> class.
    /// </summary>
    /// <param name="reportReference">The report reference.</param>
    /// <param name="context">The context.</param>
    protected ReportInterval(string reportReference, StreamingContext context)
    {
        (var account, var from, var to) = Parse(reportReference);
        AccountName = account;
        From = from;
        To = to;
    }

    /// <summary>
    /// Expected form is Scheme:account/yyyyMMddTHHmm-yyyyMMddTHHmm. Every malformed input gives a
    /// null account with both times at UtcMinValue, and the null account is how callers detect
    /// failure.
    /// </summary>
    private static (AccountName? AccountName, DateTime From, DateTime To) Parse(string reportReference)
    {
        // backup-supervision-report:user@local/yyyyMMddTHHmm-yyyyMMddTHHmm

        var sr = reportReference.Split(':');
        // Splitting on ':' means an account part containing ':' gives more than two pieces and is
        // rejected.
        if (sr.Length != 2 || sr[0] != Scheme)
            return (null, DateTimeUtility.UtcMinValue, DateTimeUtility.UtcMinValue);
        // The account must not contain '/', because exactly one separator is required before the
        // period.
        var sri = sr[1].Split('/');
        if (sri.Length != 2)
            return (null, DateTimeUtility.UtcMinValue, DateTimeUtility.UtcMinValue);
        // The period is split after the account has been removed, so a '-' inside the account name
        // does not matter here.
        var sria = sri[1].Split('-');
        if (sria.Length != 2)
            return (null, DateTimeUtility.UtcMinValue, DateTimeUtility.UtcMinValue);
        // Both times must match to the minute, with no seconds. AssumeUniversal treats the text as
        // UTC, so the parsed instant does not depend on the machine's time zone.
        if (!DateTime.TryParseExact(sria[0], "yyyyMMddTHHmm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out var from) ||
            !DateTime.TryParseExact(sria[1], "yyyyMMddTHHmm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out var to))
            return (null, DateTimeUtility.UtcMinValue, DateTimeUtility.UtcMinValue);
        // The account text is read as a local full name.
        return (AccountName.FromLocalFullName(sri[0]), from, to);
    }

    /// <summary>
    /// Tries the parse.
    /// </summary>
    /// <param name="reportReference">The report reference.</param>
    /// <returns></returns>
    public static ReportInterval? TryParse(string reportReference)
    {
        (var accountName, var from, var to) = Parse(reportReference);
        // The null account from a failed parse is the only failure signal; the times are not
        // checked.
        if (accountName is null)
            return null;
        return new ReportInterval(accountName, from, to);
    }

    /// <summary>
    /// To the literal parameter.
    /// </summary>
    /// <returns></returns>
    public string ToLiteralParameter()
    {
        // Times are written in the same minute format that Parse reads, so seconds and below are
        // dropped. Two intervals that differ only in seconds give the same text but are not Equal.
        return $"{Scheme}:{AccountName.UserName}/{From:yyyyMMddTHHmm}-{To:yyyyMMddTHHmm}";
    }

    /// <summary>
    /// Equalses the specified other object.
    /// </summary>
    /// <param name="other">The other object.</param>
    /// <returns></returns>
    public bool Equals(ReportInterval? other)
    {
        // Equality compares the instants of From and To, the same fields used in GetHashCode.
        if (other is null)
            return false;
        return AccountName == other.AccountName
            && From == other.From
            && To == other.To;
    }

    /// <summary>
    /// Tests for equality of the objects.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>
    ///   <see langword="true" /> if the specified object is equal to the current object; otherwise, <see langword="false" />.
    /// </returns>
    public override bool Equals(object? obj)
    {
        return Equals(obj as ReportInterval);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public override int GetHashCode()
    {
        // XOR of the three hashes means swapping From and To gives the same hash code. Equals
        // still tells such intervals apart.
        return AccountName.GetHashCode()
            ^ From.GetSafeHashCode()
            ^ To.GetSafeHashCode();
    }

    /// <summary>
    /// Implements the operator ==.
    /// </summary>
    /// <param name="a">The a.</param>
    /// <param name="b">The b.</param>
    /// <returns>
    /// The result of the operator.
    /// </returns>
    public static bool operator ==(ReportInterval? a, ReportInterval? b)
    {
        // Null is handled here before Equals is called, so two null references compare equal.
        if (a is null)
            return b is null;
        if (b is null)
            return false;
        return a.Equals(b);
    }

    /// <summary>
    /// Implements the operator !=.
    /// </summary>
    /// <param name="a">a.</param>
    /// <param name="b">The b.</param>
    /// <returns>
    /// The result of the operator.
    /// </returns>
    public static bool operator !=(ReportInterval? a, ReportInterval? b)
        => !(a == b);
}

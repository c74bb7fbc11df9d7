/*
 * Holds per-account supervision thresholds as an immutable data-contract record, with defaults
 * applied unless a caller sets them through init or a with expression.
 */
using GalrozaOne.Core.Objects.Security;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Objects.Supervision;

/// <summary>
/// Description of the Supervision for a given account
/// </summary>
[DataContract(Name = "SupervisionAccountConfiguration")]
public record SupervisionAccountConfiguration
{
    [DataMember(Name = "AccountName")]
    public AccountName AccountName { get; init; }

    /// <summary>
    /// Defaults are 1000 entries and 0.5; nothing here checks the range of either value.
    /// </summary>
    [DataMember(Name = "ModifiedEntriesCountWarning")]
    public long ModifiedEntriesCountWarning { get; init; } = 1000;

    [DataMember(Name = "ModifiedEntriesPercentWarning")]
    public double ModifiedEntriesPercentWarning { get; init; } = 0.5;

    /// <summary>
    /// Defaults are 7 and 30 days; nothing here enforces that the warning stays below the critical
    /// value.
    /// </summary>
    [DataMember(Name = "NoActivityWarningDays")]
    public int NoActivityWarningDays { get; init; } = 7;

    [DataMember(Name = "NoActivityCriticalDays")]
    public int NoActivityCriticalDays { get; init; } = 30;

    public SupervisionAccountConfiguration(AccountName AccountName)
    {
        this.AccountName = AccountName;
    }

    /// <summary>
    /// Leaves AccountName at its default and is open only to derived types.
    /// </summary>
    protected SupervisionAccountConfiguration()
    {

    }

    /// <summary>
    /// With expressions and clones go through this constructor, so any new property must be copied
    /// here or copies silently get its default.
    /// </summary>
    protected SupervisionAccountConfiguration(SupervisionAccountConfiguration original)
    {
        AccountName = original.AccountName;
        ModifiedEntriesCountWarning = original.ModifiedEntriesCountWarning;
        ModifiedEntriesPercentWarning = original.ModifiedEntriesPercentWarning;
        NoActivityWarningDays = original.NoActivityWarningDays;
        NoActivityCriticalDays = original.NoActivityCriticalDays;
    }
}

/*
 * Holds the inputs for a backup report: log entries, account states, time range, time zone, named
 * parameters, branding, a log encryption key and supervision events. The constructor turns each
 * optional input into an immutable collection or an empty default, sorts account states by name
 * and indexes them by name. Log entries are filtered to those whose account belongs to the
 * report's accounts, and the result is cached on first read. The + operator merges two instances:
 * it concatenates the entry and account collections, and the left operand wins for single values
 * and for duplicate parameter keys.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using GalrozaOne.Backup.Core.Report.Model;
using GalrozaOne.Core;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Supervision;
using GalrozaOne.Core.Values;
using GalrozaOne.Log;
using GalrozaOne.Server.Objects;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Core.Report;

public class ReportData
{
    private readonly IReadOnlyList<Log9Entry> _log9Entries;
    /// <summary>
    /// Null until Log9Entries is first read, then holds the filtered result. The source entries are
    /// readonly, so the cache cannot go stale.
    /// </summary>
    private ImmutableArray<Log9Entry>? _auditLog9Entries;
    private readonly ImmutableArray<AccountState> _accountsStates;
    private readonly ImmutableDictionary<AccountName, AccountState> _accountStatesByName;
    /// <summary>
    /// Null when no active set was given. ActiveAccountNames and EnabledActiveAccountNames need it
    /// to be non-null when they are enumerated.
    /// </summary>
    private readonly ImmutableHashSet<AccountName>? _activeAccountNames;
    private readonly ImmutableArray<SupervisionEvents>? _supervisionEvents;
    private readonly DateTimeOffset? _from;
    private readonly DateTimeOffset? _to;
    private readonly TimeZoneInfo _timeZoneInfo;
    private readonly ImmutableDictionary<string, object?> _namedParameters;
    private readonly BrandingConfiguration _brandingConfiguration;
    private readonly LogEncryptionKey? _logEncryptionKey;

    public ReportData(BrandingConfiguration? brandingConfiguration = null, IEnumerable<Log9Entry>? entries = null, IEnumerable<AccountState>? accountsStates = null,
        DateTimeOffset? from = null, DateTimeOffset? to = null, TimeZoneInfo? timeZoneInfo = null, IEnumerable<AccountName>? activeAccountNames = null, IDictionary<string, object?>? namedParameters = null,
        LogEncryptionKey? logEncryptionKey = null, IEnumerable<SupervisionEvents>? supervisionEvents = null)
    {
        _from = from;
        _to = to;
        _timeZoneInfo = timeZoneInfo;
        // Keys ignore case, so "Title" and "title" are the same key. Two keys that differ only in
        // case make ToImmutableDictionary throw.
        _namedParameters = namedParameters?.ToImmutableDictionary(a => a.Key, a => a.Value, StringComparer.OrdinalIgnoreCase) ?? ImmutableDictionary<string, object?>.Empty;

        _log9Entries = entries?.List() ?? Array.Empty<Log9Entry>();
        // Wraps the freshly sorted array without copying it, so AccountsStates is in AccountName
        // order.
        _accountsStates = ImmutableCollectionsMarshal.AsImmutableArray((accountsStates ?? Array.Empty<AccountState>()).OrderBy(a => a.AccountName).ToArray());
        // Throws if two states share an account name.
        _accountStatesByName = _accountsStates.ToImmutableDictionary(a => a.AccountName);
        _brandingConfiguration = brandingConfiguration;
        _activeAccountNames = activeAccountNames == null ? null : ImmutableHashSet.ToImmutableHashSet(activeAccountNames);
        _logEncryptionKey = logEncryptionKey;
        _supervisionEvents = supervisionEvents == null ? null : ImmutableArray.ToImmutableArray(supervisionEvents);
    }
    
    /// <summary>
    /// Computes the filtered entries on first access and stores them in _auditLog9Entries, so later
    /// reads reuse that array.
    /// </summary>
    public ImmutableArray<Log9Entry> Log9Entries => _auditLog9Entries ??= ImmutableCollectionsMarshal.AsImmutableArray(CalculateLog9Entries().ToArray());

    public ImmutableArray<AccountState> AccountsStates => _accountsStates;
    public ImmutableDictionary<AccountName, AccountState> AccountStatesByName => _accountStatesByName;

    public IEnumerable<AccountName> AccountNames => AccountsStates.Select(a => a.AccountName);
    public IEnumerable<AccountName> EnabledAccountNames => AccountsStates.Where(a => !a.IsDisabled).Select(a => a.AccountName);
    public IEnumerable<AccountName> ActiveAccountNames => AccountNames.Where(AccountNameIsActive);
    public IEnumerable<AccountName> EnabledActiveAccountNames => EnabledAccountNames.Where(AccountNameIsActive);
    public ImmutableArray<SupervisionEvents> SupervisionEvents => _supervisionEvents ?? ImmutableArray<SupervisionEvents>.Empty;

    public DateTimeOffset? From => _from;
    public DateTimeOffset? To => _to;
    public TimeZoneInfo TimeZoneInfo => _timeZoneInfo;
    public ImmutableDictionary<string, object?> NamedParameters => _namedParameters;
    public BrandingConfiguration BrandingConfiguration => _brandingConfiguration;
    public LogEncryptionKey? LogEncryptionKey => _logEncryptionKey;

    /// <summary>
    /// Combines two report data sets
    /// </summary>
    /// <param name="a">The report data a.</param>
    /// <param name="b">The report data b.</param>
    public static ReportData operator +(ReportData a, ReportData b)
    {
        return new ReportData(
            a.BrandingConfiguration ?? b.BrandingConfiguration,
            a._log9Entries.SafeConcat(b._log9Entries),
            a.AccountsStates.SafeConcat(b.AccountsStates)?.Distinct(),
            a.From ?? b.From,
            a.To ?? b.To,
            a.TimeZoneInfo ?? b.TimeZoneInfo,
            a._activeAccountNames.SafeConcat(b._activeAccountNames),
            a.NamedParameters.Concat(b.NamedParameters.Where(p => !a.NamedParameters.ContainsKey(p.Key))).ToDictionary(a => a.Key, a => a.Value, StringComparer.OrdinalIgnoreCase),
            a.LogEncryptionKey ?? b.LogEncryptionKey,
            a._supervisionEvents ?? b._supervisionEvents);
    }

    /// <summary>
    /// Calculates the LOG 9 entries belonging to the report's accounts
    /// </summary>
    private IEnumerable<Log9Entry> CalculateLog9Entries()
    {
        var accountNames = AccountNames.ToSet();
        // Pairs each entry with its account value. Entries without an account, or whose account is
        // not among AccountNames, are dropped.
        return _log9Entries.Select(a => new { log = a, account = GalrozaOne.Core.ValueInstance.Account.TryGet(a)?.Value })
            .Where(a => a.account != null)
            .Where(a => accountNames.Contains(a.account!))
            .Select(a => a.log);
    }

    public IEnumerable<TModel> FilterByAccounts<TModel>(IEnumerable<TModel> models)
        where TModel : IAccountModel
    {
        // Builds the account set once per call, so each model check is a set lookup rather than a
        // scan of the states.
        var accountNames = AccountNames.ToSet();
        return models.Where(a => accountNames.Contains(a.AccountName));
    }

    /// <summary>
    /// Shared predicate for the active-name filters. It depends on the non-null active set noted at
    /// its field.
    /// </summary>
    private bool AccountNameIsActive(AccountName a) => _activeAccountNames!.Contains(a);
}

/*
 * Derives each account's last-activity time from the log service's latest service events.
 * GetAccountsActivity reduces those events to the newest time per account, and GetActiveAccounts
 * filters that map against a cutoff and returns only the account names.
 */
using System.Collections.Immutable;
using GalrozaOne.Core;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Reflection;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Utility;
using static GalrozaOne.Utility.UnitsUtility;

namespace GalrozaOne.Server.Client;

public static partial class PrilanixClientExtensions
{
    public static IEnumerable<AccountName> GetActiveAccounts(this PrilanixApi9Client client, AccountName accountName, bool includeDescendants = false, DateTimeOffset? now = null, TimeSpan? duration = null)
    {
        // The cutoff defaults to now minus seven days, and the test is strictly later, so an
        // account whose newest event falls exactly on the cutoff is left out.
        var since = (now ?? Time.Now.DateTimeOffset) - (duration ?? 7.days());
        return GetAccountsActivity(client, accountName, includeDescendants).Where(_ => _.Value > since).Select(_ => _.Key);
    }

    public static IReadOnlyDictionary<AccountName, DateTimeOffset> GetAccountsActivity(this PrilanixApi9Client client, AccountName accountName, bool includeDescendants = false)
    {
        // get the log service, then get its latest info
        var logService = client.GetService<IDataPrilanixApi9>();
        var log = logService.GetLatestData(CoreEvent9.Service, 0, null, accountName, includeDescendants, false);
        // Entries without an account are dropped. Sorting newest-first before grouping makes
        // First() each account's latest time; for example, events at 09:00 and 11:00 give 11:00.
        return log.Select(_ => new { Entry = _, Account = Core.ValueInstance.Account.TryGet(_) })
            .Where(_ => _.Account != null)
            .Select(_ => new { EntryAccount = _, _.Entry.Time })
            .OrderByDescending(_ => _.Time)
            .GroupBy(_ => _.EntryAccount.Account!.Value, _ => _.Time)
            .Select(_ => (_.Key, Time: _.First()))
            .ToSafeImmutableDictionary(_ => _.Key, _ => _.Time);
    }
}

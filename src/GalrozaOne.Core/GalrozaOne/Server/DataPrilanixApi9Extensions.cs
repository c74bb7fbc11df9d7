using System.Collections.Immutable;
using GalrozaOne.Utility;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Log;

namespace GalrozaOne.Server;

public static class DataPrilanixApi9Extensions
{
    public delegate void GetChunkedDataCallback(int dataRead);

    /// <summary>
    /// Gets all data
    /// </summary>
    /// <param name="dataPrilanixApi9">The data prilanix API9.</param>
    /// <param name="eventID">The event identifier.</param>
    /// <param name="minimumTime">The minimum time.</param>
    /// <param name="maximumTime">The maximum time.</param>
    /// <param name="skip">The skip.</param>
    /// <param name="limit">The limit.</param>
    /// <returns></returns>
    public static ImmutableArray<Log9Entry> GetData(this IDataPrilanixApi9 dataPrilanixApi9, Log9EventID eventID, DateTimeOffset? minimumTime = null, DateTimeOffset? maximumTime = null, Log9Kind? kind = null, Log9Group group = null, int skip = 0, int? limit = null, AccountName account = null, bool includeDescendants = false)
        => dataPrilanixApi9.GetData(eventID, out _, minimumTime, maximumTime, kind, group, skip, limit, account, includeDescendants);

    private static IEnumerable<ImmutableArray<Log9Entry>> GetChunkedData(this IDataPrilanixApi9 dataPrilanixApi9, Log9EventID eventID,
                                                    DateTimeOffset? minimumTime, DateTimeOffset? maximumTime, Log9Kind? kind, Log9Group group,
                int skip, int? limit, AccountName account, bool includeDescendants, int pageSize, GetChunkedDataCallback callback)
    {
        while (true)
        {
            // With limit 25000 and page size 10000, the chunks requested are 10000, 10000, then
            // 5000, after which the remaining limit is 0 and paging stops.
            int chunkSize = limit.HasValue ? Math.Min(limit.Value, pageSize) : pageSize;
            if (chunkSize <= 0)
                yield break;
            ImmutableArray<Log9Entry> data = dataPrilanixApi9.GetData(eventID, out bool? hasMore, minimumTime, maximumTime, kind, group, skip, chunkSize, account, includeDescendants);
            // An unknown hasMore with an empty page is taken as the end of the data. An unknown
            // hasMore with entries keeps paging.
            if (!hasMore.HasValue && data.Length == 0)
                yield break;
            callback?.Invoke(data.Length);
            yield return data;
            if (hasMore == false)
                yield break;
            // Skip moves forward by the number of entries returned, so a short page with hasMore
            // true continues right after the last entry read.
            skip += data.Length;
            if (limit.HasValue)
                limit -= data.Length;
        }
    }

    /// <summary>
    /// Gets all data
    /// </summary>
    /// <param name="dataPrilanixApi9">The data prilanix API9.</param>
    /// <param name="eventID">The event identifier.</param>
    /// <param name="minimumTime">The minimum time.</param>
    /// <param name="maximumTime">The maximum time.</param>
    /// <param name="skip">The skip.</param>
    /// <param name="limit">The limit.</param>
    /// <returns></returns>
    public static IEnumerable<Log9Entry> GetPagedData(
        this IDataPrilanixApi9 dataPrilanixApi9,
        Log9EventID eventID = null,
        DateTimeOffset? minimumTime = null,
        DateTimeOffset? maximumTime = null,
        Log9Kind? kind = null, Log9Group group = null,
        int skip = 0, int? limit = null, AccountName account = null, bool includeDescendants = false,
        int pageSize = 10000, GetChunkedDataCallback callback = null, bool asParallel = false)
    {
        // Every kind from kind.Enumerate() is crossed with every 60-day window, so each (window,
        // kind) pair is read separately, and skip and limit apply to the whole ordered result.
        IEnumerable<ValueTuple<DateTimeOffset?, DateTimeOffset?, Log9Kind>> chunkTimes = kind.Enumerate()
            .SelectMany(k => GetChunkTimes(minimumTime, maximumTime), (k, c) => (c.Item1, c.Item2, k));

        if (asParallel)
            return chunkTimes.AsParallel().WithDegreeOfParallelism(20).WithExecutionMode(ParallelExecutionMode.ForceParallelism)
                .Select(c =>
                    dataPrilanixApi9
                        .GetChunkedData(eventID, c.Item1, c.Item2,
                                    c.Item3, group, 0, skip + limit, account, includeDescendants, pageSize, callback)
                )
                .SelectMany(e => e.SelectMany(c => (IEnumerable<Log9Entry>)c)).OrderBy(e => e.Time)
                .Skip(skip).Take(limit ?? int.MaxValue);
        else
            return chunkTimes.Select(c =>
                    dataPrilanixApi9
                        .GetChunkedData(eventID, c.Item1, c.Item2,
                                    c.Item3, group, 0, skip + limit, account, includeDescendants, pageSize, callback))
                .SelectMany(e => e.SelectMany(c => (IEnumerable<Log9Entry>)c)).OrderBy(e => e.Time)
                .Skip(skip).Take(limit ?? int.MaxValue);
    }

    private static IEnumerable<(DateTimeOffset? minimumTime, DateTimeOffset? maximumTime)> GetChunkTimes(DateTimeOffset? minimumTime, DateTimeOffset? maximumTime)
    {
        if (minimumTime == null)
        {
            // Without a lower bound the range is not split, and a single request covers everything
            // up to maximumTime.
            yield return (null, maximumTime);
            yield break;
        }
        // An open upper bound is fixed to the current time once, when enumeration starts, so later
        // windows do not move.
        var endTime = maximumTime ?? Time.Now.DateTimeOffset;
        for (var time = minimumTime; ;)
        {
            // With a minimum 150 days before the end, the windows are 0 to 60, 60 to 120 and 120
            // to 150 days. Each window ends exactly where the next one starts.
            var nextTime = time + 60.days();
            if (nextTime > endTime)
                nextTime = endTime;
            yield return (time, nextTime);
            time = nextTime;
            // A minimum at or after the end still yields one window, from the minimum to the end
            // time.
            if (time >= endTime)
                yield break;
        }
    }

    /// <summary>
    /// Gets latest data.
    /// </summary>
    /// <param name="dataPrilanixApi9"></param>
    /// <param name="eventID"></param>
    /// <param name="accounts"></param>
    /// <param name="skip"></param>
    /// <param name="limit"></param>
    /// <returns></returns>
    public static IEnumerable<Log9Entry> GetLatestData(this IDataPrilanixApi9 dataPrilanixApi9,
            IEnumerable<AccountName> accounts, Log9EventID eventID = null, int skip = 0, int? limit = null, bool includeFullInformation = false)
    => accounts.GetTopmostAncestors().
        SelectMany(a => dataPrilanixApi9.GetLatestDataForAccountAndDescendants(a, eventID, skip, limit, includeFullInformation));

    private static IEnumerable<Log9Entry> GetLatestDataForAccountAndDescendants(this IDataPrilanixApi9 dataPrilanixApi9, AccountName account,
        Log9EventID eventID, int skip, int? limit, bool includeFullInformation)
    {
        Log9.WriteDebug($"Reading latest data for {account} and descendants");
        return dataPrilanixApi9.GetLatestData(eventID, skip, limit, account, true, includeFullInformation: includeFullInformation);
    }
}

using GalrozaOne.Reflection;
using GalrozaOne.Utility;

namespace GalrozaOne.Server;

/// <summary>
/// Extensions for PrilanixApi9
/// </summary>
public static class PrilanixApi9ClientExtensions
{
    /// <summary>
    /// Invokes the data API for multiple accounts.
    /// </summary>
    /// <param name="prilanixApiClient">The prilanix API client.</param>
    /// <param name="func">The function.</param>
    /// <param name="accountNames">The account names.</param>
    /// <returns></returns>
    public static IReadOnlyList<Log.Log9Entry> InvokeDataApi(this Client.Unified.PrilanixApi9Client prilanixApiClient, Func<IDataPrilanixApi9, Core.Objects.Security.AccountName, IReadOnlyList<Log.Log9Entry>> func, IEnumerable<Core.Objects.Security.AccountName> accountNames)
    {
        // The service is resolved once and shared by every account's call, so func must not assume
        // a fresh instance per account.
        var dataApi = prilanixApiClient.AsService<IDataPrilanixApi9>();
        // Results are concatenated in the order of accountNames; an empty sequence yields an empty
        // list, and duplicate names run func again and repeat their entries.
        return accountNames.SelectMany(accountName => func(dataApi, accountName)).List();
    }

    /// <summary>
    /// Invokes
    /// </summary>
    /// <param name="prilanixApiClient">The prilanix API client.</param>
    /// <param name="func">The function.</param>
    /// <param name="accountName">Name of the account.</param>
    /// <returns></returns>
    public static IReadOnlyList<Log.Log9Entry> InvokeDataApi(this Client.Unified.PrilanixApi9Client prilanixApiClient, Func<IDataPrilanixApi9, Core.Objects.Security.AccountName, IReadOnlyList<Log.Log9Entry>> func, Core.Objects.Security.AccountName accountName)
        => prilanixApiClient.InvokeApi(func, accountName);

    /// <summary>
    /// Invokes the API for multiple accounts.
    /// </summary>
    /// <typeparam name="TApi">The type of the api.</typeparam>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="prilanixApiClient">The prilanix API client.</param>
    /// <param name="func">The function.</param>
    /// <param name="accountNames">The account names.</param>
    /// <returns></returns>
    private static IReadOnlyList<TResult> InvokeApi<TApi, TResult>(this Client.Unified.PrilanixApi9Client prilanixApiClient, Func<TApi, Core.Objects.Security.AccountName, IReadOnlyList<TResult>> func, IEnumerable<Core.Objects.Security.AccountName> accountNames)
        where TApi : class
    {
        // One service instance serves all accounts, resolved before any account is enumerated, so
        // it is resolved even when accountNames is empty.
        var dataApi = prilanixApiClient.AsService<TApi>();
        // List forces evaluation here, so every func call runs before returning rather than lazily
        // when the caller iterates.
        return accountNames.Select(accountName => func(dataApi, accountName)).SelectMany(i => i).List();
    }

    /// <summary>
    /// Invokes the API for a single account.
    /// </summary>
    /// <typeparam name="TApi">The type of the API.</typeparam>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="prilanixApiClient">The prilanix API client.</param>
    /// <param name="func">The function.</param>
    /// <param name="accountName">The account name.</param>
    /// <returns></returns>
    private static IReadOnlyList<TResult> InvokeApi<TApi, TResult>(this Client.Unified.PrilanixApi9Client prilanixApiClient, Func<TApi, Core.Objects.Security.AccountName, IReadOnlyList<TResult>> func, Core.Objects.Security.AccountName accountName)
        where TApi : class
        => func(prilanixApiClient.AsService<TApi>(), accountName);
}

using System.Collections.Immutable;
using GalrozaOne.Core.Objects.Security;

namespace GalrozaOne.Server.Cache;

/// <summary>
/// Administration data of accounts, asked once from the server: a request for an account gives the items of the
/// account and its relatives, each kept under its own account.
/// </summary>
/// <typeparam name="TItem">The type of the item.</typeparam>
public class AdministrationCache<TItem> where TItem : class
{
    private readonly Func<AccountName, ImmutableArray<TItem>> _load;
    private readonly Func<TItem, AccountName> _getAccountName;
    private readonly Dictionary<AccountName, TItem?> _items = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="AdministrationCache{TItem}"/> class.
    /// </summary>
    /// <param name="load">Asks the server for the items of an account (and its relatives).</param>
    /// <param name="getAccountName">Gives the account of an item.</param>
    public AdministrationCache(Func<AccountName, ImmutableArray<TItem>> load, Func<TItem, AccountName> getAccountName)
    {
        _load = load;
        _getAccountName = getAccountName;
    }

    /// <summary>
    /// Gets the item of an account (null when the server has none).
    /// </summary>
    public TItem? this[AccountName accountName]
    {
        get
        {
            lock (_items)
            {
                if (_items.TryGetValue(accountName, out var item))
                    return item;
                var items = _load(accountName);
                if (!items.IsDefault)
                    foreach (var loaded in items)
                        _items[_getAccountName(loaded)] = loaded;
                // an account the server gave nothing for is not asked again
                _items.TryAdd(accountName, null);
                return _items[accountName];
            }
        }
    }
}

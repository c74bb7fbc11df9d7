/*
 * Adapts the abstract cache to caller-supplied delegates: each override forwards its arguments
 * unchanged to the matching function passed to the constructor, while the size limit and optional
 * file system go straight to the base class.
 */
using System;
using System.Collections.Generic;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Core.Cache;

/// <summary>
/// A <see cref="DataCache{TData,TOwner}"/> that does everything with lambdas
/// </summary>
/// <typeparam name="TData">Cached data type</typeparam>
/// <typeparam name="TOwner">Owner type</typeparam>
/// <seealso cref="DataCache{TData,TOwner}" />
public class LambdaDataCache<TData, TOwner> : DataCache<TData, TOwner> where TData : class
{
    /// <summary>
    /// Takes the owner and the from/to bounds; the array it returns is passed back as the
    /// enumerable the override declares.
    /// </summary>
    private readonly Func<TOwner, DateTimeOffset, DateTimeOffset, TData[]> _loadFromData;
    private readonly Func<TData, DateTimeOffset> _getDate;
    private readonly Func<TOwner, EntryPath> _getOwnerPath;

    /// <summary>
    /// The delegates are stored without null checks, so a null one fails only when its override is
    /// first invoked.
    /// </summary>
    public LambdaDataCache(Func<TOwner, DateTimeOffset, DateTimeOffset, TData[]> loadFromData, Func<TData, DateTimeOffset> getDate, Func<TOwner, EntryPath> getOwnerPath, int maximumSize, IFileSystem9? fileSystem = null)
        : base(maximumSize, fileSystem)
    {
        _loadFromData = loadFromData;
        _getDate = getDate;
        _getOwnerPath = getOwnerPath;
    }

    protected override IEnumerable<TData> LoadFromData(TOwner ownerAccount, DateTimeOffset from, DateTimeOffset to)
    {
        return _loadFromData.Invoke(ownerAccount, from, to);
    }

    protected override DateTimeOffset GetDate(TData data)
    {
        return _getDate(data);
    }

    protected override EntryPath GetOwnerPath(TOwner owner)
    {
        return _getOwnerPath(owner);
    }
}

using System;
using GalrozaOne.IO.FS9.Component;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// Component system built from component source types; raises <see cref="LoadedSource"/> for each
/// component source it loads, so its owner can set up the source before use.
/// </summary>
public abstract class TypeComponentSystem9 : IComponentSystem9
{
    /// <summary>
    /// Occurs when a component source was loaded.
    /// </summary>
    public event EventHandler<ComponentSourceEventArgs>? LoadedSource;

    /// <summary>
    /// Raises <see cref="LoadedSource"/> for a newly loaded component source.
    /// </summary>
    protected virtual void OnLoadedSource(IComponentSource componentSource)
        => LoadedSource?.Invoke(this, new ComponentSourceEventArgs(componentSource));

    public abstract IEnumerable<string> SupportedProtocols { get; }
    public abstract IEnumerable<string> SnapshotSupportedProtocols { get; }
    public abstract void CheckConnection(AnyPath path, ConnectionCheckType checkType);
    public abstract EntryPath TryParse(AnyPath path, bool prefetchEntry = false, Transactions.TransactionSource? transactionSource = null, Security.IdentitySource? identitySource = null);
    public abstract IEnumerable<EntryPath> GetChildren(AnyPath path, EntryAccess access = EntryAccess.Read,
        Transactions.TransactionSource? transactionSource = null, Security.IdentitySource? identitySource = null);
    public abstract System.Collections.Immutable.ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path, EntryAccess access = EntryAccess.Read,
        Transactions.TransactionSource? transactionSource = null, Security.IdentitySource? identitySource = null);
    public abstract void Dispose();
}

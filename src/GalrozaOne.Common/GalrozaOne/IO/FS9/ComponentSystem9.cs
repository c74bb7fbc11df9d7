using System.Collections.Immutable;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// Base of the component systems (and so of every <see cref="FileSystem9{TEntry}"/>): parses paths to
/// entries of type <typeparamref name="TEntry"/>, lists children and versions, and offers the services
/// it implements.
/// </summary>
/// <typeparam name="TEntry">Entry type</typeparam>
public abstract class ComponentSystem9<TEntry> : IComponentSystem9, IAutoDisposable, IServiceProvider where TEntry : EntryPath
{
    /// <summary>
    /// The protocols this system handles; null when it is registered by other means (a nested system).
    /// </summary>
    public abstract IEnumerable<string>? SupportedProtocols { get; }

    /// <summary>
    /// The protocols this system can snapshot; none by default.
    /// </summary>
    public virtual IEnumerable<string> SnapshotSupportedProtocols => Array.Empty<string>();

    /// <summary>
    /// Checks the connection to the path; a local system has nothing to check.
    /// </summary>
    public virtual void CheckConnection(AnyPath path, ConnectionCheckType checkType)
    {
    }

    /// <summary>
    /// Parses the path: an entry path is taken as it is, an URI through <see cref="EntryPath.FromUri"/>,
    /// a literal through <see cref="TryParsePath"/>. With <paramref name="prefetchEntry"/>, the entry is
    /// read ahead by <see cref="TryPrefetchEntry"/>.
    /// </summary>
    /// <returns>The entry path, or null when the path can't be parsed</returns>
    public virtual EntryPath TryParse(AnyPath path, bool prefetchEntry = false, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var entryPath = path.EntryPath;
        if (entryPath is null && path.Uri != null)
            entryPath = EntryPath.FromUri(path.Uri);
        if (entryPath is null && path.LiteralPath != null)
            entryPath = TryParsePath(path.LiteralPath);
        if (entryPath is null || !prefetchEntry)
            return entryPath;
        return TryPrefetchEntry(entryPath, transactionSource, identitySource) ?? entryPath;
    }

    /// <summary>
    /// Parses a literal path (an URI by default).
    /// </summary>
    protected virtual EntryPath? TryParsePath(string? literal) => EntryPath.TryFromUri(literal);

    /// <summary>
    /// Reads the entry ahead, so that its information comes with the path; the path as it is by default.
    /// </summary>
    protected virtual EntryPath? TryPrefetchEntry(EntryPath entryPath, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => entryPath;

    public abstract IEnumerable<EntryPath> GetChildren(AnyPath path, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

    public abstract ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

    /// <summary>
    /// This system, when it implements the service.
    /// </summary>
    public virtual object? GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;

    /// <summary>
    /// Releases the resources; nothing by default.
    /// </summary>
    protected virtual void LightDispose(bool disposing)
    {
    }

    void IAutoDisposable.LightDispose(bool disposing) => LightDispose(disposing);

    public void Dispose() => GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);
}

/*
 * Provides service lookup, version events and cache refresh on top of the cached file system.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using GalrozaOne.IO.FS9.Security;

namespace GalrozaOne.IO.FS9.Cache;

partial class LightCacheFileSystem
{
    /// <inheritdoc />
    object? IServiceProvider.GetService(Type service) =>
        service.IsInstanceOfType(this) ? this : GalrozaOne.Reflection.ServiceProviderUtility.AsService(_innerFileSystem, service);

    /// <inheritdoc />
    [SuppressMessage("ReSharper", "ConvertIfStatementToNullCoalescingExpression")]
    public ImmutableArray<EntryVersionEvent>? GetLatestVersionEvent(AnyPath path, EntryAccess access = EntryAccess.Read, GalrozaOne.IO.FS9.Transactions.TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // Null versions give null; otherwise only the EntryVersionEvent items are kept.
        var allVersions = GetVersions(path, access, transactionSource, identitySource);
        if (allVersions == null)
            return null;
        return allVersions.Value.OfType<EntryVersionEvent>().ToImmutableArray();
    }

    /// <inheritdoc />
    public void RefreshCache(AnyPath directoryPath)
    {
        var entryPath = ForceTryParse(directoryPath, false, null, null);
        // Clearing starts at the parent, so the parent's cached child list is dropped along with
        // the rest; a root path clears from itself.
        ClearCacheForEntry(entryPath.GetParent() ?? entryPath, true);
    }

    /// <inheritdoc />
    public void SetCacheContext(string? contextID)
    {
        // nothing to do here
    }
}

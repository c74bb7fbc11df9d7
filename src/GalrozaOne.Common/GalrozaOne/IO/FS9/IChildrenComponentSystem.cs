namespace GalrozaOne.IO.FS9;

using System.Collections.Immutable;
using Security;
using Transactions;

/// <summary>
/// Provides easy access to versions
/// </summary>
/// <remarks>
/// As long as a component system has lines, it can implement this interface. It is the preffered way to get children with versions.
/// </remarks>
public interface IChildrenComponentSystem
{
    /// <summary>
    /// Gets specified children and their versions
    /// </summary>
    /// <remarks>As this code is a kind of cache, it speeds up lots of processes</remarks>
    /// <exception cref="DirectoryNotFoundException"></exception>
    /// <exception cref="IOException"></exception>
    IEnumerable<(EntryPath EntryPath, ImmutableArray<EntryVersionInformation> Versions)> GetChildrenAndVersions(AnyPath path, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);
}

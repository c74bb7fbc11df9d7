using System.Collections.Immutable;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// A null result is distinct from an empty array, so callers must test for null before reading the
/// array. Access defaults to Read, and both sources default to null when they are omitted.
/// </summary>
public interface IVersionFileSystem9
{
    /// <summary>
    ///     Gets the latest version event, starting from the bottom
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="access">The FS9 access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>Affective version events</returns>
    ImmutableArray<EntryVersionEvent>? GetLatestVersionEvent(AnyPath path,
        EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null);
}

namespace GalrozaOne.IO.FS9;

using System.Collections.Immutable;
using Security;
using Transactions;

/// <summary>
/// Elementary component in a filesystem (be it archive or real filesystem)
/// </summary>
/// <seealso cref="IFileSystem9" />
public interface IComponentSystem9 : IDisposable
{
    /// <summary>
    /// Gets the supported protocols.
    /// </summary>
    /// <value>
    /// The supported protocols.
    /// </value>
    IEnumerable<string> SupportedProtocols { get; }

    /// <summary>
    /// Gets the supported protocols, only if it supports snapshots.
    /// </summary>
    /// <value>
    /// The supported protocols.
    /// </value>
    IEnumerable<string> SnapshotSupportedProtocols { get; }

    /// <summary>
    /// Checks whether connection is still alive
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="checkType">Type of the check.</param>
    /// <exception cref="IOException">If connection is lost</exception>
    void CheckConnection(AnyPath path, ConnectionCheckType checkType);
    /// <summary>
    /// Tries the parse.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    EntryPath TryParse(AnyPath path, bool prefetchEntry = false, TransactionSource? transactionSource = null, IdentitySource? identitySource = null);
    /// <summary>
    /// Gets the children.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    /// <exception cref="DirectoryNotFoundException"></exception>
    /// <exception cref="IOException"></exception>
    IEnumerable<EntryPath> GetChildren(AnyPath path, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

    /// <summary>
    /// Gets the versions.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);
}

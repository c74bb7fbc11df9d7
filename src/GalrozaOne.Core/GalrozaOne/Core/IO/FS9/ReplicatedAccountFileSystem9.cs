using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Wrapper;

namespace GalrozaOne.Core.IO.FS9;

/// <summary>
/// An account's file system served by several server nodes (the local one, in process, and remote mirrors).
/// Requests go to the primary node: the local one when there is one, else the first remote node; the servers keep
/// their mirrors in step among themselves.
/// </summary>
public class ReplicatedAccountFileSystem9 : WrapperFileSystem9
{
    private readonly string _wrapperEntryGroup;

    /// <summary>
    /// The nodes and their file systems, primary first.
    /// </summary>
    public ImmutableArray<KeyValuePair<ServerNode, IFileSystem9>> Nodes { get; }

    /// <summary>
    /// Whether the mirrors are assumed to hold the same data as the primary node.
    /// </summary>
    public bool AssumeMirrorsAreSynchronized { get; }

    public ReplicatedAccountFileSystem9(KeyValuePair<ServerNode, IFileSystem9>? local,
        IEnumerable<KeyValuePair<ServerNode, IFileSystem9>> remotes, bool assumeMirrorsAreSynchronized)
        : this(BuildNodes(local, remotes), assumeMirrorsAreSynchronized)
    {
    }

    private ReplicatedAccountFileSystem9(ImmutableArray<KeyValuePair<ServerNode, IFileSystem9>> nodes, bool assumeMirrorsAreSynchronized)
        : base(nodes[0].Value)
    {
        Nodes = nodes;
        AssumeMirrorsAreSynchronized = assumeMirrorsAreSynchronized;
        _wrapperEntryGroup = GetType().AssemblyQualifiedName + string.Join(",", nodes.Select(n => n.Key.ToString()));
    }

    private static ImmutableArray<KeyValuePair<ServerNode, IFileSystem9>> BuildNodes(KeyValuePair<ServerNode, IFileSystem9>? local,
        IEnumerable<KeyValuePair<ServerNode, IFileSystem9>> remotes)
    {
        var nodes = (local is { } l ? new[] { l } : Array.Empty<KeyValuePair<ServerNode, IFileSystem9>>()).Concat(remotes).ToImmutableArray();
        if (nodes.IsEmpty)
            throw new FileSystem9ConnectionException("No server node to connect to");
        return nodes;
    }

    /// <inheritdoc />
    public override string WrapperEntryGroup => _wrapperEntryGroup;

    /// <inheritdoc />
    protected override EntryPath Unwrap(EntryPath entryPath, TransactionSource transactionSource, IdentitySource identitySource)
        => entryPath;

    /// <inheritdoc />
    protected override EntryPath Wrap(EntryPath innerEntryPath)
        => innerEntryPath;
}

/*
 * Holds an immutable, ordered list of server nodes that serializes as a data contract and compares
 * by content. The constructor fixes the order once: highest Affinity first. Inside each Affinity
 * group the nodes are sorted by host name and passed through EnumerateAt with a machine hash.
 * Equality, hashing, enumeration and indexing all work on that stored order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using GalrozaOne.Information;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Objects.Network
{
    /// <summary>
    /// Multiple NodeServer entities
    /// </summary>
    [DataContract(Name = @"ServerNodes")]
    [DebuggerDisplay("{DebugLiteral}")]
    public sealed class ServerNodes : IEquatable<ServerNodes>, IReadOnlyList<ServerNode>
    {
        public ServerNodes(IEnumerable<ServerNode> nodes)
        {
            // ToArray builds a fresh array, and AsImmutableArray wraps it without copying. No
            // other reference to that array exists, so it cannot be changed from outside.
            Nodes = ImmutableCollectionsMarshal.AsImmutableArray(nodes.GroupBy(a => a.Affinity).OrderByDescending(a => a.Key).SelectMany(a => a.OrderBy(_ => _.HostName).EnumerateAt(OSInformation.GetMachineHash(int.MaxValue))).ToArray());
        }

        /// <summary>
        /// Gets the nodes.
        /// </summary>
        /// <value>
        /// The nodes.
        /// </value>
        [DataMember(Name = "Nodes")]
        public ImmutableArray<ServerNode> Nodes { get; init; }

        /// <summary>
        /// Gets the debug literal.
        /// </summary>
        /// <value>
        /// The debug literal.
        /// </value>
        private string DebugLiteral => string.Join(", ", Nodes.Select(_ => _.ToString()));

        #region Count and indexed accessor
        public int Count => Nodes.Length;

        public ServerNode this[int index] => Nodes[index];
        #endregion

        public static ServerNodes FromServers(IEnumerable<Uri> servers) =>
            servers == null ? null : new ServerNodes(servers.Select(a => ServerNode.FromServerName(a.GetHostPort())));

        #region IEnumerable<ServerNode> interface
        public IEnumerator<ServerNode> GetEnumerator() => ((IEnumerable<ServerNode>)Nodes).GetEnumerator();
        #endregion

        #region Conversion operators
        /// <summary>
        /// Returns a new array copy, so callers cannot alter Nodes. A null instance converts to
        /// null.
        /// </summary>
        public static implicit operator ServerNode[](ServerNodes serverNodes) => serverNodes?.Nodes.ToArray();
        #endregion

        #region equatable interface
        public bool Equals(ServerNodes other)
        {
            if (other == null) return false;
            // The comparison is order-sensitive and uses ServerNode's own equality, so two
            // instances holding the same nodes in a different stored order are unequal.
            return Nodes.SequenceEqual(other.Nodes);
        }

        public override bool Equals(object obj) => Equals(obj as ServerNodes);
        #endregion

        #region GetHashCode and ToString
        /// <summary>
        /// Folds element hashes in sequence from a seed of 0, so an empty list hashes to 0. Element
        /// order affects the result, which matches the order-sensitive Equals.
        /// </summary>
        public override int GetHashCode() => Nodes.Aggregate(0, (a, b) => a.RotateLeft(1) ^ b.GetHashCode());
        public override string ToString() => DebugLiteral;
        #endregion
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

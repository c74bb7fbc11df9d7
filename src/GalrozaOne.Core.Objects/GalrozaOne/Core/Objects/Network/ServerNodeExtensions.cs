/*
 * Picks sync-master server nodes and compares node sets. GetSyncMasters prefers nodes whose
 * Affinity ends in the digit 9. If there are none, it falls back to GetHighestPriorityNodes, which
 * returns every node that shares the largest Affinity. NodesEqual compares two node sets
 * regardless of their input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Log;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Objects.Network
{
    public static class ServerNodeExtensions
    {
        /// <summary>
        /// Tests the last decimal digit: an Affinity of 9 or 19 qualifies and 18 does not. A
        /// negative value such as -9 also fails, because C# % keeps the sign and yields -9.
        /// </summary>
        public static bool IsSyncMaster(this ServerNode serverNode) => serverNode.Affinity % 10 == 9;

        public static IEnumerable<ServerNode> GetSyncMasters(this IEnumerable<ServerNode> serverNodes)
        {
            // Read is applied first because the sequence is then enumerated more than once, by Any
            // and by the fallback.
            serverNodes = serverNodes.Read();

            // Look for "native" sync master
            var syncMasterNodes = serverNodes.WhereSyncMaster().Read();
            if (syncMasterNodes.Any())
                return syncMasterNodes;

            // Reached only when no node qualifies. With affinities 3, 5 and 5, both nodes with 5
            // are returned.
            return GetHighestPriorityNodes(serverNodes).Where(_ => _ != null);
        }

        private static IEnumerable<ServerNode> WhereSyncMaster(this IEnumerable<ServerNode> serverNodes) => serverNodes.Where(IsSyncMaster);

        public static IEnumerable<ServerNode> GetHighestPriorityNodes(this IEnumerable<ServerNode> serverNodes)
        {
            serverNodes = serverNodes.Read();
            // An empty list is logged and yields an empty set.
            if (!serverNodes.Any())
            {
                Log9.WriteError("Found no node for account");
                return Enumerable.Empty<ServerNode>();
            }

            // Groups by Affinity and keeps only the group with the largest key, so all nodes tied
            // at the top come back together.
            return serverNodes.GroupBy(p => p.Affinity).Read().OrderByDescending(p => p.Key).First();
        }

        public static bool NodesEqual(this IEnumerable<ServerNode> firstNodes, IEnumerable<ServerNode> secondNodes)
        {
            if (firstNodes == null)
                return secondNodes == null;
            if (secondNodes == null)
                return false;
            var hashEqualityComparer = LambdaEqualityComparer<ServerNode>.Create(
                (a, b) =>
                {
                    if (!a.HostName.NoCaseEquals(b.HostName))
                        return false;
                    return a.Affinity == b.Affinity;
                },
                _ => _.GetHashCode());
            // Both sides are sorted by host name, so input order does not matter. Sequence lengths
            // must still match, so a node duplicated on one side makes the result false.
            return firstNodes.OrderBy(_ => _.HostName).SequenceEqual(secondNodes.OrderBy(_ => _.HostName), hashEqualityComparer);
        }
    }
}

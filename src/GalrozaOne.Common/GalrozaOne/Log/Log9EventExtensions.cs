using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace GalrozaOne.Log
{
    /// <summary>
    /// Extensions for <see cref="Log9Event"/>
    /// </summary>
    public static partial class Log9EventExtensions
    {
        /// <summary>
        /// Gets the common ancestors.
        /// </summary>
        /// <param name="events">The events.</param>
        /// <param name="minimumDepth">The minimum depth.</param>
        /// <returns></returns>
        public static IEnumerable<Log9Event> GetCommonAncestors(this IEnumerable<Log9Event> events, int minimumDepth = 2)
        {
            // The root node has an empty path, so each event is stored under a chain of child
            // nodes keyed by its ID parts in order.
            var tree = new EventTreeNode();
            foreach (var e in events)
                tree.Add(e);

            // Events whose IDs are equal land on the same node, and the last one added replaces
            // the earlier ones.
            return tree.Collect(minimumDepth).Read();
        }

        /// <summary>
        /// Gets self and ancestors of the specified log9event ID. ⚠️<paramref name="minimumLength"/> is mandatory!
        /// </summary>
        /// <param name="log9EventID">The log9event ID.</param>
        /// <param name="minimumLength">The minimum length; <c>0</c> will never stop.</param>
        /// <returns></returns>
        public static IEnumerable<Log9EventID> GetSelfAndAncestors(this Log9EventID log9EventID, int minimumLength)
        {
            var current = log9EventID;
            // The minimum length bounds the walk; with 0 the empty ID is also yielded, and only
            // then does GetParent return null.
            while (current != null && current.Count >= minimumLength)
            {
                // Every yielded ID shares the same underlying list and differs only in its count,
                // so "1.2.3" with a minimum of 2 yields "1.2.3" and then "1.2".
                yield return current;
                current = current.GetParent();
            }
        }

        /// <summary>
        /// Determines whether this instance is same or ancestor of the specified testedchild.
        /// </summary>
        /// <param name="testedAncestor">The testedancestor.</param>
        /// <param name="testedChild">The testedchild.</param>
        /// <returns>
        ///   <c>true</c> if the specified testedAncestor is same or ancestor of the specified testedChild.
        /// </returns>
        public static bool IsSameOrAncestorOf(this Log9EventID testedAncestor, Log9EventID testedChild)
        {
            // An ancestor can never have more parts than its descendant; this check also keeps the
            // indexer within range for the loop below.
            if (testedAncestor.Count > testedChild.Count)
                return false;
            // Only the ancestor's parts are compared, so "1.2" is an ancestor of "1.2.7", and an
            // ID with zero parts is an ancestor of every ID.
            for (var i = testedAncestor.Count - 1; i >= 0; i--)
                if (testedAncestor[i] != testedChild[i])
                    return false;
            return true;
        }

        /// <summary>
        /// Determines whether [is same or descendant of] [the specified tested ancestor].
        /// </summary>
        /// <param name="testedChild"></param>
        /// <param name="testedAncestor">The testedancestor.</param>
        public static bool IsSameOrDescendantOf(this Log9EventID testedChild, Log9EventID testedAncestor)
            => testedAncestor.IsSameOrAncestorOf(testedChild);

        /// <summary>
        /// Determines whether [is same or descendant of] [the specified tested ancestors].
        /// </summary>
        /// <param name="testedChild"></param>
        /// <param name="testedAncestors">The testedancestors.</param>
        public static bool IsSameOrDescendantOf(this Log9EventID testedChild, IEnumerable<Log9EventID> testedAncestors)
            => testedAncestors.Any(a => a.IsSameOrAncestorOf(testedChild));

        /// <summary>
        /// Adds an alias to a log9 event.
        /// <para>
        /// The alias is external, in the sense that it will at first not exist in the string tree, just in the original event definition.
        /// </para>
        /// <para>
        /// ⚠️ This is normally and internal extension, used by API. Only use this if this is exactly what you need.
        /// </para>
        /// </summary>
        /// <param name="log9Event">The log9 event.</param>
        /// <param name="alias">The alias.</param>
        /// <param name="target">The target is the name of the string set in which the <paramref name="alias" /> will be defined.
        /// By default, <c><see cref="Log9.DefaultStringTarget"/>:<see cref="Log9EventID.LiteralID"/>/<see cref="Log9EventID.LiteralID"/></c>.
        /// <para>
        /// Even if <paramref name="alias" /> is not defined when you call this function, the default tree strings will define it. Just take care not to use any text in <paramref name="target" /> using a magic character (#,$,%).</para>
        /// </param>
        public static TLog9Event WithExternalAlias<TLog9Event>(this TLog9Event log9Event, string alias, string? target = null) where TLog9Event : Log9Event
        {
            log9Event.AddAlias(alias, target);
            return log9Event;
        }

        /// <summary>
        /// Tree of events, indexed by their ID parts.
        /// </summary>
        private sealed partial class EventTreeNode
        {
            private readonly IEnumerable<int> _path;
            private Log9Event? _event;
            private readonly Dictionary<int, EventTreeNode> _children = new Dictionary<int, EventTreeNode>();

            public EventTreeNode() : this(Array.Empty<int>())
            {
            }

            private EventTreeNode(IEnumerable<int> path)
            {
                _path = path.ToImmutableArray();
            }

            public void Add(Log9Event log9Event)
            {
                // The root path is empty, so the full ID is used as the relative path from the
                // root.
                Add(_path, log9Event.ID, log9Event);
            }

            private void Add(IEnumerable<int> parentPath, IEnumerable<int> relativeID, Log9Event log9Event)
            {
                // Each recursion level drops the first part; an empty remainder means this node is
                // the one that matches the event's ID.
                var id = relativeID.ToImmutableArray();
                if (id.Length == 0)
                {
                    _event = log9Event;
                    return;
                }

                // The child's path is the absolute ID prefix, which later allows a temporary event
                // to be built for a node that has no event of its own.
                var childPath = parentPath.ConcatSingle(id[0]).ToImmutableArray();
                if (!_children.TryGetValue(id[0], out var child))
                    _children[id[0]] = child = new EventTreeNode(childPath);
                // Recursion depth equals the number of ID parts, one node for each part.
                child.Add(childPath, id.Skip(1), log9Event);
            }

            public IEnumerable<Log9Event> Collect(int minimumDepth) => Collect(minimumDepth, 0);

            private IEnumerable<Log9Event> Collect(int minimumDepth, int depth)
            {
                // Nodes shallower than the minimum depth never become results, even when they hold
                // an event; only their subtrees are searched.
                if (minimumDepth > depth)
                    return CollectChildren(minimumDepth, depth);
                // A leaf is always reached through an Add that ended there, so it always holds an
                // event.
                if (_children.Count == 0)
                    return _event!.ToReadOnlySingleton();
                // A chain with one child and no event is passed through, so the result is the
                // deepest point where events branch apart or where an event sits.
                if (_children.Count == 1 && _event is null)
                    return CollectChildren(minimumDepth, depth);
                // A branching node without an event of its own is reported as a temporary event
                // built from its path.
                return (_event ?? Log9Event.CreateTemporary(_path)).ToSingleton();
            }

            private IEnumerable<Log9Event> CollectChildren(int minimumDepth, int depth)
                => _children.Values.SelectMany(c => c.Collect(minimumDepth, depth + 1));
        }
    }
}

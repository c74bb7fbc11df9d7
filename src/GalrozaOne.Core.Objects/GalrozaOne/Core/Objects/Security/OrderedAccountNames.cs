using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GalrozaOne.Utility;
using GalrozaOne.Exceptions;

namespace GalrozaOne.Core.Objects.Security
{

    /// <summary>
    /// Ordered (using topoist) collection of account names, using relations
    /// </summary>
    /// <seealso cref="System.Collections.Generic.IEnumerable&lt;GalrozaOne.Core.Objects.Security.AccountName&gt;" />
    public partial class OrderedAccountNames : IEnumerable<AccountName>
    {
        private readonly Node RootNode;
        private readonly IDictionary<AccountName, Node> nodesByName;

        /// <summary>
        /// Initializes the <see cref="OrderedAccountNames"/> class.
        /// </summary>
        /// <param name="rootNode">The root node.</param>
        protected OrderedAccountNames(Node rootNode)
        {
            RootNode = rootNode;
            nodesByName = new Dictionary<AccountName, Node>();
            // The root is registered under its own name so that lookups and GetInsertionNode can
            // resolve it like any other entry.
            nodesByName[RootNode.AccountName] = RootNode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OrderedAccountNames"/> class, under the anonymous root.
        /// </summary>
        protected OrderedAccountNames()
            : this(new Node(AccountName.Anonymous(), null!, true))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OrderedAccountNames"/> class.
        /// </summary>
        /// <param name="accountNames">The account names.</param>
        public OrderedAccountNames(IEnumerable<AccountName> accountNames)
            : this()
        {
            AddRange(accountNames);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<AccountName> GetEnumerator()
        {
            // Order follows the tree walk in Node.Get: the root itself is skipped, then
            // descendants come parent first, and virtual placeholders are left out.
            return GetNodes().Select(n => n.AccountName).GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Adds the specified account name.
        /// </summary>
        /// <param name="accountName">Name of the account.</param>
        public void Add(AccountName accountName)
        {
            Add(accountName, false);
        }

        /// <summary>
        /// Adds the specified account name.
        /// </summary>
        /// <param name="accountName">Name of the account.</param>
        /// <param name="isVirtual">if set to <c>true</c> [is virtual].</param>
        public void Add(AccountName accountName, bool isVirtual)
        {
            AccountName impersonated;
            Node existingNode;
            // When the name is already known, nothing new is inserted. An existing placeholder is
            // only promoted to real.
            if (!CanAdd(accountName, out impersonated, out existingNode)) return;
            // get insertion point
            var insertionNode = GetInsertionNode(accountName)
                .TryInsert(impersonated, impersonated.GetHierarchyDepth(), isVirtual);
            // If no node accepted the account, insertionNode is null and this call throws.
            Add(impersonated, insertionNode);
        }

        /// <summary>
        /// Adds the specified impersonated.
        /// </summary>
        /// <param name="impersonated">The impersonated.</param>
        /// <param name="newNode">The new node.</param>
        /// <exception cref="GalrozaOne.Exceptions.MisconceptionException">E0108</exception>
        protected void Add(AccountName impersonated, Node newNode)
        {
            // sanity, as we already tested dictionary
            if (newNode == null) throw new MisconceptionException((ExceptionCode)"E0108");
            // Keyed by the impersonated form, so a server name and its impersonable form share one
            // entry.
            nodesByName[impersonated] = newNode;
        }
        /// <summary>
        /// Determines whether this instance can add the specified account.
        /// </summary>
        /// <param name="accountName">Name of the account.</param>
        /// <param name="impersonated">The impersonated.</param>
        /// <param name="existingNode">The existing node.</param>
        /// <returns>
        /// <c>true</c> if this instance can add the specified account; otherwise, <c>false</c>.
        /// </returns>
        protected bool CanAdd(AccountName accountName, out AccountName impersonated, out Node existingNode)
        {
            // Server accounts are stored under their impersonable form. Every other account type
            // is stored as given.
            impersonated = accountName.Type == AccountType.Server ? accountName.AsImpersonableOrSelfAccountName() : accountName;
            // A second Add for the same key never creates a second node.
            if (nodesByName.TryGetValue(impersonated, out existingNode))
            {
                // there's already a node for it, and it is a virtual node that we can set to real
                if (!existingNode.IsVirtual)
                    existingNode = null;
                else
                    existingNode.IsVirtual = false;
                // Returns false in both branches because the node already sits in the tree and
                // needs no insertion.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the insertion node.
        /// </summary>
        /// <param name="accountName">Name of the account.</param>
        /// <returns></returns>
        protected Node GetInsertionNode(AccountName accountName)
        {
            // The first ancestor, in the order GetAncestors yields them, that already has a node
            // becomes the starting point. Insertion then descends from there.
            foreach (var ancestor in accountName.GetAncestors())
            {
                // got it, insert into it
                if (nodesByName.TryGetValue(ancestor, out var node))
                    return node;
            }
            // With no known ancestor, insertion starts at the root, which accepts any non-delegate
            // account.
            return RootNode;
        }

        /// <summary>
        /// Determines whether this instance contains account name.
        /// </summary>
        /// <param name="accountName">Name of the account.</param>
        /// <returns>
        ///   <c>true</c> if the specified account name contains account name; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(AccountName accountName)
        {
            return nodesByName.ContainsKey(accountName.Type == AccountType.Server ? accountName.AsImpersonableOrSelfAccountName() : accountName);
        }


        /// <summary>
        /// Adds the specified account names.
        /// </summary>
        /// <param name="accountNames">The account names.</param>
        public void AddRange(IEnumerable<AccountName> accountNames)
        {
            foreach (var accountName in accountNames)
                Add(accountName);
        }

        /// <summary>
        /// Gets the nodes.
        /// </summary>
        /// <returns></returns>
        protected IEnumerable<Node> GetNodes()
        {
            // Starting from the root, Ancestors yields nothing because the root has no parent.
            // Self is dropped because the root is excluded, so this lists every real node below
            // the root.
            return RootNode.Get(RequestedAccountRelation.Ancestors | RequestedAccountRelation.Self | RequestedAccountRelation.Descendants, null);
        }

        /// <summary>
        /// Gets the nodes.
        /// </summary>
        /// <param name="accountName">Name of the account.</param>
        /// <param name="requestedAccountRelation">The requested account relation.</param>
        /// <param name="depth">The depth.</param>
        /// <returns></returns>
        protected IEnumerable<Node> GetNodes(AccountName accountName, RequestedAccountRelation requestedAccountRelation, int? depth = default)
        {
            // Lookup always uses the impersonable form, matching how server names are keyed in
            // CanAdd.
            if (nodesByName.TryGetValue(accountName.AsImpersonableOrSelfAccountName(), out var node))
                return node.Get(requestedAccountRelation, depth);
            // insert as a virtual node
            Add(accountName, true);
            // The retry finds the node just added, so the recursion goes one level deep. If the
            // insertion fails, Add throws instead of looping.
            return GetNodes(accountName, requestedAccountRelation, depth);
        }

        /// <summary>
        /// Gets the specified account name.
        /// </summary>
        /// <param name="accountName">Name of the account.</param>
        /// <param name="requestedAccountRelation">The requested account relation.</param>
        /// <param name="depth">The depth.</param>
        /// <returns></returns>
        public IEnumerable<AccountName> Get(AccountName accountName, RequestedAccountRelation requestedAccountRelation, int? depth = default)
        {
            return GetNodes(accountName, requestedAccountRelation, depth).Select(n => n.AccountName);
        }

        /// <summary>
        /// Gets the topmost ancestors.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<AccountName> GetTopmostAncestors()
        {
            return RootNode.GetTopmostAncestors().Select(n => n.AccountName);
        }

        /// <summary>
        /// Node
        /// </summary>
        [DebuggerDisplay("{AccountName}")]
        protected internal class Node
        {
            public readonly AccountName AccountName;
            public readonly int HierarchyDepth;
            public bool IsVirtual;
            private Node Parent;
            protected readonly List<Node> Children;

            public Node(AccountName accountName, Node parent, bool isVirtual)
            {
                Children = new List<Node>();
                AccountName = accountName;
                HierarchyDepth = AccountName.GetHierarchyDepth();
                Parent = parent;
                IsVirtual = isVirtual;
            }

            private bool IsRootNode()
            {
                return IsRootAccount(AccountName);
            }

            /// <summary>
            /// Determines whether [is root account] [the specified account name].
            /// </summary>
            /// <param name="accountName">Name of the account.</param>
            /// <returns>
            ///   <c>true</c> if [is root account] [the specified account name]; otherwise, <c>false</c>.
            /// </returns>
            public static bool IsRootAccount(AccountName accountName)
            {
                // A null name or an empty qualified name both count as the root account.
                if (accountName is null) return true;
                return accountName.QualifiedName.IsNullOrEmpty();
            }

            public IEnumerable<Node> GetAncestors(int depth, bool includeDelegates)
            {
                return GetAncestorNodes(depth).SelectMany(a => a.GetSelfNodes(includeDelegates));
            }

            private IEnumerable<Node> GetAncestorNodes(int depth)
            {
                var parent = this;
                // Depth counts parent levels. For example, depth 2 yields at most the parent and
                // the grandparent.
                while (depth-- > 0)
                {
                    parent = parent.Parent;
                    // The walk stops at a missing parent or at the root, so the root is never
                    // reported as an ancestor.
                    if (parent?.IsRootNode() ?? true) break;
                    yield return parent;
                }
            }

            public IEnumerable<Node> GetDescendants(int depth, bool includeDelegates)
            {
                // A depth of zero or less ends the recursion. A null depth arrives here as
                // int.MaxValue, which means unbounded.
                if (depth <= 0) return Array.Empty<Node>();
                IEnumerable<Node> children = Children;
                if (!includeDelegates)
                    children = children.Where(n => !n.AccountName.IsDelegate).ToArray();
                // Output lists all direct children first, then each child's subtree in turn. For
                // children A and B, the order is A, B, then A's descendants, then B's.
                return children.Concat(children.SelectMany(n => n.GetDescendants(depth - 1, includeDelegates)));
            }

            private IEnumerable<Node> GetSelfNodes(bool includeDelegates)
            {
                // With delegates requested, "self" widens to every sibling with the same user
                // name, this node included.
                if (includeDelegates)
                    // all siblings (delegates included) sharing our user name
                    return Parent.GetDescendants(1, true).Where(n => n.AccountName.UserName == AccountName.UserName);
                return new[] { this };
            }

            public IEnumerable<Node> Get(RequestedAccountRelation requestedAccountRelation, int? depth)
            {
                // The parts are concatenated lazily in a fixed order: self, then ancestors, then
                // descendants.
                var nodes = Array.Empty<Node>() as IEnumerable<Node>;
                var includeDelegates = requestedAccountRelation.HasAny(RequestedAccountRelation.Delegates);
                if (requestedAccountRelation.HasAny(RequestedAccountRelation.Self))
                    // first test if we are root
                    if (!IsRootNode())
                        nodes = nodes.Concat(GetSelfNodes(includeDelegates));
                if (requestedAccountRelation.HasAny(RequestedAccountRelation.Ancestors))
                    nodes = nodes.Concat(GetAncestors(depth ?? int.MaxValue, includeDelegates));
                if (requestedAccountRelation.HasAny(RequestedAccountRelation.Descendants))
                    nodes = nodes.Concat(GetDescendants(depth ?? int.MaxValue, includeDelegates));
                // Virtual placeholders are still walked through, so real nodes below them are
                // reached, but the placeholders themselves are never returned.
                return nodes.Where(n => !n.IsVirtual);
            }


            /// <summary>
            /// Tries the insert.
            /// </summary>
            /// <param name="accountName">Name of the account.</param>
            /// <param name="accountNameHierarchyDepth">The account name hierarchy depth.</param>
            /// <param name="isVirtual">if set to <c>true</c> [is virtual].</param>
            /// <returns></returns>
            public Node TryInsert(AccountName accountName, int accountNameHierarchyDepth, bool isVirtual)
            {
                // Null means this subtree cannot hold the account. The caller then tries the next
                // sibling or throws.
                if (!CanInsert(accountName, accountNameHierarchyDepth)) return null;
                // try to insert via descendants
                return FindVirtualChildInsertion(accountName, accountNameHierarchyDepth, isVirtual)
                    // finally try to insert ourselves
                    ?? TryInsertSelf(accountName, accountNameHierarchyDepth, isVirtual);
            }

            /// <summary>
            /// Only a non-delegate node with a strictly smaller depth that is a raw ancestor of the
            /// name may receive it.
            /// </summary>
            protected bool CanInsert(AccountName accountName, int accountNameHierarchyDepth)
            {
                // can not add if we are delegate
                if (AccountName.IsDelegate) return false;
                // can not add if we are not ancestor
                if (!IsRawAncestorOfDepth(accountName, accountNameHierarchyDepth)) return false;
                return true;
            }

            private bool IsRawAncestorOfDepth(AccountName accountName, int accountNameHierarchyDepth)
            {
                // can not add if we are delegate
                if (AccountName.IsDelegate) return false;
                // can not add if we are not ancestor
                if (HierarchyDepth < accountNameHierarchyDepth && AccountName.IsRawAncestor(accountName))
                    // insert through all children
                    return true;
                return false;
            }

            private bool IsRawAncestorOfName(AccountName accountName, int accountNameHierarchyDepth)
            {
                // insert through all children
                if (HierarchyDepth <= accountNameHierarchyDepth) return false;
                // The direction is reversed from IsRawAncestorOfDepth: here the new account must
                // be the ancestor of the existing child.
                return accountName.IsRawAncestor(AccountName);
            }

            /// <summary>
            /// Tries the insert self.
            /// </summary>
            /// <param name="accountName">Name of the account.</param>
            /// <param name="accountNameHierarchyDepth">The account name hierarchy depth.</param>
            /// <param name="isVirtual">if set to <c>true</c> [is virtual].</param>
            /// <returns></returns>
            protected Node TryInsertSelf(AccountName accountName, int accountNameHierarchyDepth, bool isVirtual)
            {
                // preliminary test
                if (CanInsertSelf(accountName, accountNameHierarchyDepth)) return null;
                // This point is reached only when no child is an ancestor of the account, so this
                // node is its deepest known ancestor.
                var newNode = new Node(accountName, this, isVirtual);
                return InsertSelf(newNode, accountNameHierarchyDepth);
            }

            /// <summary>
            /// Determines whether [is possible child] [the specified node].
            /// </summary>
            /// <param name="accountName">Name of the account.</param>
            /// <param name="accountNameHierarchyDepth">The account name hierarchy depth.</param>
            /// <returns>
            ///   <c>true</c> if [is possible child] [the specified node]; otherwise, <c>false</c>.
            /// </returns>
            protected bool CanInsertSelf(AccountName accountName, int accountNameHierarchyDepth)
            {
                // check children: is any of them an ancestor of the new account
                return Children.Any(node => node.IsRawAncestorOfDepth(accountName, accountNameHierarchyDepth));
            }

            /// <summary>
            /// Inserts the self.
            /// </summary>
            /// <param name="newNode">The new node.</param>
            /// <param name="accountNameHierarchyDepth">The account name hierarchy depth.</param>
            /// <returns></returns>
            protected Node InsertSelf(Node newNode, int accountNameHierarchyDepth)
            {
                // The new node's parent is already this node, set in TryInsertSelf.
                var accountName = newNode.AccountName;

                // delegates can't have children
                if (accountName.IsDelegate)
                {
                    // A delegate is always a leaf, so no existing children are moved under it.
                    Children.Add(newNode);
                    return newNode;
                }

                // get children that we should move below new node
                var excludedChildren = Children.Where(node => node.IsRawAncestorOfName(accountName, accountNameHierarchyDepth)).ToArray();
                Children.Add(newNode);
                foreach (var excludedChild in excludedChildren)
                {
                    // The Parent link and both child lists are updated together, so ancestor walks
                    // stay consistent with the tree.
                    excludedChild.Parent = newNode;
                    Children.Remove(excludedChild);
                    newNode.Children.Add(excludedChild);
                }
                return newNode;
            }

            /// <summary>
            /// Tries the insert child.
            /// </summary>
            /// <param name="accountName">Name of the account.</param>
            /// <param name="accountNameHierarchyDepth">The account name hierarchy depth.</param>
            /// <param name="isVirtual">if set to <c>true</c> [is virtual].</param>
            /// <returns></returns>
            private Node FindVirtualChildInsertion(AccountName accountName, int accountNameHierarchyDepth, bool isVirtual)
            {
                // Select is lazy, so children after the first one that accepts are never tried,
                // and the account is inserted only once.
                return Children
                    // get a try from children
                    .Select(node => node.TryInsert(accountName, accountNameHierarchyDepth, isVirtual))
                    // choose the no-null
                    .FirstOrDefault(tryInsert => tryInsert != null);
            }

            /// <summary>
            /// Gets the topmost ancestors.
            /// </summary>
            /// <returns></returns>
            public IEnumerable<Node> GetTopmostAncestors()
            {
                // A real node is the topmost in its branch. A virtual node, including a virtual
                // root, is replaced by the topmost real nodes beneath it, so a branch with no real
                // nodes contributes nothing.
                if (!IsVirtual) return new[] { this };
                return Children.SelectMany(a => a.GetTopmostAncestors());
            }
        }
    }
}

/*
 * Keeps account names in a tree rooted at a virtual anonymous node, with each node carrying a
 * caller-supplied TUserData value. Every addition goes through InsertNode. It either overwrites
 * the value on a node the base class reports back, or descends from the base's insertion node to
 * place a new child and then registers that child with the base. Queries and enumeration read the
 * base's nodes back as (name, value) pairs.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace GalrozaOne.Core.Objects.Security
{
    /// <summary>
    /// Enumerable that maintains an order of names.
    /// </summary>
    public class OrderedAccountNames<TUserData> : OrderedAccountNames, IEnumerable<(AccountName AccountName, TUserData UserData)>
    {
        /// <summary>
        /// The root is a virtual UserDataNode for the anonymous name, with default user data and no
        /// parent. It exists before any entry is added, so the cast in InsertNode has a
        /// UserDataNode tree to descend.
        /// </summary>
        public OrderedAccountNames(IEnumerable<(AccountName AccountName, TUserData UserData)> accountNames)
            : base(new UserDataNode(AccountName.Anonymous(), default!, null, true))
        {
            AddRange(accountNames);
        }

        public void Add(AccountName accountName, TUserData userData)
        {
            InsertNode(accountName, userData, isVirtual: false);
        }

        private void InsertNode(AccountName accountName, TUserData userData, bool isVirtual)
        {
            // When CanAdd refuses the name but reports a UserDataNode, only that node's value is
            // replaced and nothing is inserted.
            if (!CanAdd(accountName, out var modifiedAccountName, out var node))
            {
                if (node is UserDataNode userDataNode)
                    userDataNode.UserData = userData;
                return;
            }
            var insertionNode = (UserDataNode)GetInsertionNode(accountName);
            // Insertion uses the name CanAdd handed back, not the caller's, together with that
            // name's hierarchy depth. The resulting node is then registered with the base under
            // the same name.
            var newNode = insertionNode.TryInsert(modifiedAccountName, modifiedAccountName.GetHierarchyDepth(), userData, isVirtual);
            base.Add(modifiedAccountName, newNode);
        }

        public void AddRange(IEnumerable<(AccountName AccountName, TUserData UserData)> accountNames)
        {
            foreach (var (accountName, userData) in accountNames)
                Add(accountName, userData);
        }

        public IEnumerable<(AccountName AccountName, TUserData UserData)> Get(AccountName accountName, RequestedAccountRelation requestedAccountRelation, int? depth = default)
        {
            var nodeEnumerable = GetNodes(accountName, requestedAccountRelation, depth);
            // Cast throws InvalidCastException on any node that is not a UserDataNode. The
            // projection is lazy, so no node is read until the result is enumerated.
            return nodeEnumerable.Cast<UserDataNode>().Select(n => (n.AccountName, n.UserData));
        }

        /// <summary>
        /// Hides the base enumerator, so a foreach over this type yields (name, value) pairs.
        /// </summary>
        public new IEnumerator<(AccountName AccountName, TUserData UserData)> GetEnumerator()
        {
            return GetNodes().Cast<UserDataNode>().Select(n => (n.AccountName, n.UserData)).GetEnumerator();
        }

        protected internal class UserDataNode : Node
        {
            /// <summary>
            /// This is a mutable field so that InsertNode can overwrite an existing node's value in
            /// place.
            /// </summary>
            public TUserData UserData;
            public UserDataNode(AccountName accountName, TUserData userData, UserDataNode? parent, bool isVirtual)
                : base(accountName, parent, isVirtual)
            {
                UserData = userData;
            }

            public Node? TryInsert(AccountName accountName, int accountNameHierarchyDepth, TUserData userData, bool isVirtual)
            {
                // Returns null when this node cannot take the name. Otherwise children are tried
                // in order, and because Select is lazy the search stops at the first child that
                // accepts the name, falling back to inserting under this node.
                if (!CanInsert(accountName, accountNameHierarchyDepth))
                    return null;
                return Children.Cast<UserDataNode>().Select(c =>
                    c.TryInsert(accountName, accountNameHierarchyDepth, userData, isVirtual))
                    .FirstOrDefault(n => n != null) ?? TryInsertSelf(accountName, accountNameHierarchyDepth, userData, isVirtual);
            }

            protected virtual Node? TryInsertSelf(AccountName accountName, int accountNameHierarchyDepth, TUserData userData, bool isVirtual)
            {
                if (CanInsertSelf(accountName, accountNameHierarchyDepth))
                    return null;
                // The new node gets this node as its parent and is handed, with its depth, to
                // InsertSelf for placement.
                var newNode = new UserDataNode(accountName, userData, this, isVirtual: isVirtual);
                return InsertSelf(newNode, accountNameHierarchyDepth);
            }
        }
    }
}

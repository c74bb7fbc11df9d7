using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GalrozaOne.Exceptions;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Configuration.Stack
{
    /// <summary>
    /// A "node" class for hierarchy
    /// </summary>
    [DebuggerDisplay("{Path}: {Value}")]
    public class EntryPathNode<TValue>
    {
        /// <summary>
        /// The path
        /// </summary>
        private readonly EntryPath _path;
        /// <summary>
        /// The value
        /// </summary>
        private TValue _value;
        /// <summary>
        /// The has value
        /// </summary>
        private bool _hasValue;
        /// <summary>
        /// The parent
        /// </summary>
        private EntryPathNode<TValue> _parent;
        /// <summary>
        /// The children
        /// </summary>
        private IList<EntryPathNode<TValue>> _children = new EntryPathNode<TValue>[0];

        /// <summary>
        /// Prevents a default instance of the <see cref="EntryPathNode{TValue}"/> class from being created.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="value">The value.</param>
        private EntryPathNode(EntryPath path, TValue value)
        {
            _path = path;
            _value = value;
            SetHasValue(true);
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="EntryPathNode{TValue}"/> class from being created.
        /// </summary>
        /// <param name="path">The path.</param>
        private EntryPathNode(EntryPath path)
        {
            _path = path;
            SetHasValue(false);
        }

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public EntryPath Path => _path;

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        /// <exception cref="System.InvalidOperationException"></exception>
        public TValue Value
        {
            get
            {
                // Placeholder nodes created to join two branches have no value until a pair with
                // their path is added.
                if (!HasValue)
                    throw new InvalidOperationException();
                return _value;
            }
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        private void SetValue(TValue value)
        {
            _value = value;
            SetHasValue(true);
        }

        /// <summary>
        /// Gets a value indicating whether this instance has value.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has value; otherwise, <c>false</c>.
        /// </value>
        public bool HasValue => _hasValue;

        /// <summary>
        /// Sets the has value.
        /// </summary>
        /// <param name="hasValue">if set to <c>true</c> [has value].</param>
        private void SetHasValue(bool hasValue)
        {
            _hasValue = hasValue;
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>
        /// The parent.
        /// </value>
        public EntryPathNode<TValue> Parent => _parent;

        /// <summary>
        /// Sets the parent.
        /// </summary>
        /// <param name="node">The node.</param>
        private void SetParent(EntryPathNode<TValue> node)
        {
            // detach if previously attached
            if (_parent != null)
                _parent.SetChildren(_parent.Children.Where(IsNotSelf).ToArray());
            // Detaching and reattaching each build a new array, so Children stays sorted by Path
            // and any list obtained earlier is not changed.
            _parent = node;
            // reattach
            if (_parent != null)
                _parent.SetChildren(_parent.Children.ConcatSingle(this).OrderBy(child => child.Path).ToArray());
        }

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <value>
        /// The children.
        /// </value>
        public IList<EntryPathNode<TValue>> Children => _children;

        /// <summary>
        /// Sets the children.
        /// </summary>
        /// <param name="children">The children.</param>
        private void SetChildren(IList<EntryPathNode<TValue>> children)
        {
            _children = children;
        }

        /// <summary>
        /// Creates a tree from key-value pairs
        /// </summary>
        /// <param name="pairs">The pairs.</param>
        /// <returns></returns>
        public static EntryPathNode<TValue> CreateTree(IEnumerable<(EntryPath, TValue)> pairs)
        {
            // we can use aggregate over root object as the first KeyValuePair is the root
            return pairs.Aggregate((EntryPathNode<TValue>)null, (a, kv) => a + (kv.Item1, kv.Item2));
        }

        /// <summary>
        /// Creates a tree from value providing method.
        /// </summary>
        /// <param name="paths"></param>
        /// <param name="getValue">Delegate to create value from path (usually OpenXX + Read)</param>
        /// <returns></returns>
        public static EntryPathNode<TValue> CreateTree(IEnumerable<EntryPath> paths, Func<EntryPath, TValue> getValue)
        {
            // we can use aggregate over root object as the first KeyValuePair is the root
            return paths.Aggregate((EntryPathNode<TValue>)null, (a, path) => a + (path, getValue(path)));
        }

        /// <summary>
        /// Adds the specified key-value pair.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public EntryPathNode<TValue> Add(EntryPath key, TValue value) => AddNode(new EntryPathNode<TValue>(key, value));

        /// <summary>
        /// Adds the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private EntryPathNode<TValue> AddNode(EntryPathNode<TValue> node)
        {
            // The new node is outside this subtree when its path is neither under nor equal to
            // this one, and not above it either; only then does a common root have to be created.
            if (!Path.IsSameOrAncestorOf(node.Path, StringComparison.Ordinal) && !Path.IsDescendantOf(node.Path, StringComparison.Ordinal))
            {
                // insertion on top of root
                if (Parent != null)
                    throw new MisconceptionException("");
                // new root
                var newRoot = new EntryPathNode<TValue>(Path.GetAncestors().Last());
                // Both the old root and the new node hang under the created root, so the caller
                // must replace its reference with the returned node.
                SetParent(newRoot);
                node.SetParent(newRoot);
                return newRoot;
            }
            // A node whose path is above this one becomes the new top, and this node is moved
            // beneath it by Insert.
            if (node.Path.IsAncestorOf(Path, StringComparison.Ordinal))
                return node.Insert(this);
            if (node.Path == Path)
            {
                // Adding a path that already holds a value throws; a placeholder node created as a
                // common root only receives its value here.
                if (HasValue)
                    throw new InvalidOperationException("Node already exists");
                SetValue(node.Value);
                return this;
            }
            // The child chosen must hold the node's path or be an ancestor of it, so the node
            // descends to the deepest existing level before being attached.
            var closestAncestor = Children.FirstOrDefault(child => child.IsParentCandidateFor(node));
            // No child covers the new path, so it becomes a direct child here and takes over any
            // siblings that fall under it.
            if (closestAncestor == null)
                return Insert(node);
            closestAncestor.AddNode(node);
            return this;
        }

        /// <summary>
        /// Determines whether this instance is ancestor of the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>
        ///   <c>true</c> if this instance is ancestor of the specified node; otherwise, <c>false</c>.
        /// </returns>
        private bool IsParentCandidateFor(EntryPathNode<TValue> node)
        {
            if (!Path.IsSameOrAncestorOf(node.Path, StringComparison.Ordinal))
                return false;
            // A child lying under the new node's path is moved beneath the node by Insert, so
            // this one remains the right place to descend into.
            return true;
        }

        /// <summary>
        /// Determines whether this instance is ancestor of the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>
        ///   <c>true</c> if this instance is ancestor of the specified node; otherwise, <c>false</c>.
        /// </returns>
        private bool IsAncestorOf(EntryPathNode<TValue> node) => Path.IsAncestorOf(node.Path, StringComparison.Ordinal);

        /// <summary>
        /// Inserts the node
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private EntryPathNode<TValue> Insert(EntryPathNode<TValue> node)
        {
            // The node is attached first, so the following scan sees it among Children; it is
            // skipped because a path is never its own ancestor.
            node.SetParent(this);
            // now we are sure node has been set in position
            foreach (var descendant in Children.Where(child => node.Path.IsAncestorOf(child.Path, StringComparison.Ordinal)).ToArray())
                descendant.SetParent(node);
            return this;
        }

        /// <summary>
        /// Finds node with specified path.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException">Find() only works with root node</exception>
        public EntryPathNode<TValue> Find(EntryPath key)
        {
            if (Parent != null)
                throw new InvalidOperationException("Find() only works with root node");
            return FindByKey(key);
        }

        /// <summary>
        /// Finds the by key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        private EntryPathNode<TValue> FindByKey(EntryPath key)
        {
            if (Path == key)
                return this;
            if (!Path.IsAncestorOf(key, StringComparison.Ordinal))
                return null;
            // Only a subtree whose path is an ancestor of the key is searched, so each level stops
            // early on unrelated branches.
            return Children.Select(child => child.FindByKey(key)).FirstOrDefault(found => found != null);
        }

        /// <summary>
        /// Removes the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException">Find() only works with root node</exception>
        /// <exception cref="System.InvalidOperationException">Can remove root only if it contains one child</exception>
        public EntryPathNode<TValue> Remove(EntryPath key)
        {
            if (Parent != null)
                throw new InvalidOperationException("Find() only works with root node");
            if (key == Path)
            {
                // The root can only be dropped when exactly one child can take its place; with
                // none or several the tree would have no single root.
                if (Children.Count != 1)
                    throw new InvalidOperationException("Can remove root only if it contains one child");
                // if root only has one child, then this child replaces it
                var newRoot = Children[0];
                // The child is detached from the old root so that it reports no parent and Find
                // and Remove accept it as the new root.
                newRoot.SetParent(null);
                return newRoot;
            }
            var node = Find(key);
            if (node == null)
                throw new KeyNotFoundException();
            // if node has children, attach then them to current parent
            foreach (var descendant in node.Children)
                descendant.SetParent(node.Parent);
            // Detaching after the loop leaves the removed node out of its parent's Children; the
            // returned root is unchanged.
            node.SetParent(null);
            return this;
        }

        /// <summary>
        /// Gets all descendant pairs
        /// </summary>
        /// <returns></returns>
        public IEnumerable<(EntryPath path, TValue value)> GetSelfAndDescendants()
        {
            // Value throws for a placeholder node without a value, so listing fails if the tree
            // still contains a created root that was never assigned one.
            return new[] { (Path, Value) }.Concat(Children.SelectMany(child => child.GetSelfAndDescendants()));
        }

        /// <summary>
        /// Implements the operator +.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="kv">The kv.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static EntryPathNode<TValue> operator +(EntryPathNode<TValue> a, (EntryPath path, TValue value) kv)
        {
            // A null tree starts with the given pair as its root, which lets Aggregate begin from
            // null.
            if (a == null)
                return new EntryPathNode<TValue>(kv.Item1, kv.Item2);
            return a.Add(kv.Item1, kv.Item2);
        }

        /// <summary>
        /// Not me.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private bool IsNotSelf(EntryPathNode<TValue> node) => node != this;
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Core.Configuration
{
    /// <summary>
    /// A path of a configuration node. Implemented by a <see cref="EntryPath"/>
    /// </summary>
    public sealed class ConfigurationNodePath : IEquatable<ConfigurationNodePath>, IComparable<ConfigurationNodePath>
    {
        /// <summary>
        /// Every comparison, equality, hash and ancestry check on this class goes through
        /// EntryPathComparer.Local, so Equals, GetHashCode and CompareTo stay consistent with each
        /// other and follow local case rules.
        /// </summary>
        private readonly EntryPath _entryPath;

        // this one is used to create root path
        private ConfigurationNodePath() => _entryPath = EntryPath.Absolute();
        // this one is used to create object from EntryPath
        public ConfigurationNodePath(EntryPath entryPath) => _entryPath = entryPath;
        // this one is private add a Child to a Parent
        private ConfigurationNodePath(ConfigurationNodePath parentPath, ConfigurationNodeName childName) => _entryPath = parentPath._entryPath / childName.Name;

        /// <summary>
        /// Gets the root.
        /// </summary>
        /// <value>
        /// The root.
        /// </value>
        public static readonly ConfigurationNodePath Root = new ConfigurationNodePath();
        /// <summary>
        /// Gets the parts.
        /// </summary>
        /// <value>
        /// The parts.
        /// </value>
        public IEnumerable<ConfigurationNodeName> Parts => _entryPath.Parts.Select(p => new ConfigurationNodeName(p));
        /// <summary>
        /// Gets the length, ie. number of parts; -1 if not absolute, 0 for root, 1 for first-level node, etc.
        /// </summary>
        /// <value>
        /// The length.
        /// </value>
        public int Length => _entryPath.Length;
        /// <summary>
        /// Gets the host.
        /// </summary>
        /// <value>
        /// The host.
        /// </value>
        public string Host => _entryPath.Host;
        /// <summary>
        /// Gets the protocol.
        /// </summary>
        /// <value>
        /// The protocol.
        /// </value>
        public string Protocol => _entryPath.Protocol;
        /// <summary>
        /// Gets the entry path comparer.
        /// </summary>
        /// <returns></returns>
        private static EntryPathComparer GetEntryPathComparer() => EntryPathComparer.Local;

        /// <summary>
        /// Performs an implicit conversion from an entry path.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <returns></returns>
        public static implicit operator ConfigurationNodePath(EntryPath entryPath) => new ConfigurationNodePath(entryPath);
        /// <summary>
        /// Gets correct case path.
        /// </summary>
        /// <param name="componentSystem">The component system.</param>
        /// <returns></returns>
        public EntryPath GetCorrectCaseEntryPath(IComponentSystem9 componentSystem) => componentSystem.SafeGetCorrectPathCase(this._entryPath);
        /// <summary>
        /// To platform or URI
        /// </summary>
        /// <returns></returns>
        public string ToPlatformOrUri() => _entryPath.ToPlatformOrUri();

        /// <summary>
        /// News the child.
        /// </summary>
        /// <param name="childName">Name of the child.</param>
        /// <returns></returns>
        public ConfigurationNodePath NewChild(ConfigurationNodeName childName) => new ConfigurationNodePath(this, childName);
        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <returns></returns>
        public ConfigurationNodePath GetParent() => Length == 0 ? null : (ConfigurationNodePath)_entryPath.GetParent();
        /// <summary>
        /// Compares the current object with another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. The return value has the following meanings: Value Meaning Less than zero This object precedes the <paramref name="other" /> parameter in the sort order. Zero This object occurs in the same position in the sort order as the <paramref name="other" /> parameter. Greater than zero This object follows the <paramref name="other" /> parameter in the sort order.
        /// </returns>
        public int CompareTo(ConfigurationNodePath other) => GetEntryPathComparer().Compare(_entryPath, other._entryPath);
        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
        /// </returns>
        public bool Equals(ConfigurationNodePath other) => !(other is null) && GetEntryPathComparer().Equals(_entryPath, other._entryPath);
        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // A reference match returns true without asking the comparer, which also covers
            // comparing an instance with itself.
            if (ReferenceEquals(this, obj))
                return true;
            // Any object that is not a ConfigurationNodePath, null included, is never equal to
            // this one.
            if (!(obj is ConfigurationNodePath other))
                return false;
            // Hands off to the typed Equals so both overloads share the same local case rule.
            return Equals(other);
        }
        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode() => GetEntryPathComparer().GetHashCode(_entryPath);
        /// <summary>
        /// Determines whether [is same or parent of] [the specified path].
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        ///   <c>true</c> if [is same or parent of] [the specified path]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSameOrAncestorOf(ConfigurationNodePath path) => GetEntryPathComparer().IsSameOrAncestorOf(_entryPath, path._entryPath);
        /// <summary>
        /// Determines whether [is same or child of] [the specified path].
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        /// <c>true</c> if [is same or child of] [the specified path]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSameOrDescendantOf(ConfigurationNodePath path) =>
            GetEntryPathComparer().IsSameOrDescendantOf(_entryPath, path._entryPath);
        /// <summary>
        /// Determines whether [is child of] [the specified path].
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        /// <c>true</c> if [is child of] [the specified path]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsDescendantOf(ConfigurationNodePath path) =>
            GetEntryPathComparer().IsDescendantOf(_entryPath, path._entryPath);
        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(ConfigurationNodePath a, ConfigurationNodePath b) => a is null ? b is null : a.Equals(b);
        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(ConfigurationNodePath a, ConfigurationNodePath b) => !(a == b);
        /// <summary>
        /// Implements the operator /.
        /// </summary>
        /// <param name="parent">a.</param>
        /// <param name="childName">The b.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static ConfigurationNodePath operator /(ConfigurationNodePath parent, ConfigurationNodeName childName) => parent.NewChild(childName);

        /// <summary>
        /// Returns the deepest path that is the same as or an ancestor of both a and b. A null
        /// argument acts as "no constraint", so the other one is returned as is, and both null
        /// gives null. This lets the method serve as a fold step that starts from null.
        /// </summary>
        public static ConfigurationNodePath GetCommonAncestor(ConfigurationNodePath a, ConfigurationNodePath b)
        {
            // Checked before a, so when both are null the result is a, which is null.
            if (b is null)
                return a;
            if (a is null)
                return b;
            // When one path already contains the other, that path is returned as the same
            // instance. For example, a = /x and b = /x/y give a without building a new path.
            if (a.IsSameOrAncestorOf(b))
                return a;
            // The reverse containment case: a = /x/y and b = /x give b.
            if (b.IsSameOrAncestorOf(a))
                return b;
            // Neither path contains the other, for example /x/y and /x/z, which give /x. The
            // shared prefix is computed with the same local comparer, so the case rules match
            // those used by IsSameOrAncestorOf.
            return (ConfigurationNodePath)EntryPath.GetCommonAncestor(a._entryPath, b._entryPath, GetEntryPathComparer());
        }

        /// <summary>
        /// Gets the children names equality comparer.
        /// </summary>
        /// <returns></returns>
        public IEqualityComparer<ConfigurationNodeName> GetChildrenNamesComparer() => new ConfigurationNodeNameComparer(GetEntryPathComparer().GetEqualityComparer(_entryPath));
    }
}

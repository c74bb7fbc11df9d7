using GalrozaOne.Utility;
using System.Runtime.Serialization;

namespace GalrozaOne.IO.FS9
{
    /// <summary>
    /// Entry path with hard link to parent
    /// </summary>
    /// <seealso cref="EntryPath" />
    [DataContract(Name = nameof(ParentedEntryPath))]
    public class ParentedEntryPath : EntryPath
    {
        private readonly EntryPath? _parent;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentedEntryPath"/> class.
        /// </summary>
        /// <param name="parentPath">The parent path.</param>
        /// <param name="entryName">Part or name.</param>
        public ParentedEntryPath(EntryPath parentPath, string entryName)
            : base(parentPath.IsAbsolute, parentPath.Parts.Concat(entryName.ToSingleton()))
        {
            // Keeps the given parent instance, so GetParent can return it without rebuilding a
            // path from the parts.
            Parent = parentPath;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntryPath"/> class, allowing access to root.
        /// </summary>
        /// <param name="isAbsolute">if set to <c>true</c> [is absolute].</param>
        public ParentedEntryPath(bool isAbsolute)
            : base(isAbsolute)
        {
            // A root has no parent; GetParent then falls back to the base implementation.
            Parent = null;
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>
        /// The parent.
        /// Note that some code may not bind to parent, so this value can be null when we hit them;
        /// if you need to go up the tree, fall back to base GetParent then!
        /// </value>
        [DataMember(Name = nameof(Parent), IsRequired = false)]
        public EntryPath? Parent
        {
            get => _parent;
            init => _parent = value;
        }

        /// <summary>
        /// Adds the specified appended part.
        /// </summary>
        /// <param name="appendedPart">The appended part.</param>
        /// <returns></returns>
        protected override EntryPath Add(string appendedPart)
            => new ParentedEntryPath(this, appendedPart);

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <returns>
        /// Parent path
        /// </returns>
        public override EntryPath? GetParent() =>
            Parent ??
            base.GetParent();

        /// <summary>
        /// Gets a value indicating whether this instance is serializable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is serializable; otherwise, <c>false</c>.
        /// </value>
        public override bool IsSerializable => Parent?.IsSerializable == true;
    }
}

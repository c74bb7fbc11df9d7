using System;
using System.Linq;
using System.Runtime.Serialization;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// Entry version event 
/// </summary>
[DataContract(Name = "EntryVersionEvent")]
public partial class EntryVersionEvent
{
    private readonly DateTime version;
    private readonly EntryState state;

    /// <summary>
    /// Gets the version.
    /// </summary>
    /// <value>
    /// The version.
    /// </value>
    public EntryVersionEvent(DateTime version, EntryState state = EntryState.None)
    {
        this.version = version;
        this.state = state;
    }

    /// <summary>
    /// A copy of <paramref name="other"/>'s version and state.
    /// </summary>
    protected EntryVersionEvent(EntryVersionEvent other)
        : this(other.Version, other.State)
    {
    }

    [DataMember(Name = "Version")]
    public virtual DateTime Version { get => version; init => version = value; }

    /// <summary>
    /// Gets the state.
    /// </summary>
    /// <value>
    /// The state.
    /// </value>
    [DataMember(Name = "State")]
    public virtual EntryState State { get => state; init => state = value; }

    /// <summary>
    /// Gets a value indicating whether this instance is serializable.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is serializable; otherwise, <c>false</c>.
    /// </value>
    public virtual bool IsSerializable => GetType().GetCustomAttributes(false).OfType<SerializableAttribute>().Any();

    /// <summary>
    /// Returns this object if it is serializable, or else it clones it into a new one
    /// </summary>
    /// <returns>This instance or a serializable copy.</returns>
    public virtual EntryVersionEvent AsSerializable()
    {
        // Checks for the SerializableAttribute on the runtime type, without inheritance, so a
        // derived class must carry the attribute itself.
        if (IsSerializable) return this;
        return ShallowClone();
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns>this instance if it is of base type, otherwise a new base type instance</returns>
    public EntryVersionEvent ShallowClone()
    {
        // The base type is returned as is. A derived instance is copied into the base type through
        // a copy constructor, which drops any extra state of the subclass.
        if (GetType() == typeof(EntryVersionEvent))
            return this;
        return new(this);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.Int32" /> containing the hash code of this instance.
    /// </returns>
    public override int GetHashCode()
    {
        // Uses the same two fields as Equals, so equal events hash alike.
        return Version.GetHashCode() ^ State.GetHashCode();
    }

    /// <summary>
    /// Determines whether the specified event is equal to this instance.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <returns><c>true</c> if version and state are equal; otherwise, <c>false</c>.</returns>
    public bool Equals(EntryVersionEvent other)
    {
        // The comparison does not check runtime type, so a derived event equals a base event that
        // has the same version and state.
        if (other == null) return false;
        if (Version == other.Version) return State == other.State;
        return false;
    }

    /// <summary>
    /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object obj)
    {
        return Equals(obj as EntryVersionEvent);
    }
}

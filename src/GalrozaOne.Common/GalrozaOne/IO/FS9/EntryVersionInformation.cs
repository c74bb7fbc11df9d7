using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GalrozaOne.Utility;
using JetBrains.Annotations;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// File entry
/// </summary>
[DataContract(Name = "EntryVersionInformation")]
public class EntryVersionInformation : EntryVersionEvent
{

    /// <summary>
    /// Creation time
    /// </summary>
    private readonly DateTime? creationTimeUtc;

    /// <summary>
    /// Modification time
    /// </summary>
    private readonly DateTime? lastWriteTimeUtc;

    /// <summary>
    /// The attributes
    /// </summary>
    private readonly EntryVersionAttributes entryVersionAttributes;

    /// <summary>
    /// The entry type (such as file or directory)
    /// </summary>
    private readonly EntryVersionType entryVersionType;

    /// <summary>
    /// Size of the entry
    /// </summary>
    private readonly EntrySize entrySize;

    /// <summary>
    /// The actual file name.
    /// It is required by WinFSP, because we use fixed internal timestamps for everything.
    /// </summary>
    private readonly string? internalName;

    /// <summary>
    /// Extended attributes
    /// </summary>
    private readonly EntryVersionInformationAttributes extendedAttributes;

    /// <summary>
    /// Initializes a new instance of the <see cref="EntryVersionInformation" /> class.
    /// </summary>
    /// <param name="version">The version.</param>
    /// <param name="entrySize">Size of the entry.</param>
    /// <param name="creationTimeUtc">The creation on UTC.</param>
    /// <param name="lastWriteTimeUtc">The last write on UTC.</param>
    /// <param name="type">The type.</param>
    /// <param name="attributes">The attributes.</param>
    /// <param name="state">The state.</param>
    /// <param name="internalName">Name of the internal file.</param>
    /// <param name="extendedAttributes">The extended attributes.</param>
    public EntryVersionInformation(DateTime version, EntrySize entrySize = null,
        DateTime? creationTimeUtc = null, DateTime? lastWriteTimeUtc = null, EntryVersionType type = EntryVersionType.File,
        EntryVersionAttributes attributes = EntryVersionAttributes.None, EntryState state = EntryState.None, string? internalName = null, EntryVersionInformationAttributes extendedAttributes = EntryVersionInformationAttributes.None)
        : base(version, state)
    {
        // Each value goes through its init accessor, so a derived class overriding these virtual
        // properties sees the constructor's arguments.
        Size = entrySize;
        CreationTimeUtc = creationTimeUtc;
        LastWriteTimeUtc = lastWriteTimeUtc;
        Type = type;
        Attributes = attributes;
        InternalName = internalName;
        ExtendedAttributes = extendedAttributes;
    }

    /// <summary>
    /// Creation time
    /// </summary>
    [DataMember(Name = nameof(CreationTimeUtc))]
    public virtual DateTime? CreationTimeUtc
    {
        // Backed by a readonly field, so after construction the value can only change by building
        // a new instance, as With and ShallowClone do.
        get => creationTimeUtc;
        init => creationTimeUtc = value;
    }

    /// <summary>
    /// Modified time
    /// </summary>
    [DataMember(Name = nameof(LastWriteTimeUtc))]
    public virtual DateTime? LastWriteTimeUtc
    {
        get => lastWriteTimeUtc;
        init => lastWriteTimeUtc = value;
    }

    /// <summary>
    /// Is the entry a directory?
    /// </summary>
    public virtual bool IsDirectory => Type.IsContainer();

    /// <summary>
    /// The attributes
    /// </summary>
    [DataMember(Name = nameof(Attributes))]
    public virtual EntryVersionAttributes Attributes
    {
        // Attributes and Type take part in Equals and GetHashCode, so they must stay fixed once
        // the instance is used as a key.
        get => entryVersionAttributes;
        init => entryVersionAttributes = value;
    }

    /// <summary>
    /// The entry type (such as file or directory)
    /// </summary>
    [DataMember(Name = nameof(Type))]
    public virtual EntryVersionType Type
    {
        get => entryVersionType;
        init => entryVersionType = value;
    }

    /// <summary>
    /// Size of the entry
    /// </summary>
    [DataMember(Name = nameof(Size))]
    public virtual EntrySize Size
    {
        // Size may be null when no size was given; Equals and GetHashCode allow for that.
        get => entrySize;
        init => entrySize = value;
    }

    /// <summary>
    /// The actual file name.
    /// It is required by WinFSP, because we use fixed internal timestamps for everything.
    /// </summary>
    [DataMember(Name = "InternalFileName")]
    public string? InternalName
    {
        // Serialized under "InternalFileName", not the property name, so renaming the data member
        // would break stored data.
        get => internalName;
        init => internalName = value;
    }

    /// <summary>
    /// Extended attributes
    /// </summary>
    [DataMember(Name = nameof(ExtendedAttributes), EmitDefaultValue = false)]
    public virtual EntryVersionInformationAttributes ExtendedAttributes
    {
        // EmitDefaultValue is false, so None is left out of the serialized form and comes back as
        // None on read.
        get => extendedAttributes;
        init => extendedAttributes = value;
    }

    /// <summary>
    /// Converts to simple <see cref="DateTime"/> (Version actually)
    /// </summary>
    /// <param name="versionInformation">The version information.</param>
    /// <returns></returns>
    public static implicit operator DateTime(EntryVersionInformation versionInformation)
        => versionInformation.Version;

    /// <summary>Make the object serializable.</summary>
    /// <returns></returns>
    /// <remarks>Sometimes (content ID) it makes sense to avoid references and actually have some clones</remarks>
    public virtual EntryVersionInformation AsSerializable()
    {
        // An instance already marked serializable is handed back as is; anything else is rebuilt
        // as a plain EntryVersionInformation.
        if (IsSerializable)
            return this;
        // The clone keeps ExtendedAttributes along with the other values.
        return ShallowClone();
    }

    /// <summary>Make a clone, serializable or not.</summary>
    /// <returns></returns>
    /// <remarks>Sometimes (content ID) it makes sense to avoid references and actually have some clones</remarks>
    public EntryVersionInformation ShallowClone()
        => new(Version, Size, CreationTimeUtc, LastWriteTimeUtc, Type, Attributes, State, InternalName, ExtendedAttributes);

    /// <summary>Serves as a hash function for a particular type. </summary>
    /// <returns>A hash code for the current <see cref="T:System.Object" />.</returns>
    public override int GetHashCode()
        => base.GetHashCode() ^
           CreationTimeUtc.GetHashCode() ^
           LastWriteTimeUtc.GetHashCode() ^
           Type.GetHashCode() ^
           Attributes.GetHashCode() ^
           (Size?.GetHashCode() ?? 0) ^
           InternalName.GetSafeHashCode()
        ;

    /// <summary>Indicates whether the current object is equal to another object of the same type.</summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>true if the current object is equal to the <paramref name="other">other</paramref> parameter; otherwise, false.</returns>
    public bool Equals(EntryVersionInformation? other)
        => other is not null && base.Equals(other) &&
           CreationTimeUtc == other.CreationTimeUtc && LastWriteTimeUtc == other.LastWriteTimeUtc && Attributes == other.Attributes && Type == other.Type && object.Equals(Size, other.Size) && InternalName == other.InternalName;

    /// <summary>Determines whether the specified object is equal to the current object.</summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>true if the specified object  is equal to the current object; otherwise, false.</returns>
    public override bool Equals(object? obj) => Equals(obj as EntryVersionInformation);

    /// <summary>Changes extended attributes.</summary>
    /// <param name="entryVersionInformationAttributes">The entry version information attributes.</param>
    /// <returns></returns>
    public virtual EntryVersionInformation With(EntryVersionInformationAttributes entryVersionInformationAttributes)
        => new(Version, Size, CreationTimeUtc, LastWriteTimeUtc, Type, Attributes, State, InternalName, entryVersionInformationAttributes);

}

/// <summary>
/// Extension methods for collections
/// </summary>
public static class EntryVersionInformationExtensions
{
    /// <summary>
    /// Tells whether the collection represents a directory
    /// </summary>
    /// <param name="entryVersionInformations">The entry version information.</param>
    /// <returns></returns>
    public static bool IsDirectory(this IReadOnlyCollection<EntryVersionInformation> entryVersionInformations)
        => entryVersionInformations.Any(i => !i.State.HasAny(EntryState.Deleted) && i.IsDirectory) || !entryVersionInformations.Any();
}

using GalrozaOne.IO.FS9;
using GalrozaOne.Unix.IO.FS9;
using System.Runtime.Serialization;

[DataContract(Name = "PosixEntryVersionInformation")]
sealed partial class PosixEntryVersionInformation : EntryVersionInformation
{
    /// <summary>
    /// Every property reads through this entry, so this instance holds no copy of the times, size
    /// or attributes and simply reflects the wrapped entry.
    /// </summary>
    private readonly PosixEntry _entry;

    /// <summary>
    /// Returns the entry version.
    /// </summary>
    public override DateTime Version => _entry.Version;

    /// <summary>
    /// Returns the entry type
    /// </summary>
    public override EntryVersionType Type => _entry.Type;

    /// <summary>
    /// Returns the entry attributes.
    /// </summary>
    /// <value>
    /// The attributes.
    /// </value>
    public override EntryVersionAttributes Attributes => _entry.Attributes;

    /// <summary>
    /// Gets the creation time (in UTC).
    /// </summary>
    /// <value>The creation time.</value>
    public override DateTime? CreationTimeUtc => _entry.CreationTimeUtc;

    /// <summary>
    /// Gets the last write time (in UTC).
    /// </summary>
    /// <value>The last write time.</value>
    public override DateTime? LastWriteTimeUtc => _entry.LastWriteTimeUtc;

    /// <summary>
    /// Gets the size of the entry.
    /// </summary>
    /// <value>The size of the entry.</value>
    public override EntrySize Size => _entry.Size;

    /// <summary>
    /// Sets given attributes.
    /// </summary>
    public override EntryVersionInformation With(EntryVersionInformationAttributes setAttributes)
    {
        // A new instance is returned around the same entry, so the current instance is left
        // unchanged by the given attributes.
        return new PosixEntryVersionInformation(_entry, setAttributes);
    }
}

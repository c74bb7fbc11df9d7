using GalrozaOne.IO.FS9;
using GalrozaOne.Unix.IO.FS9;

partial class PosixEntryVersionInformation
{
    /// <summary>
    /// Wraps <paramref name="entry"/>, with the given extended attributes.
    /// </summary>
    public PosixEntryVersionInformation(PosixEntry entry, EntryVersionInformationAttributes extendedAttributes)
        : base(entry.Version, extendedAttributes: extendedAttributes)
    {
        _entry = entry;
    }
}

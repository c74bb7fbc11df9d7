/*
 * Ties the generic wrapper to WrapperEntry: each new entry gets this instance's WrapperEntryGroup,
 * and an entry is accepted only if its group matches.
 */
namespace GalrozaOne.IO.FS9.Wrapper;

public abstract class WrapperFileSystem9 : WrapperFileSystem9<WrapperEntry>
{
    protected WrapperFileSystem9(IFileSystem9 innerFileSystem)
        : base(innerFileSystem)
    {
    }

    public abstract string WrapperEntryGroup { get; }

    /// <inheritdoc />
    protected sealed override bool IsAllowed(WrapperEntry wrapperEntry)
    {
        // Both members are sealed, so a derived wrapper changes which entries it accepts only
        // through WrapperEntryGroup.
        return wrapperEntry.IsAllowed(this);
    }

    protected sealed override WrapperEntry CreateWrapperEntry(EntryPath innerEntryPath, EntryPath outerEntryPath)
    {
        return new WrapperEntry(innerEntryPath, outerEntryPath, this);
    }
}

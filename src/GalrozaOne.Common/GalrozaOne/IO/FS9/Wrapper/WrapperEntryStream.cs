/*
 * Wraps another entry stream and re-exposes the base class's inner stream and entry path under
 * narrower types.
 */
namespace GalrozaOne.IO.FS9.Wrapper;

public class WrapperEntryStream<TWrapperEntry> : EntryStream
  where TWrapperEntry : WrapperEntry
{
    public WrapperEntryStream(EntryStream innerStream, TWrapperEntry entryPath, DateTime version, EntryForkID forkID, Type serializedType)
        : base(innerStream, entryPath, version, forkID, null, serializedType)
    {
    }

    public new EntryStream InnerStream => (EntryStream)base.InnerStream;
    /// <summary>
    /// This casts on each read rather than storing a typed copy, so it throws if the base path is
    /// not a TWrapperEntry.
    /// </summary>
    public new TWrapperEntry EntryPath => (TWrapperEntry)base.EntryPath;
}

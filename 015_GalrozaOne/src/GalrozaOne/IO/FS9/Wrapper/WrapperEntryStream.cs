namespace GalrozaOne.IO.FS9.Wrapper;

public class WrapperEntryStream<TWrapperEntry> : EntryStream
  where TWrapperEntry : WrapperEntry
{
    /// <summary>
    /// These casts throw InvalidCastException on a mismatched base value; null passes through.
    /// </summary>
    public new EntryStream InnerStream => (EntryStream)base.InnerStream;
    public new TWrapperEntry EntryPath => (TWrapperEntry)base.EntryPath;
}

/*
 * Wraps an entry stream as a temporary entry: the entry path is captured at construction and the
 * entry is deleted once the stream is disposed.
 */
using GalrozaOne.Aspect;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;

[LightDispose]
internal sealed class TransactionalEntryStream : WrapperStream
{
    private readonly IFileSystem9 FileSystem;
    private readonly EntryPath Path;

    public TransactionalEntryStream(EntryStream Stream, IFileSystem9 FileSystem)
        : base(Stream)
    {
        this.FileSystem = FileSystem;
        Path = Stream.EntryPath;
    }

    protected override void Dispose(bool disposing)
    {
        // The wrapped stream is disposed before TryDelete removes its entry.
        base.Dispose(disposing);
        FileSystem.TryDelete(Path);
    }

    public void LightDispose(bool disposing)
    {
        Dispose(disposing);
    }
}

namespace GalrozaOne.IO;

/// <summary>
/// Hands out a stream that its receiver may dispose without closing the underlying stream, which the
/// giver keeps using (and closes with <see cref="IRetainedStream.ActualDispose"/>, or by itself).
/// </summary>
public static class StreamRetainer
{
    public static Stream Retain(Stream stream) => new RetainedStream(stream);

    private sealed class RetainedStream : WrapperStream, IRetainedStream
    {
        public RetainedStream(Stream stream)
            : base(stream)
        {
        }

        protected override void Dispose(bool disposing)
        {
            // the underlying stream is retained: only flushed
            if (disposing)
                BackgroundStream?.Flush();
        }

        public void ActualDispose() => BackgroundStream?.Dispose();
    }
}

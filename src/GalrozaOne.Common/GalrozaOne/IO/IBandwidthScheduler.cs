/*
 * Throttling contract: Push records bytes written, with or without a timestamp, and GetDelay
 * returns a wait before writing more.
 */
namespace GalrozaOne.IO;

public interface IBandwidthScheduler
{
    int MaximumBytesPerSecond { get; }

    void Push(long bytesWritten, DateTime now);

    void Push(long bytesWritten);

    TimeSpan GetDelay(long bytesToWrite);
}

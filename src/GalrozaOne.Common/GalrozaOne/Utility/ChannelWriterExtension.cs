/*
 * Writes a value to a channel, blocking the caller until the write completes.
 */
using System.Threading.Channels;

namespace GalrozaOne.Utility
{
    public static class ChannelWriterExtension
    {
        public static void WriteAndWait<T>(this ChannelWriter<T> writer, T value)
        {
            writer.WriteAsync(value).AsTask().Wait();
        }
    }
}

/*
 * Synchronous wrappers that block on channel reader calls and return their results.
 */
using System.Threading.Channels;

namespace GalrozaOne.Utility
{
    public static class ChannelReaderExtension
    {
        public static bool WaitForRead<T>(this ChannelReader<T> reader)
        {
            // Gives false once the channel is completed and drained.
            return reader.WaitToReadAsync().AsTask().Result;
        }

        public static T Read<T>(this ChannelReader<T> reader)
        {
            return reader.ReadAsync().AsTask().Result;
        }
    }
}

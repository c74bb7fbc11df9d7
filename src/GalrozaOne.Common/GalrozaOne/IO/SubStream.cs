using System.IO;

namespace GalrozaOne.IO
{
    /// <summary>
    /// Sub stream (optimized thanks to shared memory stream)
    /// </summary>
    public static class SubStream
    {
        /// <summary>
        /// Creates a sub stream (read only)
        /// </summary>
        /// <param name="parentStream">The parent stream.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        public static Stream CreateReader(this Stream parentStream, long offset, long length)
        {
            // special optimization when parent stream is shared memory
            var parentMemoryStream = parentStream as SharedMemoryReaderStream;
            // Shares the parent's byte array instead of copying it; the new offset is relative to
            // the parent's own offset, so nested views compose, e.g. parent offset 10 plus offset
            // 5 gives 15. Offset and length are narrowed to int here.
            if (parentMemoryStream != null)
                return new SharedMemoryReaderStream(parentMemoryStream.Bytes, parentMemoryStream.Offset + (int)offset, (int)length);
            var parentSubStream = parentStream as SubReaderStream;
            // This call and the fallback below build the same SubReaderStream; the cast only
            // selects which constructor overload is bound.
            if (parentSubStream != null)
                return new SubReaderStream(parentSubStream, offset, length);
            return new SubReaderStream(parentStream, offset, length);
        }
    }
}

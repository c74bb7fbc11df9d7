using GalrozaOne.Utility;
using System.IO.Compression;
using K4os.Compression.LZ4.Streams;
using QuickLZ;
using Snappier;

namespace GalrozaOne.IO.Factory;

public static partial class StreamExtensions
{
    /// <summary>
    /// Creates a compression stream for the target stream.
    /// </summary>
    /// <param name="targetStream">The target stream.</param>
    /// <param name="algorithmName">Name of the algorithm.</param>
    /// <returns></returns>
    public static Stream CreateCompressionStream(this Stream targetStream, string algorithmName)
    {
        return CreateCompressionStream(targetStream, true, algorithmName);
    }

    /// <summary>
    /// Creates a compression stream for the source stream.
    /// </summary>
    /// <param name="sourceStream">The source stream.</param>
    /// <param name="algorithmName">Name of the algorithm.</param>
    /// <returns></returns>
    public static Stream CreateDecompressionStream(this Stream sourceStream, string algorithmName)
    {
        return CreateCompressionStream(sourceStream, false, algorithmName);
    }

    /// <summary>
    /// Creates a compression stream for the source stream, in either compression or decompression mode.
    /// </summary>
    /// <param name="stream">The source or the target stream.</param>
    /// <param name="writeMode">if set to <c>true</c> [write].</param>
    /// <param name="algorithmName">Name of the algorithm.</param>
    /// <returns></returns>
    /// <exception cref="InvalidDataException"></exception>
    private static Stream CreateCompressionStream(this Stream stream, bool writeMode, string algorithmName)
    {
        // no name means no compression
        if (algorithmName.IsNullOrEmpty() || algorithmName.NoCaseEquals("Flat"))
            return stream;
        // "QuickLZ" and "qlz" are the same format. The writer uses 1024 KiB (1 MiB) chunks.
        if (algorithmName.NoCaseEquals("QuickLZ") || algorithmName.NoCaseEquals("qlz"))
            return writeMode ? QuickLZCompressionStreamFactory.Create(stream, UnitsUtility.KiB(1024)) : new QuickLZDecompressionStream(stream);
        // GZip writes at the Fastest level, trading ratio for speed; decompression has no level to
        // set.
        if (algorithmName.NoCaseEquals("GZip"))
            return writeMode ? new GZipStream(stream, CompressionLevel.Fastest) : new GZipStream(stream, CompressionMode.Decompress);
        if (algorithmName.NoCaseEquals("Br"))
            return new BrotliStream(stream, writeMode ? CompressionMode.Compress : CompressionMode.Decompress);
        if (algorithmName.NoCaseEquals("Zstd"))
            return writeMode ? new ZstdNet.CompressionStream(stream) : new ZstdNet.DecompressionStream(stream);
        if (algorithmName.NoCaseEquals("Snappier"))
            return new SnappyStream(stream, writeMode ? CompressionMode.Compress : CompressionMode.Decompress);
        if (algorithmName.NoCaseEquals("Lz4"))
            return writeMode ? LZ4Stream.Encode(stream) : LZ4Stream.Decode(stream);
        // Names are compared case-insensitively, but an unknown name throws rather than falling
        // back to no compression.
        throw new InvalidDataException("unknown compression algorithm " + algorithmName);
    }
}

using GalrozaOne.Serialization;
namespace GalrozaOne.IO.Factory;

public static partial class StreamExtensions
{
    /// <summary>
    /// Creates the auto compression stream.
    /// </summary>
    /// <param name="targetStream">The target stream.</param>
    /// <param name="compressionAlgorithm">The compression algorithm.</param>
    /// <returns></returns>
    public static Stream CreateAutoCompressionStream(this Stream targetStream, string compressionAlgorithm)
    {
        // write the compression settings to the stream
        var compressionSettings = new CompressionSettings();
        compressionSettings.SetCompression(compressionAlgorithm);
        // The settings are written ahead of the compressed data and in uncompressed form, so the
        // reader can learn the algorithm before decompressing.
        Serializer.Serialize(targetStream, compressionSettings);
        return CreateCompressionStream(targetStream, compressionAlgorithm);
    }

    /// <summary>
    /// Creates the auto decompression stream.
    /// </summary>
    /// <param name="sourceStream">The source stream.</param>
    /// <exception cref="InvalidDataException">Invalid compression information</exception>
    public static Stream CreateAutoDecompressionStream(this Stream sourceStream)
    {
        // read the compression settings from the stream
        var compressionSettings = Serializer.SafeDeserialize<CompressionSettings>(sourceStream);
        // A null result means the header could not be read.
        if (compressionSettings == null!)
            throw new InvalidDataException("Invalid compression information");
        // The algorithm name comes from the header, so the caller does not need to know it.
        return CreateDecompressionStream(sourceStream, compressionSettings.GetCompression());
    }
}

namespace GalrozaOne.IO.Factory;

public static partial class StreamExtensions
{
    /// <summary>
    /// Creates the hash stream.
    /// </summary>
    /// <param name="targetStream">The target stream.</param>
    /// <param name="hashName">Name of the hash.</param>
    /// <param name="hashBuffer">The hash buffer.</param>
    /// <returns></returns>
    public static Stream CreateHashStream(this Stream targetStream, string hashName, out byte[] hashBuffer)
    {
        var hashAlgorithm = IO.Security.Cryptography.CreateHashAlgorithm(hashName);
        // HashSize is in bits, so SHA-256 gives a 256 / 8 = 32 byte buffer. The caller keeps the
        // same array that the stream is given.
        hashBuffer = new byte[hashAlgorithm.HashSize / 8];
        return new HashStream(targetStream, hashAlgorithm, hashBuffer);
    }
}

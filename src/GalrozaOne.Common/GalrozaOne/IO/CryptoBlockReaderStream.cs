using System;
using System.IO;
using GalrozaOne.Utility;

namespace GalrozaOne.IO
{
    /// <summary>
    /// Class CryptoBlockReaderStream.
    /// Implements the <see cref="GalrozaOne.IO.BlockReaderStream" />
    /// </summary>
    /// <seealso cref="GalrozaOne.IO.BlockReaderStream" />
    public abstract class CryptoBlockReaderStream : BlockReaderStream
    {
        /// <summary>
        /// The input
        /// </summary>
        private readonly Stream _input;

        /// <summary>
        /// Decrypts the specified input.
        /// </summary>
        /// <param name="nonce">The nonce.</param>
        /// <param name="ciphertext">The ciphertext to decrypt</param>
        /// <param name="tag">The tag.</param>
        /// <param name="plainTextBuffer">The plain text buffer.</param>
        /// <returns>Size of the buffer</returns>
        protected abstract int Decrypt(ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> ciphertext, Span<byte> tag, ref byte[] plainTextBuffer);

        /// <summary>
        /// Initializes a new instance of the <see cref="CryptoBlockReaderStream" /> class.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        protected CryptoBlockReaderStream(Stream inputStream)
        {
            _input = inputStream;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposing this stream also disposes the input stream it was given.
            _input.Dispose();
        }

        /// <summary>
        /// Calls supplied action with decoded buffer
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <returns>Amount of data read into  buffer</returns>
        protected override int LoadBuffer(ref byte[]? buffer)
        {
            // A block is the nonce, then the ciphertext, then the tag, each length-prefixed, in
            // the order CryptoBlockWriterStream.Flush writes them. A null length means the input
            // ended at a block boundary, which reads as end of data.
            var nonceLength = _input.ReadVariableSizeLong();
            if (nonceLength is null)
                return 0;
            var nonce = new byte[nonceLength.Value];
            // ReadAll fills the whole nonce rather than accepting a partial read.
            _input.ReadAll(nonce, 0, nonce.Length);
            var ciphertext = _input.ReadVariableBytes();
            var tag = _input.ReadVariableBytes();
            // The count returned here becomes the number of bytes this block contributes to reads.
            return Decrypt(nonce, ciphertext, tag, ref buffer);
        }
    }
}

using System;
using System.IO;
using GalrozaOne.Security;
using GalrozaOne.Utility;

namespace GalrozaOne.IO
{
    /// <summary>
    /// Class CryptoBlockWriterStream.
    /// Implements the <see cref="GalrozaOne.IO.BlockWriterStream" />
    /// </summary>
    /// <seealso cref="GalrozaOne.IO.BlockWriterStream" />
    public abstract class CryptoBlockWriterStream : BlockWriterStream
    {
        /// <summary>
        /// The output
        /// </summary>
        private readonly Stream _output;

        /// <summary>
        /// Size of the nonce.
        /// </summary>
        private readonly int _nonceSize;

        /// <summary>
        /// Encrypts the specified input.
        /// </summary>
        /// <param name="nonce">The nonce.</param>
        /// <param name="plaintext">The plaintext.</param>
        /// <returns>System.Byte[].</returns>
        protected abstract (byte[] Encrypted, byte[] Tag) Encrypt(ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> plaintext);

        /// <summary>
        /// Initializes a new instance of the <see cref="CryptoBlockWriterStream" /> class.
        /// </summary>
        /// <param name="outputStream">The output stream.</param>
        /// <param name="nonceSize">Size of the nonce.</param>
        /// <param name="blockSize">Size of the block.</param>
        protected CryptoBlockWriterStream(Stream outputStream, int nonceSize, int blockSize = 1024 * 1024)
            : base(blockSize)
        {
            _output = outputStream;
            _nonceSize = nonceSize;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The base is disposed before the output stream, which this stream owns and disposes
            // too.
            base.Dispose(disposing);
            _output.Dispose();
        }

        /// <summary>
        /// Calls supplied action with encoded buffer
        /// </summary>
        /// <param name="buffer">Buffer</param>
        protected override void Flush(ReadOnlySpan<byte> buffer)
        {
            // Each block gets a fresh random nonce, because authenticated encryption must never
            // reuse a nonce under the same key.
            var nonce = RandomGenerator.GenerateBytes(_nonceSize);
            // The nonce, ciphertext and tag are written in this order, each length-prefixed, which
            // is the order LoadBuffer reads back.
            _output.WriteVariableBytes(nonce);
            // The returned arrays may be buffers reused by the next Encrypt, so they are written
            // out before returning.
            var (encryptedBytes, tagBytes) = Encrypt(nonce, buffer);
            _output.WriteVariableBytes(encryptedBytes);
            _output.WriteVariableBytes(tagBytes);
        }
    }
}

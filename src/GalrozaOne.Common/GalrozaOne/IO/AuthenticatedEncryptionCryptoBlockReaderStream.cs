using System;
using System.IO;
using GalrozaOne.Security.Cryptography.Authenticated;
using GalrozaOne.Utility;

namespace GalrozaOne.IO
{
    /// <summary>
    /// Class AuthenticatedEncryptionCryptoBlockReaderStream.
    /// Implements the <see cref="CryptoBlockReaderStream" />
    /// </summary>
    /// <seealso cref="CryptoBlockReaderStream" />
    public class AuthenticatedEncryptionCryptoBlockReaderStream : CryptoBlockReaderStream
    {
        /// <summary>
        /// Algorithm
        /// </summary>
        private readonly AuthenticatedEncryptionAlgorithm _algorithm;

        /// <summary>
        /// Associated data
        /// </summary>
        private readonly byte[] _associatedData;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticatedEncryptionCryptoBlockReaderStream" /> class.
        /// </summary>
        /// <param name="inputStream">Input stream.</param>
        /// <param name="algorithm">The algorithm.</param>
        /// <param name="associatedData">The associated data.</param>
        public AuthenticatedEncryptionCryptoBlockReaderStream(Stream inputStream, AuthenticatedEncryptionAlgorithm algorithm, byte[]? associatedData = null)
            : base(inputStream)
        {
            var engine = algorithm;
            _algorithm = engine;
            // May be null; it is passed to every block's decryption, so it must equal the
            // associated data the writer used or authentication fails.
            _associatedData = associatedData;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources;
        /// <c>false</c> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The algorithm is released with the stream, so the stream owns the instance passed in
            // and it should not be used after disposal.
            _algorithm.TryDispose();
        }

        /// <summary>
        /// Decrypts the specified input.
        /// </summary>
        /// <param name="nonce">The nonce.</param>
        /// <param name="ciphertext">The ciphertext.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="plainTextBuffer">The plain text buffer.</param>
        /// <returns>System.Int32.</returns>
        protected override int Decrypt(ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> ciphertext, Span<byte> tag, ref byte[] plainTextBuffer)
        {
            // reusing buffer if possible
            if (plainTextBuffer == null || plainTextBuffer.Length != ciphertext.Length)
                plainTextBuffer = new byte[ciphertext.Length];
            // The plaintext is as long as the ciphertext, so the buffer is reused across blocks
            // while block sizes match, and each call overwrites the previous block.
            _algorithm.Decrypt(nonce, ciphertext, tag, plainTextBuffer, _associatedData);
            // A block with empty ciphertext also yields 0, the same value LoadBuffer returns at
            // end of input.
            return ciphertext.Length;
        }
    }
}

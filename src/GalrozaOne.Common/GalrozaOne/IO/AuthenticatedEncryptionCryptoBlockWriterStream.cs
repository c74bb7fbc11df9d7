using System;
using System.IO;
using GalrozaOne.Security;
using GalrozaOne.Security.Cryptography.Authenticated;
using GalrozaOne.Utility;

namespace GalrozaOne.IO
{
    /// <summary>
    /// Class AuthenticatedEncryptionCryptoBlockWriterStream.
    /// Implements the <see cref="CryptoBlockWriterStream" />
    /// </summary>
    /// <seealso cref="CryptoBlockWriterStream" />
    public class AuthenticatedEncryptionCryptoBlockWriterStream : CryptoBlockWriterStream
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
        /// Initializes a new instance of the <see cref="AuthenticatedEncryptionCryptoBlockWriterStream" /> class.
        /// </summary>
        /// <param name="outputStream">Output stream</param>
        /// <param name="algorithm">The algorithm.</param>
        /// <param name="blockSize">Size of the block.</param>
        /// <param name="associatedData">The associated data.</param>
        public AuthenticatedEncryptionCryptoBlockWriterStream(Stream outputStream, AuthenticatedEncryptionAlgorithm algorithm, int blockSize = 1048576, byte[]? associatedData = null)
            : base(outputStream, algorithm.NonceLength, blockSize)
        {
            var engine = algorithm;
            _algorithm = engine;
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
        /// Shared across Encrypt calls. The Encrypted array returned is the same instance each time
        /// while block sizes match, so it must be consumed before the next call.
        /// </summary>
        private byte[]? _encryptedBytes;

        /// <summary>
        /// Encrypts the specified input.
        /// </summary>
        /// <param name="nonce">The nonce.</param>
        /// <param name="plaintext">The plaintext.</param>
        /// <returns>System.ValueTuple&lt;System.Byte[], System.Byte[]&gt;.</returns>
        protected override (byte[] Encrypted, byte[] Tag) Encrypt(ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> plaintext)
        {
            // reusing buffer if possible
            if (_encryptedBytes is null || _encryptedBytes.Length != plaintext.Length)
                _encryptedBytes = new byte[plaintext.Length];
            // The tag gets a fresh array on every call, unlike the ciphertext buffer.
            var tagBytes = new byte[_algorithm.TagLength];
            // The associated data is bound into every block's tag, so a reader has to supply the
            // same bytes to authenticate it.
            _algorithm.Encrypt(nonce, plaintext, _encryptedBytes, tagBytes, _associatedData);
            return (_encryptedBytes, tagBytes);
        }
    }
}

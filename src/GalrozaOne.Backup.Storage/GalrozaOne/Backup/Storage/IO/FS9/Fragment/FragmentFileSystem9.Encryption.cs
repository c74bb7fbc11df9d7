using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GalrozaOne.Cache;
using GalrozaOne.IO.Factory;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.Security;
using GalrozaOne.IO.Security.Key;
using GalrozaOne.Log;
using GalrozaOne.Time;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment
{
    public partial class FragmentFileSystem9 : FileSystem9<FragmentEntry>, IServiceProvider, IPurgeFileSystem9, IAuditFileSystem9, IAttributesFileSystem9, ICopyFileSystem9, IFragmentFileSystem9, ICheckFileSystem, IBatchFileSystem9
    {
        /// <summary>
        /// Deletes only the single child under the "agent-catalog-id" path. The path entry itself
        /// is left in place; only the content found under it is removed.
        /// </summary>
        private void RemoveAgentCatalogEntry()
        {
            const string agentIdName = "agent-catalog-id";
            var agentIdPath = EntryPath.Relative(agentIdName);
            // only legacy support
            if (!GetInnerFileSystem().Exists(agentIdPath, EntryAccess.Read))
                return;
            // there is only 1 content ever
            var contentPath = ((IComponentSystem9)GetInnerFileSystem()).GetChildren(agentIdPath, EntryAccess.Read).FirstOrDefault();
            // An existing marker with no children is not an error; there is nothing to remove.
            if (contentPath == null)
                return;
            GetInnerFileSystem().Remove(contentPath, EntryAccess.Write, false);
        }

        /// <summary>
        /// Results are cached by the protocol entry name, so several protocol entries sharing a
        /// name are checked against the inner file system only once. Later ones get the cached
        /// result.
        /// </summary>
        private bool CheckCachedEntry(ICache<string, bool> entryNameCache, EntryPath protocol, FileSystemCheckOptions options, ISet<EntryPath> existingFragments)
        {
            return entryNameCache.Get(protocol.Name, n => CheckEntryExists(protocol, options, existingFragments));
        }

        private bool CheckEntryExists(EntryPath protocol, FileSystemCheckOptions options, ISet<EntryPath> existingFragments)
        {
            // A null path means the protocol file had no lines and is reported as not existing. In
            // that case nothing is added to the set.
            var targetPath = ReadEntryPathFromStream(protocol, options);
            if (targetPath == null)
                return false;
            var exists = GetInnerFileSystem().Exists(targetPath, EntryAccess.Read);
            // Only targets that do not exist are added to the set, whatever its name suggests.
            if (!exists)
                existingFragments.Add(targetPath);
            return exists;
        }

        /// <summary>
        /// Only the first line of the protocol file is used. Its '/'-separated parts are joined
        /// under the check directory's files folder. An empty file falls through to null.
        /// </summary>
        private EntryPath ReadEntryPathFromStream(EntryPath protocol, FileSystemCheckOptions options)
        {
            using (var protocolStream = GetInnerFileSystem().Open(protocol, null, EntryAccess.Read))
            using (var protocolReader = new StreamReader(protocolStream))
            {
                for (string line; (line = protocolReader.ReadLine()) != null;)
                    return options.Directory / FilesDirectoryName / EntryPath.Relative(line.Split('/'));
            }
            return null;
        }

        /// <summary>
        /// Gets the compression algorithm.
        /// </summary>
        /// <value>
        /// The compresion algorithm.
        /// </value>
        public string CompressionAlgorithm { get; set; }

        /// <summary>
        /// Creates the compression stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        private Stream CreateCompressionStream(Stream stream)
            => stream.CreateAutoCompressionStream(CompressionAlgorithm);

        /// <summary>
        /// Creates the decompression stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        private Stream CreateDecompressionStream(Stream stream)
            => stream.CreateAutoDecompressionStream();

        /// <summary>
        /// Gets the encryption algorithm.
        /// </summary>
        protected string NameEncryptionAlgorithm => GetNameEncryptionAlgorithm();

        /// <summary>
        /// Gets the name encryption cipher mode.
        /// </summary>
        protected string NameEncryptionCipherMode => GetNameEncryptionCipherMode();

        /// <summary>
        /// Gets the name encryption padding mode.
        /// </summary>
        protected string NameEncryptionPaddingMode => GetNameEncryptionPaddingMode();

        /// <summary>
        /// Gets the encryption algorithm.
        /// </summary>
        private string GetEncryptionAlgorithm() => parameters.EncryptionAlgorithm;

        /// <summary>
        /// Gets the encryption cipher mode.
        /// </summary>
        private string GetEncryptionCipherMode() => parameters.EncryptionCipherMode;

        /// <summary>
        /// Gets the encryption padding mode.
        /// </summary>
        private string GetEncryptionPaddingMode() => parameters.EncryptionPaddingMode;

        /// <summary>
        /// Gets the signature algorithm.
        /// </summary>
        private string GetSignatureAlgorithm() => parameters.SignatureAlgorithm;

        /// <summary>
        /// Gets the encryption key index.
        /// </summary>
        /// <returns>
        /// The encryption key index.
        /// </returns>
        private int GetKeyIndex()
        {
            // The computed index is cached in keyIndex. Once set, the key index stays fixed for
            // this instance even if the year changes.
            if (keyIndex != null)
                return (int)keyIndex;
            // Computed only on first use; every later call returns the stored value.
            var encryptionKeyIndex = ComputeKeyIndex();
            keyIndex = encryptionKeyIndex;
            return encryptionKeyIndex;
        }

        /// <summary>
        /// Creates the encryption stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        private Stream CreateEncryptedStream(Stream stream)
            => CreateEncryptedStream(stream, out _);

        /// <summary>
        /// Creates the encryption stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="fixedMode">if set to <c>true</c> uses the file system's encryption parameters and key.</param>
        /// <returns></returns>
        private Stream CreateConditionalEncryptedStream(Stream stream, bool fixedMode)
        {
            // Fixed mode encrypts with the configured algorithm, mode, padding and the
            // year-selected key.
            if (fixedMode)
                return stream.CreateAutoEncryptionStream(GetEncryptionAlgorithm(), GetEncryptionCipherMode(), GetEncryptionPaddingMode(), SelectEncryptionKey(), cryptoTransformCache);
            // Otherwise every parameter is left null, and the choice is left to
            // CreateAutoEncryptionStream.
            return stream.CreateAutoEncryptionStream(null, null, null, null, cryptoTransformCache);
        }

        /// <summary>
        /// Computes the encryption key index.
        /// </summary>
        /// <returns></returns>
        private int ComputeKeyIndex()
            => (Time.Now.DateTimeUtc.Year * 32) % (EncryptionKey.Length - 32);

        /// <summary>
        /// Gets the encryption key.
        /// </summary>
        /// <returns></returns>
        private EncryptionKey SelectEncryptionKey()
            => EncryptionKey[GetKeyIndex()];

        /// <summary>
        /// Gets the file's signature.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="index">The index.</param>
        /// <param name="count">The count.</param>
        internal byte[] ComputeHash(byte[] buffer, int index, int count)
        {
            // The data is written to Stream.Null, so nothing is stored; only the hash of the bytes
            // is kept.
            byte[] signature;
            using (var hashStream = Stream.Null.CreateHashStream(GetSignatureAlgorithm(), out signature))
                hashStream.Write(buffer, index, count);
            // The signature is read only after the hash stream has been disposed.
            return signature;
        }

        /// <summary>
        /// Gets the file's signature.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <returns></returns>
        private byte[] ComputeFullHash(byte[] buffer) => ComputeHash(buffer, 0, buffer.Length);

        /// <summary>
        /// Encrypts the name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        protected virtual byte[] EncryptName(string name)
        {
            // The name is encrypted with its 2-byte header, as DecryptName reads it back.
            return EncryptName2(name);
        }

        /// <summary>
        /// Decrypts the name.
        /// </summary>
        /// <param name="encryptedString">The encrypted string.</param>
        /// <returns></returns>
        protected virtual (string name, bool hashChecked) DecryptName(string encryptedString)
        {
            // An empty decoded buffer yields a null name instead of attempting decryption.
            var buffer = DecodeBase32(encryptedString);
            if (buffer.Length == 0)
                return (null, false);
            // The scratch buffer is sized to the ciphertext length. That is enough, since the
            // decrypted output is not longer than the input.
            var decryptedBuffer = GetScratchBuffer(buffer.Length);
            var decryptedLength = Decrypt(buffer, 0, buffer.Length, decryptedBuffer, 0, parameters.NameEncryptionType == (int)NameEncryptionType.Random);
            // A zero byte at position 1 marks a 2-byte prefix ahead of the name; a result shorter
            // than 2 bytes has no marker.
            var hashChecked = decryptedLength >= 2 && decryptedBuffer[1] == 0;
            // The 2-byte prefix is skipped when the marker is present or when name encryption is
            // not Random. Only Random names without the marker are decoded from byte 0.
            var result = hashChecked || parameters.NameEncryptionType != (int) NameEncryptionType.Random ? 2 : 0;
            var decryptedIndex = result;
            var decryptedCount = decryptedLength - decryptedIndex;
            string name;
            try
            {
                name = Encoding.UTF8.GetString(decryptedBuffer, decryptedIndex, decryptedCount);
                // in case of failure, name is null
            }
            catch (ArgumentException)
            {
                // Bytes that are not valid UTF-8 give a null name rather than an exception.
                name = null;
            }
            catch (CryptographicException)
            {
                Log9.WriteFailure($"Critical cryptographic exception while decoding {encryptedString}");
                // On a cryptographic failure, the still-encoded input string is returned as the
                // name so the entry stays listable.
                name = encryptedString;
            }
            // The returned flag is the negation of the marker test.
            return (name, !hashChecked);
        }

        /// <summary>
        /// Decrypts the name.
        /// </summary>
        /// <param name="encryptedString">The encrypted string.</param>
        /// <param name="encryptionKey"></param>
        /// <returns></returns>
        private (string name, bool hashChecked) DecryptNameWithKey(string encryptedString, EncryptionKey encryptionKey)
        {
            var buffer = DecodeBase32(encryptedString);
            if (buffer.Length == 0)
                return (null, false);
            var decryptedBuffer = GetScratchBuffer(buffer.Length);
            // When no name encryption algorithm is configured, cipher mode and padding are also
            // passed as null.
            var decryptedLength = DecryptNameBytes(buffer, 0, buffer.Length, decryptedBuffer, 0, NameEncryptionAlgorithm, NameEncryptionAlgorithm != null ? NameEncryptionCipherMode : null, NameEncryptionAlgorithm != null ? NameEncryptionPaddingMode : null, encryptionKey);
            var hashChecked = decryptedLength >= 2 && decryptedBuffer[1] == 0;
            // Unlike DecryptName, the prefix is skipped only when the marker byte is present,
            // whatever the name encryption type.
            var result = hashChecked ? 2 : 0;
            var decryptedIndex = result;
            var decryptedCount = decryptedLength - decryptedIndex;
            string name;
            try
            {
                name = Encoding.UTF8.GetString(decryptedBuffer, decryptedIndex, decryptedCount);
            }
            catch (ArgumentException)
            {
                // Invalid UTF-8 returns a null name with the flag false.
                return (null, false);
            }
            catch (CryptographicException)
            {
                Log9.WriteFailure($"Critical cryptographic exception while decoding {encryptedString}");
                // The encoded input is returned unchanged when decryption throws a cryptographic
                // error.
                return (encryptedString, false);
            }
            return (name, !hashChecked);
        }

        /// <summary>
        /// Decrypts.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="index">The index.</param>
        /// <param name="count">The count.</param>
        /// <param name="destinationBuffer"></param>
        /// <param name="destinationIndex"></param>
        /// <param name="encryptionAlgorithm"></param>
        /// <param name="encryptionCipherMode"></param>
        /// <param name="encryptionPaddingMode"></param>
        /// <param name="encryptionKey"></param>
        /// <returns></returns>
        private int DecryptNameBytes(byte[] buffer, int index, int count, byte[] destinationBuffer, int destinationIndex, string encryptionAlgorithm, string encryptionCipherMode, string encryptionPaddingMode, EncryptionKey encryptionKey)
            => Cryptography.Decrypt(buffer, index, count, destinationBuffer, destinationIndex, encryptionAlgorithm, encryptionCipherMode, encryptionPaddingMode, encryptionKey, cryptoTransformCache);

        /// <summary>
        /// Decrypts a name with the name cipher and the key EncryptName2 uses.
        /// </summary>
        private int Decrypt(byte[] buffer, int index, int count, byte[] destinationBuffer, int destinationIndex, bool random)
            => DecryptNameBytes(buffer, index, count, destinationBuffer, destinationIndex, NameEncryptionAlgorithm, NameEncryptionAlgorithm != null ? NameEncryptionCipherMode : null, NameEncryptionAlgorithm != null ? NameEncryptionPaddingMode : null, EncryptionKey[0]);

        /// <summary>
        /// Opens the decrypting reader of an encrypted file, giving its encryption header.
        /// </summary>
        private Stream CreateEncryptedStream(Stream stream, out EncryptionInformation encryption)
            => stream.CreateAutoDecryptionStream(EncryptionKey, cryptoTransformCache, out encryption);

        /// <summary>
        /// Gets the inner file system.
        /// </summary>
        /// <returns>
        /// The inner file system.
        /// </returns>
        private IFileSystem9 GetInnerFileSystem() => innerFileSystem;

        /// <summary>
        /// Gets the encryption key.
        /// </summary>
        /// <value>
        /// The encryption key.
        /// </value>
        protected EncryptionKeyspan EncryptionKey => parameters.EncryptionKey;

        /// <summary>
        /// Gets the supported protocols.
        /// </summary>
        /// <value>
        /// The supported protocols.
        /// </value>
        public override IEnumerable<string> SupportedProtocols => parameters.FallbackProtocols;

        /// <summary>
        /// Occurs when data has been written.
        /// </summary>
        public event EventHandler<IOEventArgs> DataWritten;

        /// <summary>
        /// Occurs when data has been read
        /// </summary>
        public event EventHandler<IOEventArgs> DataRead;

        /// <summary>
        /// Calls <see cref="DataWritten"/> event handler
        /// </summary>
        public void OnDataWrittenWithHandler(IOEventArgs args) => DataWritten?.Invoke(this, args);

        /// <summary>
        /// <see cref="Dispose" /> implementation part: dispose internal part
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> disposing.</param>
        /// <remarks>
        /// call the base in the override!
        /// </remarks>
        protected override void LightDispose(bool disposing)
        {
        }
    }
}

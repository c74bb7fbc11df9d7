/*
 * Stores key/value pairs in a seekable stream as a byte-wise trie over the MD5 hash of each key's
 * BinaryFormatter serialization. The constructor checks for a 4-byte signature at the base offset
 * and writes one plus a root page if it is absent. Set hashes the key and walks pages from the
 * root, one hash byte per level, splitting a slot into sub-pages when another entry occupies it.
 * It then appends the hash and the serialized value at the stream end. Get, TryGet, Contains and
 * Remove walk the same path, and Remove only clears the slot.
 */
using GalrozaOne.Utility;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace GalrozaOne.Dbm.Cabinet
{
    public class FileCabinet
    {
        private readonly Stream _stream;
        private readonly long _offset;

        /// <summary>
        /// Per-thread 10 KiB scratch buffer for key serialization and padding, shared by every
        /// instance on the thread. The Page returned by CreateEntry points into it, so its Data is
        /// overwritten by the next call on that thread.
        /// </summary>
        [ThreadStatic]
        private static byte[]? _buffer;

        /// <summary>
        /// Per-thread copy of a stored entry's hash, read while walking the trie. It is sized on
        /// first use from the hash algorithm (16 bytes for MD5).
        /// </summary>
        [ThreadStatic]
        private static byte[]? _hashBuffer;
        private readonly BinaryFormatter _binaryFormatter = new BinaryFormatter();
        private readonly HashAlgorithm _hashAlgorithm = MD5.Create();
        /// <summary>
        /// Types already checked by RegisterTypeIfRequired, so each type is looked at once per
        /// instance.
        /// </summary>
        private readonly IDictionary<Type, bool> _registeredTypes = new Dictionary<Type, bool>();

        public FileCabinet(Stream stream, long offset = 0)
        {
            _stream = stream;
            _offset = offset;
            InitializeIfNeeded();
        }

        private static byte[] GetBuffer()
        {
            var buffer = _buffer;
            if (buffer == null)
            {
                _buffer = buffer = new byte[UnitsUtility.KiB(10)];
            }
            return buffer;
        }

        private byte[] GetHashBuffer()
        {
            var buffer = _hashBuffer;
            if (buffer == null)
            {
                _hashBuffer = buffer = new byte[_hashAlgorithm.HashSize / 8];
            }
            return buffer;
        }

        private void InitializeIfNeeded()
        {
            _stream.Seek(_offset, SeekOrigin.Begin);
            var buffer = new byte[4];
            // A short read (for example from an empty stream) or a wrong signature both lead to
            // Initialize, which writes over whatever sits at the base offset.
            if (_stream.ReadAll(buffer, 0, buffer.Length) != buffer.Length)
            {
                Initialize();
                return;
            }
            var signature = BitConverter.ToInt32(buffer, 0);
            if (signature != 51894)
                Initialize();
        }

        private void Initialize()
        {
            _stream.Seek(_offset, SeekOrigin.Begin);
            var buffer = BitConverter.GetBytes(51894);
            _stream.Write(buffer, 0, buffer.Length);
            // The root page is appended at the stream end. It lands at _offset + 4, where
            // GetWritePosition looks, only when nothing follows the signature.
            CreatePage(_stream);
        }

        private Offset GetWritePosition()
        {
            return Offset.Create(_offset + 4, false);
        }

        private Page CreateEntry(object key)
        {
            var buffer = GetBuffer();

            // first serialize key
            using (var keyStream = new MemoryStream(buffer))
            {
                var type = key.GetType();
                RegisterTypeIfRequired(type);
                // The hash below covers only the bytes written for this key, not the rest of the
                // buffer. A key that serializes past 10 KiB makes the fixed-size MemoryStream
                // throw.
                _binaryFormatter.Serialize(keyStream, key);
                var keyLength = (int)keyStream.Position;
                var hash = ComputeHash(buffer, keyLength);
                return new Page
                {
                    Data = buffer,
                    Hash = hash
                };
            }
        }

        private void RegisterTypeIfRequired(Type type)
        {
            if (_registeredTypes.ContainsKey(type))
                return;
            _registeredTypes[type] = true;
            if (type == typeof(byte) || type == typeof(sbyte) ||
                type == typeof(short) || type == typeof(ushort) || type == typeof(int) || type == typeof(uint) ||
                type == typeof(long) || type == typeof(ulong) || type == typeof(float) || type == typeof(double) ||
                type == typeof(decimal))
                return;
            if (type == typeof(string))
                return;
            if (typeof(ISerializable).IsAssignableFrom(type))
                return;
            throw new NotSupportedException("Please implement ISerializable");
        }

        protected virtual byte[] ComputeHash(byte[] keyBuffer, int count) => _hashAlgorithm.ComputeHash(keyBuffer, 0, count);

        private static Offset CreatePage(Stream stream)
        {
            // A page is 4096 zeroed bytes. Slot n lives at page start + n * 8, so the 256 possible
            // byte indexes use its first 2048 bytes.
            var pageBuffer = new byte[4096];
            var offset = stream.Seek(0, SeekOrigin.End);
            stream.Write(pageBuffer, 0, pageBuffer.Length);
            return Offset.Create(offset, false);
        }

        private static void WriteDbmOffsetValue(Stream stream, Offset pageOffset, byte pageKey, Offset value)
        {
            stream.Seek(pageOffset.GetValue() + pageKey * 8L, SeekOrigin.Begin);
            value.Write(stream);
        }

        private static Offset ReadDbmOffset(Stream stream, Offset offset, byte key)
        {
            stream.Seek(offset.GetValue() + key * 8L, SeekOrigin.Begin);
            return Offset.Read(stream);
        }

        private Offset ComputePositionForWrite(Page preOffset)
        {
            var current = GetWritePosition();
            // Each level consumes one hash byte as the slot index. An empty slot takes the new
            // entry directly, a page offset is descended into, and an entry offset is split.
            for (var i = 0; i < preOffset.Hash.Length; i++)
            {
                // get current page index
                var pageIndex = preOffset.Hash[i];
                // get page at current position
                var offset = ReadDbmOffset(_stream, current, pageIndex);
                if (offset.IsUndefined())
                {
                    // The entry goes at the current stream end, so Set must write it there before
                    // anything else is appended.
                    var newOffset = Offset.Create(_stream.Seek(0, SeekOrigin.End), true);
                    WriteDbmOffsetValue(_stream, current, pageIndex, newOffset);
                    return newOffset;
                }
                if (offset.IsEntry())
                {
                    // move
                    offset.Move(_stream);
                    _stream.ReadAll(GetHashBuffer(), 0, GetHashBuffer().Length);
                    // An equal stored hash is treated as the same key, so Set refuses rather than
                    // overwrites.
                    if (GetHashBuffer().SequenceEqual(preOffset.Hash))
                        throw new InvalidOperationException("E0247: key already exists");
                    byte? splitOffsetKey;
                    byte? splitHashKey;
                    // Example: the new hash is 3A 7F 10 and the stored one is 3A 7F 22. At byte 1
                    // both are 7F, so a sub-page is linked into slot 3A and the walk moves to it
                    // with index 7F. At byte 2, 10 differs from 22, so the loop stops.
                    while (true)
                    {
                        splitOffsetKey = preOffset.Hash[i + 1];
                        splitHashKey = GetHashBuffer()[i + 1];
                        if (splitOffsetKey != splitHashKey)
                            break;
                        var subpage = CreatePage(_stream); // sub page
                        WriteDbmOffsetValue(_stream, current, pageIndex, subpage);
                        pageIndex = splitOffsetKey.Value;
                        current = subpage;
                        i++;
                    }
                    // create sub pages
                    var lastpage = CreatePage(_stream); // last page
                    WriteDbmOffsetValue(_stream, current, pageIndex, lastpage);
                    WriteDbmOffsetValue(_stream, lastpage, splitHashKey.Value, offset.AsEntry());
                    // The new entry position is taken after the pages are appended, so the entry
                    // lands behind them.
                    var realoffset = Offset.Create(_stream.Seek(0, SeekOrigin.End), true);
                    WriteDbmOffsetValue(_stream, lastpage, splitOffsetKey.Value, realoffset);
                    return realoffset;
                }
                current = offset;
            }

            // Reached only if every hash byte led to another page.
            throw new Exception();
        }

        public void Set(object key, object value)
        {
            var preOffset = CreateEntry(key);
            var position = ComputePositionForWrite(preOffset);
            position.Move(_stream);
            // Record layout is the full key hash, then the serialized value. Readers compare the
            // hash and then deserialize from right after it.
            _stream.Write(preOffset.Hash, 0, preOffset.Hash.Length);
            _binaryFormatter.Serialize(_stream, value);
            {
                // add more data to align to 16 bytes
                var rest = _stream.Position % 16;
                _stream.Write(GetBuffer(), 0, (int)(16 - rest));
                if (_stream.Position % 16 != 0)
                    throw new Exception();
            }
        }

        private bool ComputePositionForRead(Page entry, out Offset previous, out byte offsetIndex)
        {
            var current = GetWritePosition();
            // previous and offsetIndex report the page and slot that held the last offset read,
            // which Remove clears.
            previous = Offset.Create(0, false);
            offsetIndex = 0;
            foreach (var index in entry.Hash)
            {
                // get current page index
                offsetIndex = index;
                // get page at current position
                previous = current;
                current = ReadDbmOffset(_stream, current, index);
                if (current.IsEntry())
                {
                    // move
                    current.Move(_stream);
                    // On a hash match the stream is left just past the stored hash, at the start
                    // of the serialized value, which Get and TryGet rely on.
                    _stream.ReadAll(GetHashBuffer(), 0, GetHashBuffer().Length);
                    return GetHashBuffer().SequenceEqual(entry.Hash);
                }
                if (current.IsUndefined())
                    break;
            }
            return false;
        }

        private bool ComputePositionForRead(Page entry)
        {
            return ComputePositionForRead(entry, out _, out _);
        }

        public object Get(object key)
        {
            var entry = CreateEntry(key);
            var position = ComputePositionForRead(entry);
            if (!position)
                return null;
            return _binaryFormatter.Deserialize(_stream);
        }

        public bool TryGet(object key, out object value)
        {
            var entry = CreateEntry(key);
            var position = ComputePositionForRead(entry);
            if (!position)
            {
                value = null;
                return false;
            }
            value = _binaryFormatter.Deserialize(_stream);
            return true;
        }

        public bool Contains(object key)
        {
            var entry = CreateEntry(key);
            var position = ComputePositionForRead(entry);
            return position;
        }

        public bool Remove(object key)
        {
            var entry = CreateEntry(key);
            var position = ComputePositionForRead(entry, out var previous, out var offsetIndex);
            if (!position)
                return false;
            // Only the slot is reset to undefined. The entry bytes and any sub-pages stay in the
            // stream, and Set never reuses them because it always appends.
            WriteDbmOffsetValue(_stream, previous, offsetIndex, Offset.Undefined);
            return true;
        }
    }
}

using GalrozaOne.Aspect;
using GalrozaOne.Dbm.Concurrent;
using GalrozaOne.Exceptions;
using GalrozaOne.IO.FS9;
using GalrozaOne.Transactions;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace GalrozaOne.Dbm.Sparrow
{
    /// <summary>
    /// Implements database using a user-defined stream
    /// </summary>
    [LightDispose]
    public class SparrowDbm : IDbm, IAutoDisposable
    {
        private const int CurrentVersion = 56119;

        private readonly object _driverLock = new object();

        private int _version = CurrentVersion;

        private readonly int _maximumKeyLength;
        private readonly int _offsetByteSize;
        private readonly int _nodeBitSize;
        private readonly long _startOffset;
        private readonly Stream _stream;

        [ThreadStatic]
        private static byte[] _readBuffer;

        private readonly byte[] _keySpace;     // KeyLength length
        private static readonly byte[] EndMarker = { 0xff, 0xff };
        private readonly byte[] _zeroBuffer = new byte[16];

        private ulong _entriesCount;
        private ulong _overwritesCount;
        private ulong _overwrittenBytesCount;

        private int _nestedTransactionDepth;

        /// <summary>
        /// Initializes a new instance of the <see cref="SparrowDbm"/> class.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="maximumKeyLength">Maximum length of the key, of the actual key, up to <see cref="MaximumKeyLength"/></param>
        /// <param name="offsetByteSize">Offset byte size.</param>
        /// <param name="nodeBitSize">Size of a node index in bits</param>
        public SparrowDbm(Stream stream, int maximumKeyLength = 0xff, int offsetByteSize = 5, int nodeBitSize = 8)
        {
            // Everything is placed relative to the stream's position at construction, so several
            // databases can live at different offsets of one stream.
            _startOffset = stream.Position;
            _stream = stream;
            _maximumKeyLength = maximumKeyLength;
            _offsetByteSize = offsetByteSize;
            _nodeBitSize = nodeBitSize;
            _keySpace = new byte[maximumKeyLength];
            CheckOrInitialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SparrowDbm"/> class.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="maximumKeyLength">Maximum length of the key, should be set generously here.</param>
        /// <param name="offsetByteSize">Offset byte size.</param>
        /// <param name="nodeBitSize">Size of a node index in bits</param>
        /// <param name="fileSystem">The file system; <c>null</c> for local file system (<see cref="UnifiedFileSystem9.Local"/>).</param>
        /// <exception cref="System.ArgumentException">offsetByteSize - must not be zero</exception>
        public SparrowDbm(AnyPath path, int maximumKeyLength, int offsetByteSize, int nodeBitSize = 8, IFileSystem9? fileSystem = null)
        {
            if (offsetByteSize == 0)
                throw new ArgumentException(nameof(offsetByteSize));
            _maximumKeyLength = maximumKeyLength;
            _offsetByteSize = offsetByteSize;
            _nodeBitSize = nodeBitSize;
            fileSystem ??= UnifiedFileSystem9.Local;
            _stream = fileSystem.OpenOrCreate(path, access: EntryAccess.ReadWrite);
            _keySpace = new byte[maximumKeyLength];
            try
            {
                CheckOrInitialize();
            }
            catch
            {
                _stream.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Gets a read buffer that can store a full read
        /// </summary>
        /// <returns></returns>
        private byte[] GetReadBuffer()
        {
            // The buffer is per thread and only grows, so several instances with different key
            // lengths can share it.
            if (_readBuffer == null || _readBuffer.Length < _maximumKeyLength)
                _readBuffer = new byte[_maximumKeyLength];
            return _readBuffer;
        }

        /// <summary>
        /// Maximum length of the key, of the actual key
        /// </summary>
        public int? MaximumKeyLength => _maximumKeyLength;

        /// <summary>
        /// Number of entries in the dictionary.
        /// </summary>
        public ulong EntriesCount => _entriesCount;

        /// <summary>
        /// Sets the entries count.
        /// </summary>
        /// <param name="value">The value.</param>
        private void SetEntriesCount(ulong value)
        {
            _entriesCount = value;
        }

        /// <summary>
        /// Number of overwritten entries in the storage.
        /// </summary>
        public ulong OverwrittenEntriesCount => _overwritesCount;

        /// <summary>
        /// Sets the overwrites count.
        /// </summary>
        /// <param name="value">The value.</param>
        private void SetOverwrittenEntriesCount(ulong value)
        {
            _overwritesCount = value;
        }

        /// <summary>
        /// Gets the overwritten bytes count.
        /// </summary>
        public ulong OverwrittenBytesCount => _overwrittenBytesCount;

        /// <summary>
        /// Sets the overwritten bytes count.
        /// </summary>
        /// <param name="value">The value.</param>
        private void SetOverwrittenBytesCount(ulong value)
        {
            _overwrittenBytesCount = value;
        }

        /// <summary>
        /// Length of current used space
        /// </summary>
        public ulong Length => (ulong)(_stream.Length - _startOffset);

        /// <summary>
        /// Opens in shared mode (i.e. may be shared with other machines)
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="maximumKeyLength">Maximum length of the key.</param>
        /// <param name="offsetByteSize">Size of the offset byte.</param>
        /// <param name="nodeBitSize">Size of a node index in bits</param>
        /// <param name="fileSystem">The file system; <c>null</c> for local file system (<see cref="UnifiedFileSystem9.Local"/>).</param>
        /// <returns>Thread safe serialized DBM</returns>
        public static IDbm OpenShared(string filePath, int maximumKeyLength, int offsetByteSize, int nodeBitSize = 8, IFileSystem9? fileSystem = null)
        {
            fileSystem ??= UnifiedFileSystem9.Local;
            // Each shared open builds its own instance through the factory; the second delegate
            // removes the file at the path.
            return new ConcurrentDbm(filePath, () => new SparrowDbm(filePath, maximumKeyLength, offsetByteSize, nodeBitSize, fileSystem), () =>
                fileSystem.TryRemove(filePath, EntryAccess.Write));
        }

        /// <summary>
        /// Flushes this database, and frees allocated resources
        /// </summary>
        void IAutoDisposable.LightDispose(bool disposing)
        {
            try
            {
                lock (_driverLock)
                {
                    // The counters are written just after the 4-byte version before the stream is
                    // closed, since only the constructor reads them back.
                    _stream.Seek(_startOffset + 4, SeekOrigin.Begin);
                    WriteMetadata(_stream);
                    // ObjectDisposedException is swallowed below so a second dispose after the
                    // stream is closed does nothing.
                    _stream?.Dispose();
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Checks the file starts the correct way. This method acts as constructor per-se.
        /// </summary>
        private void CheckOrInitialize()
        {
            _stream.Seek(_startOffset, SeekOrigin.Begin);
            var buffer = new byte[4];
            // A stream too short to hold the 4-byte version is treated as new and gets a fresh
            // header, counters and root node.
            if (_stream.ReadAll(buffer, 0, buffer.Length) != buffer.Length)
            {
                InitializeDatabase();
                return;
            }
            _version = BitConverter.ToInt32(buffer, 0);
            // Both the older and the current layout are accepted; anything else, including the end
            // marker left by an interrupted write, is refused.
            if (_version is not 56118 and not 56119)
            {
                throw new DbmCorruptionException("E0156");
            }

            ReadMetadata();
        }

        /// <summary>
        /// Initializes the database.
        /// </summary>
        private void InitializeDatabase()
        {
            // Order matters: the version goes first at the start offset, the counters follow from
            // the position it leaves, and the root node is appended after them so it lands where
            // RootNode expects it.
            WriteMetadata();
            WriteMetadata(_stream);
            AllocateRootTree(_stream);
        }

        /// <summary>
        /// Writes the magic number to the stream.
        /// </summary>
        private void WriteMagicNumber(ReadOnlySpan<byte> value)
        {
            _stream.Seek(_startOffset, SeekOrigin.Begin);
            _stream.Write(value);
        }

        /// <summary>
        /// Overwrites the version with the end marker.
        /// </summary>
        private void WriteMagicNumber()
        {
            WriteMagicNumber(EndMarker);
        }

        /// <summary>
        /// Writes the version number to the stream and flushes it.
        /// </summary>
        private void WriteMetadata()
        {
            WriteMagicNumber(BitConverter.GetBytes(_version));
            _stream.Flush();
        }

        /// <summary>
        /// Reads the metadata from the stream.
        /// </summary>
        private void ReadMetadata()
        {
            SetEntriesCount((ulong)(_stream.ReadFixedSizeLong(8) ?? 0));
            SetOverwrittenEntriesCount((ulong)(_stream.ReadFixedSizeLong(8) ?? 0));
            if (_version >= 56119)
                SetOverwrittenBytesCount((ulong)(_stream.ReadFixedSizeLong(8) ?? 0));
        }

        /// <summary>
        /// Writes the metadata to the stream.
        /// </summary>
        private void WriteMetadata(Stream stream)
        {
            stream.WriteFixedSize((long)EntriesCount, 8);
            stream.WriteFixedSize((long)OverwrittenEntriesCount, 8);
            if (_version >= 56119)
                stream.WriteFixedSize((long)OverwrittenBytesCount, 8);
        }

        /// <summary>
        /// Gets the root tree.
        /// </summary>
        /// <returns></returns>
        private Bitfield RootNode()
        {
            // Version 56118 files carry two 8-byte counters and 56119 files three, so the root
            // node starts at start + 4 + 16 or start + 4 + 24; e.g. with a start of 0 the root
            // sits at 28 for the current version.
            var metadataCount = _version == 56118 ? 2UL : 3UL;
            return Bitfield.Create((ulong)(_startOffset + 4) + metadataCount * 8, false);
        }

        /// <summary>
        /// Allocates a tree node at the end of the stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        private Bitfield AllocateRootTree(Stream stream)
        {
            // A node is a zero-filled table appended at the end of the stream; all-zero entries
            // mean no child.
            var bytes = new byte[(1 << _nodeBitSize) * _offsetByteSize];
            var end = stream.Seek(0, SeekOrigin.End);
            stream.Write(bytes, 0, bytes.Length);
            return Bitfield.Create((ulong)end, false);
        }

        /// <summary>
        /// Changes a child of specific node.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="parentNode">The parent node.</param>
        /// <param name="cursor">The cursor.</param>
        /// <param name="newNode">The new node.</param>
        private void ChangeChild(Stream stream, Bitfield parentNode, int cursor, Bitfield newNode)
        {
            stream.Seek((long)parentNode.Offset() + cursor * _offsetByteSize, SeekOrigin.Begin);
            newNode.Write(stream, _offsetByteSize);
        }

        /// <summary>
        /// Gets a node offset.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="parentNode">The parent node.</param>
        /// <param name="cursor">The cursor.</param>
        private Bitfield GetChild(Stream stream, Bitfield parentNode, int cursor)
        {
            stream.Seek((long)parentNode.Offset() + cursor * _offsetByteSize, SeekOrigin.Begin);
            return Bitfield.Read(stream, _offsetByteSize);
        }

        /// <summary>
        /// Creates a bit cursor out of a key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        private BitCursor KeyToBitCursor(ReadOnlySpan<byte> key)
            => new SpanByteCursor(key, _maximumKeyLength);

        /// <summary>
        /// Compares two keys.
        /// </summary>
        /// <param name="key1">The key1.</param>
        /// <param name="key2">The key2.</param>
        /// <returns></returns>
        private static bool KeyCompare(scoped ReadOnlySpan<byte> key1, scoped ReadOnlySpan<byte> key2)
        {
            // Keys are compared as if the shorter one were padded with zero bytes, matching how
            // stored keys are padded to the maximum length; a key with trailing zeros therefore
            // equals the same key without them.
            if (key1.Length < key2.Length)
                return KeyCompare(key2, key1);
            for (var i = 0; i < key2.Length; i++)
            {
                if (key1[i] != key2[i])
                    return false;
            }
            for (var i = key2.Length; i < key1.Length; i++)
            {
                if (key1[i] != 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Descends the tree to the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The node, and whether it is a new entry</returns>
        private (Bitfield node, bool isNew) DescendTree(scoped ReadOnlySpan<byte> key)
        {
            var node = RootNode();
            int depth = 0;
            var cursor = KeyToBitCursor(key);
            for (; ; )
            {
                depth++;
                // Each level consumes _nodeBitSize bits of the key, so a node has 2^_nodeBitSize
                // children of _offsetByteSize bytes each; with defaults that is 256 × 5 = 1280
                // bytes.
                var nextOffset = cursor.GetInt(_nodeBitSize);
                // Running out of key bits while still on inner nodes means the tree is deeper than
                // any key allows.
                if (nextOffset == null)
                    throw new DbmCorruptionException("E0330");
                var child = GetChild(_stream, node, nextOffset.GetValueOrDefault());
                if (child.IsZero())
                    return AllocateLeaf(cursor, node, nextOffset.Value);
                if (child.IsTerminal())
                    return UpdateFromLeaf(key, cursor, node, child, nextOffset.Value, depth);
                node = child;
            }
        }

        /// <summary>
        /// Marks the database as being written, and restores the version once the aggregate commits.
        /// </summary>
        /// <returns></returns>
        private DisposeAction BufferAggregateStart()
        {
            // The first writer of a nesting overwrites the version header with the end marker so
            // the file reads as mid-write; the version comes back only when the outermost commit
            // runs, so a crash in between leaves the file failing the version check.
            if (Interlocked.Increment(ref _nestedTransactionDepth) == 1)
                WriteMagicNumber();
            return new DisposeAction(() =>
            {
                Aggregate.Current.RegisterCommit(() =>
                {
                    // Only the last committing level restores the header; nested Set or Delete
                    // calls inside one aggregate share a single marked period. If the aggregate
                    // never commits, the depth stays raised and the header keeps the end marker.
                    if (Interlocked.Decrement(ref _nestedTransactionDepth) == 0)
                        lock (_driverLock)
                            WriteMetadata();
                });
            });
        }

        /// <summary>
        /// Updates whatever is necessary at the leaf.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="cursor">The cursor.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="node">The node.</param>
        /// <param name="index">The index.</param>
        /// <param name="depth">The depth.</param>
        /// <returns></returns>
        private (Bitfield node, bool isNew) UpdateFromLeaf(ReadOnlySpan<byte> key, BitCursor cursor, Bitfield parent, Bitfield node, int index, int depth)
        {
            // The stored key is read into the per-thread buffer; CloneLeafAndTryPushBoth reuses
            // that same buffer content, so nothing may read through it in between.
            node.SeekTo(_stream);
            _stream.ReadAll(GetReadBuffer(), 0, _maximumKeyLength);
            if (KeyCompare(GetReadBuffer().AsSpan(0, _maximumKeyLength), key))
                return UpdateLeaf(index, parent);
            return CloneLeafAndTryPushBoth(cursor, index, node, parent, depth);
        }

        /// <summary>
        /// Allocates a new leaf in place of an existing one with the same key.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        private (Bitfield node, bool isNew) UpdateLeaf(int index, Bitfield parent)
        {
            // An overwrite never reuses the old record: a fresh leaf is pointed at the end of the
            // stream, and the old bytes stay as dead space counted in the overwrite counters.
            var leaf = Bitfield.Create((ulong)_stream.Seek(0, SeekOrigin.End), true);
            ChangeChild(_stream, parent, index, leaf);
            return (leaf, false);
        }

        /// <summary>
        /// Splits an existing leaf holding another key, and allocates a new leaf for the key.
        /// </summary>
        /// <param name="cursor">The cursor of the new key.</param>
        /// <param name="index">The index.</param>
        /// <param name="leaf">The existing leaf.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="depth">The depth.</param>
        /// <returns></returns>
        private (Bitfield node, bool isNew) CloneLeafAndTryPushBoth(BitCursor cursor, int index, Bitfield leaf, Bitfield parent, int depth)
        {
            var existingCursor = KeyToBitCursor(GetReadBuffer());
            // The existing key's cursor is advanced past the levels already walked so both cursors
            // sit at the same depth before comparing.
            for (var i = 0; i < depth; i++)
                existingCursor.GetInt(_nodeBitSize);
            var (newIndex, existingIndex) = DescendCommonPrefix(cursor, ref index, ref parent, existingCursor);
            // One node is added where the two keys first differ; the old leaf moves under it and
            // the new key gets a leaf at the end of the stream, after that node.
            var node = AllocateRootTree(_stream);
            ChangeChild(_stream, parent, index, node);
            ChangeChild(_stream, node, existingIndex, leaf.WithTerminal());
            // The new leaf's offset is taken after the node is appended, so Set writes the record
            // after all new nodes.
            var newLeaf = Bitfield.Create((ulong)_stream.Seek(0, SeekOrigin.End), true);
            ChangeChild(_stream, node, newIndex, newLeaf);
            return (newLeaf, true);
        }

        /// <summary>
        /// Allocates nodes while both keys share the same path.
        /// </summary>
        /// <param name="cursor">The cursor of the new key.</param>
        /// <param name="index">The index in the parent.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="existingCursor">The cursor of the existing key.</param>
        /// <returns>The indexes where both keys differ</returns>
        /// <exception cref="DbmCorruptionException">E0329</exception>
        private (int newIndex, int existingIndex) DescendCommonPrefix(BitCursor cursor, ref int index, ref Bitfield parent, BitCursor existingCursor)
        {
            int newIndex;
            int existingIndex;
            for (; ; )
            {
                try
                {
                    // If a cursor runs out of bits while the keys still match, Value throws; two
                    // distinct keys of at most the maximum length always differ before that.
                    newIndex = cursor.GetInt(_nodeBitSize).Value;
                    existingIndex = existingCursor.GetInt(_nodeBitSize).Value;
                    if (newIndex != existingIndex)
                        break;
                }
                catch (InvalidOperationException e)
                {
                    throw new DbmCorruptionException("E0329", e);
                }
                // Each shared chunk adds one more inner node, so keys with a long common prefix
                // create a chain of mostly empty nodes.
                var node = AllocateRootTree(_stream);
                ChangeChild(_stream, parent, index, node);
                index = newIndex;
                parent = node;
            }
            return (newIndex, existingIndex);
        }

        /// <summary>
        /// Allocates an empty leaf.
        /// </summary>
        /// <param name="cursor">The cursor.</param>
        /// <param name="node">The node.</param>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        private (Bitfield node, bool isNew) AllocateLeaf(BitCursor cursor, Bitfield node, int index)
        {
            // The leaf points at the current end; the caller writes the record there right away,
            // and nothing else may append in between.
            var child = Bitfield.Create((ulong)_stream.Seek(0, SeekOrigin.End), true);
            ChangeChild(_stream, node, index, child);
            return (child, true);
        }

        /// <summary>
        /// Sets the specified key to the specified data.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="data">The data.</param>
        public void Set(scoped ReadOnlySpan<byte> key, scoped ReadOnlySpan<byte> data)
        {
            lock (_driverLock)
            {
                using var _ = BufferAggregateStart();
                var (node, isNew) = DescendTree(key);
                node.SeekTo(_stream);
                _stream.Write(key);
                // Keys shorter than the maximum are padded with zeros to a fixed width, so the
                // length prefix always starts at the same distance from the leaf offset.
                _stream.Write(_keySpace, 0, _maximumKeyLength - key.Length);
                _stream.WriteVariableSize((ulong)data.Length);
                _stream.Write(data);
                // Only new keys raise the entry count; an overwrite counts the new data length as
                // overwritten bytes.
                if (isNew)
                    SetEntriesCount(EntriesCount + 1);
                else
                {
                    SetOverwrittenBytesCount(OverwrittenBytesCount + (ulong)data.Length);
                    SetOverwrittenEntriesCount(OverwrittenEntriesCount + 1);
                }
                // Records are padded to an even position: 1 or 2 zero bytes, e.g. position 101
                // gets 1 byte and position 100 gets 2, so at least one zero byte always follows
                // the data.
                var endMarkerSkipLength = 2 - _stream.Position % 2;
                _stream.Write(_zeroBuffer, 0, (int)endMarkerSkipLength);
                // After padding the position must be even; an odd position means the write did not
                // land where expected.
                if (_stream.Position % 2 != 0)
                    throw new InvalidOperationException("Internal DB corruption");
                _.Commit();
            }
        }

        /// <summary>
        /// Seeks key if it exists
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="childIndex">Index of the child.</param>
        /// <returns></returns>
        /// <exception cref="DbmCorruptionException">E0378</exception>
        private bool SeekKey(scoped ReadOnlySpan<byte> key, out Bitfield parent, out int childIndex)
        {
            var node = RootNode();
            // If the root lookup yields nothing, parent stays at offset 0 and childIndex at 0;
            // callers use them only when true is returned.
            parent = Bitfield.Create(0, false);
            childIndex = 0;
            var cursor = KeyToBitCursor(key);
            for (; ; )
            {
                var nextValue = cursor.GetInt(_nodeBitSize);
                // A key with no bits left while still descending is reported as absent rather than
                // as corruption.
                if (nextValue == null)
                    return false;
                childIndex = nextValue.Value;
                parent = node;
                node = GetChild(_stream, node, nextValue.Value);
                if (node.IsTerminal())
                {
                    if (!node.SeekTo(_stream))
                        throw new DbmCorruptionException("E0378");
                    _stream.ReadAll(GetReadBuffer(), 0, _maximumKeyLength);
                    return KeyCompare(GetReadBuffer().AsSpan(0, _maximumKeyLength), key);
                }
                if (node.IsZero())
                    return false;
            }
        }

        private bool SeekKey(scoped ReadOnlySpan<byte> key)
            => SeekKey(key, out var _, out var _);

        /// <summary>
        /// Tries the get.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public bool TryGet(scoped ReadOnlySpan<byte> key, out ReadOnlyMemory<byte> data)
        {
            lock (_driverLock)
            {
                ReadOnlyMemory<byte>? result;
                if (SeekKey(key))
                    result = ReadData();
                else
                    result = null;
                data = result.GetValueOrDefault();
                return result.HasValue;
            }
        }

        /// <summary>
        /// Deletes the specified key if it exists.
        /// </summary>
        /// <param name="key">The key. </param>
        public void Delete(scoped ReadOnlySpan<byte> key)
        {
            lock (_driverLock)
            {
                using var _ = BufferAggregateStart();
                // A deleted key still gets a leaf, so deleting a key that was never stored also
                // adds a record and raises the entry count.
                var (node, isNew) = DescendTree(key);
                node.SeekTo(_stream);
                _stream.Write(key);
                _stream.Write(_keySpace, 0, _maximumKeyLength - key.Length);
                // A delete writes a record whose length is ulong.MaxValue; ReadData turns that
                // into no value, so the key reads as missing and enumeration skips it.
                _stream.WriteVariableSize(ulong.MaxValue);
                var endMarkerSkipLength = 2 - _stream.Position % 2;
                _stream.Write(_zeroBuffer, 0, (int)endMarkerSkipLength);
                if (_stream.Position % 2 != 0)
                    throw new DbmCorruptionException("E0462");
                _.Commit();
            }
        }

        /// <summary>
        /// Reads the data from current stream position
        /// </summary>
        /// <returns></returns>
        private ReadOnlyMemory<byte>? ReadData()
        {
            try
            {
                var length = _stream.ReadVariableSizeLong();
                if (length == ulong.MaxValue)
                    return default;
                // A length over int.MaxValue or a truncated read ends up as corruption through the
                // catch below.
                var dataLength = (int)length!.Value;
                var data = new byte[dataLength];
                _stream.ReadAll(data, 0, dataLength);
                return data;
            }
            catch (Exception e)
            {
                throw new DbmCorruptionException("E0485", e);
            }
        }

        /// <summary>
        /// Enumerates all entries
        /// </summary>
        /// <returns></returns>
        public IEnumerable<(ReadOnlyMemory<byte> Key, ReadOnlyMemory<byte> Value)> Enumerate()
        {
            return EnumerateNodes(RootNode());
        }

        /// <summary>
        /// Flushes the underlying stream
        /// </summary>
        void IDbm.Flush()
        {
            _stream.Flush();
        }

        /// <summary>
        /// Clears the database
        /// </summary>
        public void Reset()
        {
            lock (_driverLock)
            {
                SetEntriesCount(0);
                SetOverwrittenEntriesCount(0);
                SetOverwrittenBytesCount(0);
                _stream.SetLength(_startOffset);
                InitializeDatabase();
            }
        }

        /// <summary>
        /// Enumerates entries below the given node
        /// </summary>
        /// <param name="node">The node.</param>
        private IEnumerable<(ReadOnlyMemory<byte> Key, ReadOnlyMemory<byte> Data)> EnumerateNodes(Bitfield node)
        {
            // The child table is read under the lock, but the walk below is lazy, so each leaf is
            // read later under its own lock and may see later writes.
            Bitfield[] list;
            lock (_driverLock)
            {
                node.SeekTo(_stream);
                list = Bitfield.ReadTable(_stream, _offsetByteSize);
            }
            // Leaves of a node are returned before the subtrees below it, so the order follows
            // tree layout, not key order.
            return EnumerateNodes(list).Concat(EnumerateTrees(list));
        }

        /// <summary>
        /// Enumerates only nodes, not recursing further
        /// </summary>
        /// <param name="list">The list.</param>
        /// <returns></returns>
        private IEnumerable<(ReadOnlyMemory<byte> Key, ReadOnlyMemory<byte> Data)> EnumerateNodes(IEnumerable<Bitfield> list)
        {
            foreach (var child in list.Where(n => n.IsTerminal()))
            {
                byte[] key;
                ReadOnlyMemory<byte>? data;
                lock (_driverLock)
                {
                    child.SeekTo(_stream);
                    key = new byte[_maximumKeyLength];
                    _stream.ReadAll(key, 0, key.Length);
                    data = ReadData();
                }
                if (data != null)
                    yield return (key, data.Value);
            }
        }

        /// <summary>
        /// Enumerates trees only, skipping node enumeration
        /// </summary>
        /// <param name="list">The list.</param>
        /// <returns></returns>
        private IEnumerable<(ReadOnlyMemory<byte> Key, ReadOnlyMemory<byte> Data)> EnumerateTrees(IEnumerable<Bitfield> list) =>
            list.Where(n => !n.IsZero() && !n.IsTerminal()).SelectMany(child => EnumerateNodes(child));

        /// <summary>
        /// Determine of the specified key exists.
        /// </summary>
        /// <param name="hashKey">The key hash.</param>
        /// <returns></returns>
        public bool Contains(byte[] hashKey)
        {
            lock (_driverLock)
                return SeekKey(hashKey);
        }

        /// <summary>
        /// Removes the specified key hash.
        /// </summary>
        /// <param name="hashKey">The key hash.</param>
        public void Remove(byte[] hashKey)
        {
            // Removal clears the parent's pointer; the record stays in the stream and the counters
            // are left unchanged.
            lock (_driverLock)
            {
                if (SeekKey(hashKey, out var parent, out var childIndex))
                    ChangeChild(_stream, parent, childIndex, Bitfield.Empty);
            }
        }

        /// <summary>
        /// Disposes this database.
        /// </summary>
        public void Dispose()
        {
            this.DisposeSurrogate();
        }

        /// <summary>
        /// Runs an action on dispose, only once committed
        /// </summary>
        [LightDispose]
        private sealed class DisposeAction : IAutoDisposable, IDisposable
        {
            private readonly Action _action;
            private bool _committed;

            public DisposeAction(Action action)
            {
                _action = action;
            }

            public void LightDispose(bool disposing)
            {
                // The action runs only after Commit; if an exception leaves a Set or Delete before
                // Commit, the header keeps the end marker.
                if (_committed)
                    _action();
            }

            /// <summary>
            /// Marks the action to be run on dispose.
            /// </summary>
            public void Commit()
            {
                _committed = true;
            }

            /// <summary>
            /// Marks the action to be run on dispose and returns the given result.
            /// </summary>
            public TResult CommitAndReturn<TResult>(TResult result)
            {
                _committed = true;
                return result;
            }

            public void Dispose()
            {
                this.DisposeSurrogate();
            }
        }
    }
}

// Stand-in for the VirtualList library's VirtualReadOnlyList (not served by a package registry): a
// read-only list of known length whose items are read from a reader block by block, when first asked
// for, and kept.
using System.Collections;

namespace VirtualList;

public class VirtualReadOnlyList<T> : IReadOnlyList<T>
{
    private readonly Func<int, int, IEnumerable<T>> _read;
    private readonly int _blockSize;
    private readonly Dictionary<int, T[]> _blocks = new();

    public VirtualReadOnlyList(IVirtualListReader<T> reader, int count, int blockSize)
        : this(reader.Get, count, blockSize)
    {
    }

    public VirtualReadOnlyList(Func<int, int, IEnumerable<T>> read, int count, int blockSize)
    {
        _read = read ?? throw new ArgumentNullException(nameof(read));
        ArgumentOutOfRangeException.ThrowIfNegative(count);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(blockSize);
        Count = count;
        _blockSize = blockSize;
    }

    public int Count { get; }

    public T this[int index]
    {
        get
        {
            if ((uint)index >= (uint)Count)
                throw new ArgumentOutOfRangeException(nameof(index));
            var block = GetBlock(index / _blockSize);
            var inBlock = index % _blockSize;
            if (inBlock >= block.Length)
                throw new InvalidOperationException($"The reader gave fewer items than the list's length ({index})");
            return block[inBlock];
        }
    }

    private T[] GetBlock(int blockIndex)
    {
        lock (_blocks)
        {
            if (_blocks.TryGetValue(blockIndex, out var block))
                return block;
            var offset = blockIndex * _blockSize;
            block = _read(offset, Math.Min(_blockSize, Count - offset)).ToArray();
            _blocks[blockIndex] = block;
            return block;
        }
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (var i = 0; i < Count; i++)
            yield return this[i];
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

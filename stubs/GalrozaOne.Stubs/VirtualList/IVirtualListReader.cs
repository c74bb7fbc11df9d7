// Stand-in for the VirtualList library's IVirtualListReader (not served by a package registry):
// reads a range of a list whose items are produced on demand.
namespace VirtualList;

public interface IVirtualListReader<out T>
{
    /// <summary>Returns the items from offset, at most count of them.</summary>
    IEnumerable<T> Get(int offset, int count);
}

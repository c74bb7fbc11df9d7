// Stand-in for the DiscUtils.Swap package's SwapFileSystem (not served by a package registry): the type
// the DiscUtils plug-in tests file systems against (a swap area has nothing to list). No swap detector
// is registered with FileSystemManager in this build, so no instance of it is ever detected.
namespace DiscUtils.Swap;

public abstract class SwapFileSystem : DiscFileSystem
{
    protected SwapFileSystem(DiscFileSystemOptions options) : base(options)
    {
    }
}

// Stand-in for the DiscUtils.Fat package's FatFileSystem (not served by a package registry at the
// DiscUtils.Core version in use): the type the DiscUtils plug-in tests file systems against. No FAT
// reader is registered with FileSystemManager in this build, so no instance of it is ever detected.
namespace DiscUtils.Fat;

public abstract class FatFileSystem : DiscFileSystem
{
    protected FatFileSystem(DiscFileSystemOptions options) : base(options)
    {
    }
}

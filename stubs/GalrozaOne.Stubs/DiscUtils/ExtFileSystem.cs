// Stand-in for the DiscUtils.Ext package's ExtFileSystem (not served by a package registry): the type
// the DiscUtils plug-in tests file systems against. No ext2/3/4 reader is registered with
// FileSystemManager in this build, so no instance of it is ever detected.
namespace DiscUtils.Ext;

public abstract class ExtFileSystem : DiscFileSystem
{
    protected ExtFileSystem(DiscFileSystemOptions options) : base(options)
    {
    }
}

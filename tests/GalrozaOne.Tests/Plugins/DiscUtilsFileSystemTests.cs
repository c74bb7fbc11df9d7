using System.IO;
using System.Linq;
using System.Text;
using DiscUtils.Iso9660;
using GalrozaOne.DiscUtilsFileSystem;
using GalrozaOne.IO.FS9;
using Xunit;

namespace GalrozaOne.Tests.Plugins;

public class DiscUtilsFileSystemTests
{
    [Fact]
    public void AnIsoImageIsListedAndAFileInItReadBack()
    {
        var builder = new CDBuilder { VolumeIdentifier = "TEST" };
        builder.AddFile(@"docs\readme.txt", Encoding.ASCII.GetBytes("from the image"));
        var iso = new MemoryStream();
        builder.Build(iso);
        iso.Position = 0;

        using var fs = new DiscUtilsFileSystem.DiscUtilsFileSystem(null, null, new DiskStream("image", iso));
        var partition = EntryPath.Relative("image", "Partition1");
        Assert.Equal(new[] { "docs" }, fs.GetChildren(partition).Select(p => p.Name));
        var file = Assert.Single(fs.GetChildren(partition / "docs"));
        using var reader = new StreamReader(fs.Open(file));
        Assert.Equal("from the image", reader.ReadToEnd());
    }
}

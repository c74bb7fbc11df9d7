/*
 * Round-trips files through TarFileSystem9 on a MemoryStream. One instance writes entries and is
 * disposed to finish the archive; a second instance reads the rewound stream. ownsStream false
 * keeps the MemoryStream usable after the writer is disposed. The cases cover folders implied by
 * file paths, a writer given a catalog name, and writes interleaved with reads in one instance.
 */
using System.IO;
using System.Linq;
using System.Text;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Tar;
using Xunit;

namespace GalrozaOne.Tests.Common;

public class TarFileSystemTests
{
    [Fact]
    public void ATarWrittenThroughTheFileSystemIsReadBack()
    {
        var archive = new MemoryStream();
        using (var writer = new TarFileSystem9(archive, ownsStream: false))
        {
            using (var stream = writer.Create(EntryPath.Relative("dir", "a.txt")))
                stream.Write("first"u8);
            using (var stream = writer.Create(EntryPath.Relative("b.bin")))
                stream.Write(new byte[] { 0, 1, 2 });
        }

        archive.Position = 0;
        using var reader = new TarFileSystem9(archive, ownsStream: false);
        // Only top-level names are listed. dir appears as a folder because a file was created
        // under it. Sorting makes the check independent of the order in the archive.
        Assert.Equal(new[] { "b.bin", "dir" }, reader.GetChildren(EntryPath.Relative()).Select(p => p.Name).OrderBy(n => n));
        using var text = new StreamReader(reader.Open(EntryPath.Relative("dir", "a.txt")));
        Assert.Equal("first", text.ReadToEnd());
    }

    [Fact]
    public void ATarWrittenUnderACatalogNameKeepsItsFolders()
    {
        var archive = new MemoryStream();
        // The catalog name passed to the writer must not show up as a top-level folder; only dir
        // is listed at the root.
        using (var writer = new TarFileSystem9(archive, null, "storage", ownsStream: false))
        using (var stream = writer.Create(EntryPath.Relative("dir", "list.txt")))
            stream.Write("first"u8);

        archive.Position = 0;
        using var reader = new TarFileSystem9(archive, ownsStream: false);
        Assert.Equal(new[] { "dir" }, reader.GetChildren(EntryPath.Relative()).Select(p => p.Name));
    }

    [Fact]
    public void FilesWrittenAfterAReadFromTheSameTarAreAppendedAtItsEnd()
    {
        var archive = new MemoryStream();
        using (var writer = new TarFileSystem9(archive, ownsStream: false))
        {
            writer.Write(EntryPath.Relative("a.txt"), "first");
            // This read moves within the shared stream, yet the next write must still be appended
            // after a.txt rather than placed where the read stopped.
            writer.Read(EntryPath.Relative("a.txt"));
            writer.Write(EntryPath.Relative("b.txt"), "second");
            writer.Read(EntryPath.Relative("a.txt"));
        }

        archive.Position = 0;
        using var reader = new TarFileSystem9(archive, ownsStream: false);
        Assert.Equal("first", Encoding.UTF8.GetString(reader.Read(EntryPath.Relative("a.txt"))));
        Assert.Equal("second", Encoding.UTF8.GetString(reader.Read(EntryPath.Relative("b.txt"))));
    }
}

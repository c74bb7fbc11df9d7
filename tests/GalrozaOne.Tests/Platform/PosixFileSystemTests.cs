/*
 * Exercises UnifiedFileSystem9.Local on a fresh temporary folder per test, which Dispose deletes
 * recursively. The tests cover listing, reading and creating files, reading a stream after one of
 * its forks is disposed, the exception for a missing entry, and a move that overwrites. Paths are
 * built with EntryPath.FromUnix and the / operator, while setup and checks go through System.IO,
 * so both APIs must see the same files on disk.
 */
using System;
using System.IO;
using System.Linq;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using Xunit;

namespace GalrozaOne.Tests.Platform;

public class PosixFileSystemTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("galroza-fs9-").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public void TheLocalFileSystemListsReadsAndWritesAFolder()
    {
        File.WriteAllText(Path.Combine(folder, "a.txt"), "hello");
        Directory.CreateDirectory(Path.Combine(folder, "sub"));
        var fs = UnifiedFileSystem9.Local;
        var root = EntryPath.FromUnix(folder);

        // Sorted because only the set of names is checked, not the order the listing returns them
        // in.
        var names = fs.GetChildren(root).Select(p => p.Name).OrderBy(n => n).ToArray();
        Assert.Equal(new[] { "a.txt", "sub" }, names);

        using (var reader = new StreamReader(fs.Open(root / "a.txt")))
            Assert.Equal("hello", reader.ReadToEnd());

        // Create makes b.txt inside the existing sub folder; the writer is disposed before
        // System.IO reads the bytes back.
        using (var writer = fs.Create(root / "sub" / "b.txt"))
            writer.Write(new byte[] { 1, 2, 3 });
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(folder, "sub", "b.txt")));
    }

    [Fact]
    public void TheMainForkOfAnOpenStreamMayBeDisposedWhileTheStreamIsRead()
    {
        File.WriteAllText(Path.Combine(folder, "a.txt"), "hello");
        var fs = UnifiedFileSystem9.Local;
        using var stream = fs.Open(EntryPath.FromUnix(folder) / "a.txt");
        // The main-data fork is opened from the open stream and disposed at once; the stream it
        // came from must still read its whole content.
        using (fs.OpenFork(stream, EntryForkID.MainData)) { }
        Assert.Equal("hello", new StreamReader(stream).ReadToEnd());
    }

    [Fact]
    public void OpeningAMissingEntryRaisesNotFound()
    {
        var fs = UnifiedFileSystem9.Local;
        // The Open call for an absent path must throw the file system's own not-found exception
        // rather than return.
        Assert.Throws<FileSystem9EntryNotFoundException>(() => fs.Open(EntryPath.FromUnix(folder) / "missing.txt"));
    }

    [Fact]
    public void MovingWithOverwriteReplacesTheTarget()
    {
        File.WriteAllText(Path.Combine(folder, "a.txt"), "new");
        File.WriteAllText(Path.Combine(folder, "b.txt"), "old");
        var fs = UnifiedFileSystem9.Local;
        var root = EntryPath.FromUnix(folder);
        // Without the Overwrite option the existing b.txt would be in the way; with it, a.txt
        // disappears and b.txt holds a.txt's text.
        fs.Move(root / "a.txt", root / "b.txt", EntryMoveOptions.Overwrite);
        Assert.False(File.Exists(Path.Combine(folder, "a.txt")));
        Assert.Equal("new", File.ReadAllText(Path.Combine(folder, "b.txt")));
    }
}

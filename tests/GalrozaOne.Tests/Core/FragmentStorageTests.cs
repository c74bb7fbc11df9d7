/*
 * Exercises the fragment file system, an encrypted and versioned store. It is written through the
 * unified file system, confined by ChrootFileSystem9 to a storage subfolder. Each test works in a
 * temporary folder that Dispose deletes. OpenStorage builds a new instance over the same folder on
 * every call, so a reopened store sees only what was written to disk. The cases cover recursive
 * backup and restore, two versions of one file, a different key, delayed purges, a backing name
 * without a version, and a keyring round trip.
 */
using System;
using System.IO;
using System.Linq;
using GalrozaOne.Backup.Storage.IO.FS9;
using GalrozaOne.Backup.Storage.IO.FS9.Fragment;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Security.Keyrings;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.Security.Key;
using Xunit;

namespace GalrozaOne.Tests.Core;

public class FragmentStorageTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("galroza-fragments-").FullName;
    private readonly AccountName account = AccountName.Create(null, "tester", null);
    /// <summary>
    /// Seed 1 gives the same key to every test, so separate OpenStorage calls read each other's
    /// data.
    /// </summary>
    private static readonly byte[] Key = RandomBytes(1024, 1); // an account data key is 1024 bytes

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>
    /// Directory.CreateDirectory does not fail on an existing folder, so calling Sub again for the
    /// same name is allowed.
    /// </summary>
    private string Sub(string name) => Directory.CreateDirectory(Path.Combine(folder, name)).FullName;

    // the storage as the code opens it: the unified file system, confined to the storage folder, under the fragment file system
    private IFileSystem9 OpenStorage(byte[] key)
    {
        // FromUnix of the absolute temporary path makes the storage subfolder the root that the
        // fragment layer writes into.
        var storage = ChrootFileSystem9.Create(StorageFileSystem9Factory.CreateFileSystem9(null, null), EntryPath.FromUnix(Path.Combine(folder, "storage")), false)!;
        return StorageFileSystem9Factory.CreateRawFragment(account, storage,
            new FragmentFileSystemParameters { EncryptionKey = new RawEncryptionKeyspan(key), FragmentSize = 4096, ImmediateFragmentSize = 100 });
    }

    [Fact]
    public void AFolderBackedUpIntoFragmentsIsRestoredByteForByte()
    {
        var source = Sub("source");
        // Every test creates the storage folder before opening the store over it.
        Sub("storage");
        var secret = "The plain text of a file that only the key may read."u8.ToArray();
        var large = RandomBytes(10_000, 7);
        File.WriteAllBytes(Path.Combine(source, "secret.txt"), secret);
        File.WriteAllBytes(Path.Combine(source, "empty.bin"), Array.Empty<byte>());
        File.WriteAllBytes(Path.Combine(Sub("source/sub"), "large.bin"), large);

        var local = StorageFileSystem9Factory.CreateFileSystem9(null, null);
        // Recurse copies the whole tree into backup, including the empty file and the sub folder.
        Assert.True(local.Copy(EntryPath.FromUnix(source), null, OpenStorage(Key), EntryPath.Relative("backup"), null, EntryCopyOptions.Recurse));
        var restored = Path.Combine(folder, "restored");
        // A fresh OpenStorage instance reads the backup, so the restored bytes come from what was
        // persisted.
        Assert.True(OpenStorage(Key).Copy(EntryPath.Relative("backup"), null, local, EntryPath.FromUnix(restored), null, EntryCopyOptions.Recurse));

        Assert.Equal(secret, File.ReadAllBytes(Path.Combine(restored, "secret.txt")));
        Assert.Empty(File.ReadAllBytes(Path.Combine(restored, "empty.bin")));
        Assert.Equal(large, File.ReadAllBytes(Path.Combine(restored, "sub", "large.bin")));
        // More than one backing file is expected. No file may contain the first 20 plain-text
        // bytes, which shows the text is not stored as written.
        var stored = Directory.GetFiles(Path.Combine(folder, "storage"), "*", SearchOption.AllDirectories);
        Assert.True(stored.Length > 1);
        Assert.All(stored, f => Assert.False(Contains(File.ReadAllBytes(f), secret[..20])));
    }

    [Fact]
    public void ASecondVersionOfAFileKeepsTheFirstReadable()
    {
        Sub("storage");
        var path = EntryPath.Relative("docs", "report.bin");
        var first = RandomBytes(9_000, 2);
        var second = (byte[])first.Clone();
        // XOR with 0xFF flips only byte 8,500, so the two versions differ in a single byte near
        // the end.
        second[8_500] ^= 0xFF;
        // Two version stamps one day apart, in UTC.
        DateTime monday = new(2026, 3, 2, 8, 0, 0, DateTimeKind.Utc), tuesday = monday.AddDays(1);
        var storage = OpenStorage(Key);
        using (var stream = storage.Create(path, monday))
            stream.Write(first);
        using (var stream = storage.Create(path, tuesday))
            stream.Write(second);

        var reopened = OpenStorage(Key);
        // GetVersions returns a nullable; ordering the versions makes the check independent of
        // listing order.
        Assert.Equal(new[] { monday, tuesday }, reopened.GetVersions(path)!.Value.Select(v => v.Version).OrderBy(v => v));
        Assert.Equal(first, reopened.Read(path, monday));
        Assert.Equal(second, reopened.Read(path, tuesday));
        // With no version given, Read returns the newest one, which is tuesday's.
        Assert.Equal(second, reopened.Read(path));
    }

    [Fact]
    public void AnotherKeyCannotReadTheStoredData()
    {
        Sub("storage");
        var path = EntryPath.Relative("secret.txt");
        // Written with the shared key; the read below uses a key made from seed 3.
        using (var stream = OpenStorage(Key).Create(path))
            stream.Write("only for the right key"u8);

        // the backing names are encrypted with the key: under another key the entry is not there
        Assert.Throws<FileSystem9EntryNotFoundException>(() => OpenStorage(RandomBytes(1024, 3)).Read(path));
    }

    [Fact]
    public void AnAfternoonPurgeWaitsForItsHour()
    {
        Sub("storage");
        var path = EntryPath.Relative("old.bin");
        var version = new DateTime(2026, 3, 2, 8, 0, 0, DateTimeKind.Utc);
        var storage = OpenStorage(Key);
        using (var stream = storage.Create(path, version))
            stream.Write(RandomBytes(500, 4));
        var purge = (IPurgeFileSystem9)storage;
        // The purge is queued with a time of 15:00. Processing at 9:00 must handle nothing and
        // return 0; processing at 16:00 must return a positive count.
        purge.Purge(new[] { new AnyVersion(path, version) }, new DateTime(2026, 3, 2, 15, 0, 0));

        Assert.Equal(0, purge.ProcessPendingPurges(new DateTime(2026, 3, 2, 9, 0, 0)));
        Assert.True(purge.ProcessPendingPurges(new DateTime(2026, 3, 2, 16, 0, 0)) > 0);
    }

    [Fact]
    public void AStoreFileNameWithoutAVersionParsesAsNoVersion()
    {
        // a name without a dot, as the store's "parameters" file beside the root entries
        var (_, version, flags, _) = FragmentFileSystem9.ParseBackingFileName("parameters");
        Assert.Null(version);
        Assert.Equal(FragmentEntryVersionFlags.None, flags);
    }

    [Fact]
    public void ADataKeyKeptInAPasswordKeyringComesBackWithThatPassword()
    {
        var password = new AuthenticationKey("pw");
        // a keyring without SCRAM keys is kept in the password-derived form
        var keyrings = new KeyringsPair(password.AsSecureString, null);
        // The private keyring is serialized, then deserialized with the same password, and its
        // data key must match byte for byte.
        var loaded = KeyringsSerializer.Default.DeserializePrivate(KeyringsSerializer.Default.Serialize(keyrings.PrivateKeyring), password);
        Assert.Equal(keyrings.PrivateKeyring.DataKey.ToArray(), loaded.DataKey.ToArray());
    }

    private static byte[] RandomBytes(int count, int seed)
    {
        var bytes = new byte[count];
        // A fixed seed gives the same byte sequence each time, so the test data is repeatable.
        new Random(seed).NextBytes(bytes);
        return bytes;
    }

    /// <summary>
    /// Span IndexOf finds part as a contiguous run anywhere in data.
    /// </summary>
    private static bool Contains(byte[] data, byte[] part) => data.AsSpan().IndexOf(part) >= 0;
}

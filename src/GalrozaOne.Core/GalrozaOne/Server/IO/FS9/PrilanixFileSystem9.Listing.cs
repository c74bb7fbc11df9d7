/*
 * Lists file-system contents in two ways: by walking an IFileSystem9 tree recursively for file
 * paths and version timestamps, and by paging a remote listing through client requests. Several
 * one-line static helpers project tuples, descriptors and content types for use elsewhere in the
 * class. EnumerateDataForkInformation reports the main data fork's size for one resolved entry.
 */
#region
using System.Net.Mime;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Security;
using GalrozaOne.Server.Objects;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
#endregion
namespace GalrozaOne.Server.IO.FS9;

partial class PrilanixFileSystem9
{
    /// <summary>
    /// Depth-first recursion: a child with no versions (null) is skipped, a child whose version
    /// list is empty or whose first version is a directory is descended into, and any other child
    /// yields its path with that first version's timestamp.
    /// </summary>
    private static IEnumerable<ValueTuple<EntryPath, DateTime>> EnumerateEntries(IFileSystem9 fileSystem, EntryPath path)
    {
        foreach (var childPath in fileSystem.GetChildren(path, EntryAccess.Metadata, null, null))
        {
            var versions = fileSystem.GetLatestVersions(childPath, EntryAccess.Metadata, null, null);
            if (versions == null)
                continue;
            if (versions.Value.Length == 0 || versions.Value[0].IsDirectory)
                foreach (var version in EnumerateEntries(fileSystem, childPath))
                    yield return version;
            else
                yield return (childPath, versions.Value[0].Version);
        }
    }

    /// <summary>
    /// Compares the exact media type string, so parameters such as charset do not affect the
    /// result.
    /// </summary>
    private static bool IsNotNewtonsoftJson(ContentType c)
    {
        return c.MediaType != "application/json.newtonsoft";
    }

    private static string FormatContentType(ContentType c)
    {
        return c.ToString();
    }

    private static EntryPath GetSecondPath((AnyPath Proxy, EntryPath Path) p)
    {
        return p.Path;
    }

    private static EntryPath RemoveFirstFiveCharacters(EntryPath p)
    {
        return p[5..];
    }

    private static EntryPath RemoveFirstFiveSegments(EntryPath p)
    {
        return p[5..];
    }

    private static (string, string, string) GetNameParts((PrilanixEntryPath Descriptor, byte[] Data) action)
    {
        return action.Descriptor.GetIdentityParts();
    }

    private static (EntryPath Path, byte[] Data) PairWithBytes((PrilanixEntryPath Descriptor, byte[] Data) action)
    {
        return (action.Descriptor.GetSubPath(), action.Data);
    }

    private static EntryPath GetEntryPathOfDescriptor(PrilanixEntryPath d)
    {
        return d.GetSubPath();
    }

    private static (string, string, string) GetNamePartsOfDescriptor(PrilanixEntryPath d)
    {
        return d.GetIdentityParts();
    }

    private static EntryPath GetEntryPathFromDescriptor(PrilanixEntryPath d)
    {
        return d.GetSubPath();
    }

    private static bool HasName(FileInformation f)
    {
        return !f.Name.IsNullOrEmpty();
    }

    private IEnumerable<EntryForkInformation> EnumerateDataForkInformation(AnyPath path, TransactionSource transactionSource, IdentitySource identitySource)
    {
        transactionSource = transactionSource.NonNull();
        var entry = ResolveEntry(GetEntryPath(path), transactionSource, identitySource);
        // When the main fork length is unknown, the physical length is reported instead, and the
        // third argument marks the value as a fallback.
        var length = entry.Size.MainDataForkLength ?? entry.Size.PhysicalLength;
        yield return new EntryForkInformation(EntryForkID.MainData, (ulong?)length, entry.Size.MainDataForkLength == null);
    }

    private IEnumerable<PrilanixEntry> Enumerator(EntryPath path, TransactionSource transactionSource, IdentitySource identitySource)
    {
        // Paths of length zero or one are refused before any request is sent.
        if (path.Length <= 1)
            throw Regular(new NotSupportedException());

        transactionSource = transactionSource.NonNull();

        // Built once, so every page of one enumeration carries the same nonce; fiber 7 gives a
        // prefix of "T0007-" followed by lowercase base32 text from four random bytes.
        var nonce = $"T{Fiber.Current.ID:D4}-{RandomGenerator.GenerateBytes(4).ToBase32String(false).ToLowerInvariant()}";
        // The skip offset advances by the page size: 0, 100000, 200000, and so on.
        for (var skip = 0; ; skip += 100000)
        {
            Log9.WriteDebug($"Getting children for {path} step={skip}");
            var request = new ClientRequest(path, "/?take=100000&skip=" + skip + "&nonce=" + nonce, identitySource, "GET", null);
            request.AddHeader("Accept", "text/plain;q=1,application/json.newtonsoft;q=0.9,*/*;q=0.8");
            using var response = SendTransaction(request, transactionSource);
            var fileSystemEntries = ReadFileInformationList(response, path);
            foreach (var e in fileSystemEntries) yield return CreateEntry(path, e);

            // A short page ends the loop; a page of exactly 100000 entries triggers one more
            // request, which may return nothing.
            if (fileSystemEntries.Length < 100000) break;
        }
    }
}

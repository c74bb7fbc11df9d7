/*
 * Turns each entry under a source folder, either a folder or a .zip package, into a loaded
 * Extension whose files live under a target folder, and can replace it with a newer version from
 * an IExtensionUpdater. DiscoverExtensions walks the source children through Discover, which
 * builds each extension with the path-based CreateExtension and then, while the shared
 * DebugOneShot flag is set, asks the updater through CheckExtensionUpdate. The path-based
 * CreateExtension decides whether to copy or extract, then LoadExtension reads Extension.conf from
 * the result. The name-based CreateExtension, also used by DownloadExtension, fetches an update,
 * loads it through the same path and removes older copies.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;
using static GalrozaOne.Log.Log9;

namespace GalrozaOne.Extension;

public static class ExtensionProvider
{
    private static bool DebugOneShot => debugOneShotLazy.Value;
    private static void DebugOneShotConsumed() => debugOneShotLazy.Value = false;

    /// <summary>
    /// This is shared by every call in this class. While it reads true, each discovered entry is
    /// re-copied or re-extracted and the updater is consulted. Discover sets it to false after a
    /// complete pass. The factory returns true, and UnitsUtility.days(1) is passed as the lazy's
    /// lifetime.
    /// </summary>
    private static readonly ExpiringLazy<bool> debugOneShotLazy = new(() => true, UnitsUtility.days(1));

    /// <summary>
    /// Discovers the extensions.
    /// </summary>
    /// <param name="source">The source root path.</param>
    /// <param name="target">The target root path.</param>
    /// <param name="fs">The file system.</param>
    public static IEnumerable<Extension> DiscoverExtensions(EntryPath source, EntryPath target, IFileSystem9 fs, IExtensionUpdater? extensionUpdater)
    {
        // The target folder is created before the source check, so it exists even when there is no
        // source and an empty sequence is returned.
        if (!fs.Exists(target))
            fs.CreateDirectory(target, access: EntryAccess.Write);

        if (!fs.Exists(source))
            return [];

        return EnumerateExtensions(source, target, fs, extensionUpdater);
    }
    private static IEnumerable<Extension> EnumerateExtensions(EntryPath source, EntryPath target, IFileSystem9 fs, IExtensionUpdater? extensionUpdater) =>
        Discover(source, target, fs, extensionUpdater)
        .Select(pair => pair.Extension).Read();

    /// <summary>
    /// This is an iterator, so nothing runs until it is enumerated. DebugOneShotConsumed is reached
    /// only when enumeration passes the last child, so a caller that stops early leaves the flag
    /// set.
    /// </summary>
    private static IEnumerable<(EntryPath Folder, Extension Extension)> Discover(EntryPath source, EntryPath target, IFileSystem9 fs, IExtensionUpdater? extensionUpdater)
    {
        foreach (var folder in fs.GetChildren(source).Read())
        {
            var sw = Stopwatch.StartNew();
            WriteDebug($"Start {folder.Name}, {DebugOneShot}");
            var extension = CreateExtension(folder, target, fs);
            WriteDebug($"CheckExtension {folder.Name}: {sw.ElapsedMilliseconds} ms");

            // Entries without a loadable Extension.conf are skipped, and no update is sought for
            // them.
            if (extension == null)
                continue;

            extension = CheckExtensionUpdate(extensionUpdater, extension, folder, target, fs);
            WriteDebug($"CheckUpdate {folder.Name}: {sw.ElapsedMilliseconds} ms");
            yield return (folder, extension);
        }

        DebugOneShotConsumed();
    }

    private static Extension? CheckExtensionUpdate(IExtensionUpdater? extensionUpdater,
        Extension extension, EntryPath sourceFolder, EntryPath target, IFileSystem9 fs)
    {
        // With no updater, or once the one-shot flag is cleared, the installed extension is
        // returned without contacting the updater.
        if (extensionUpdater == null || !DebugOneShot)
            return extension;
        return CheckExtensionUpdateInternal(extensionUpdater, extension, sourceFolder, target, fs);
    }

    private static Extension? CheckExtensionUpdateInternal(IExtensionUpdater? extensionUpdater,
        Extension extension, EntryPath sourceFolder, EntryPath target, IFileSystem9 fs)
    {
        var name = extension.Name;
        var version = extension.Version;
        var outputFolder = extension.GetDirectory();
        var downloadFolder = sourceFolder.GetParent();
        // Falls back to the installed extension when no newer version exists, the download does
        // not load or the old copies could not be removed.
        return CreateExtension(name, downloadFolder, sourceFolder, target, fs, version, outputFolder, extensionUpdater) ??
                extension;
    }

    public static Extension? DownloadExtension(string extensionName, EntryPath downloadDirectory, EntryPath targetDirectory, IFileSystem9 fileSystem, IExtensionUpdater? extensionUpdater)
    {
        return CreateExtension(extensionName, downloadDirectory, null, targetDirectory, fileSystem, null, null, extensionUpdater);
    }

    /// <summary>
    /// Returns null when no newer version exists, or when the downloaded one cannot be loaded or
    /// the old copies cannot be cleaned up. checkFolder and outputFolder are the old copies to
    /// delete, and both are null for a fresh download.
    /// </summary>
    private static Extension? CreateExtension(string name, EntryPath folder, EntryPath? checkFolder, EntryPath target, IFileSystem9 fs, Version? currentVersion, EntryPath? outputFolder, IExtensionUpdater? extensionUpdater)
    {
        var sw = Stopwatch.StartNew();
        var downloadedVersion = extensionUpdater.GetUpdate(name, currentVersion);
        WriteDebug($"GetUpdate {name}: {sw.ElapsedMilliseconds} ms");

        // By operator precedence this reads as "no update, or a current version exists and the
        // update is not newer", so a null currentVersion accepts any returned version.
        if (downloadedVersion == null || currentVersion != null && downloadedVersion <= Normalize(currentVersion))
            return null;

        sw.Restart();
        var downloadPath = extensionUpdater.DownloadUpdate(name, downloadedVersion, fs, folder);
        WriteDebug($"DownloadUpdate {name}: {sw.ElapsedMilliseconds} ms");
        // The download is loaded first; the old source and output copies are removed only after it
        // loads, and short-circuiting skips the output removal if the source removal fails, and then
        // null is returned. An output folder shared with the download is kept.
        var extension = CreateExtension(downloadPath, target, fs);
        if (extension != null && (checkFolder == null || fs.TryRemove(checkFolder)) &&
            (outputFolder == null || outputFolder.ToPlatform() == extension.GetDirectory().ToPlatform() || fs.TryRemove(outputFolder)))
            return extension;
        return null;
    }

    private static Version Normalize(Version version) => version.Minor >= 0 && version.Revision >= 0 && version.Build >= 0 ?
        version :
        new Version(version.Major, Normalize(version.Minor), Normalize(version.Build), Normalize(version.Revision));
    private static int Normalize(int v) => v < 0 ? 0 : v;

    /// <summary>
    /// Copies or extracts folder into target/name only when IsExtensionFolderToBeUpdated says so,
    /// then always loads from there, so an earlier extraction is reused. A file entry drops its
    /// extension for the name, e.g. Foo.zip becomes target/Foo, while a folder keeps its name.
    /// </summary>
    private static Extension? CreateExtension(EntryPath folder, EntryPath target, IFileSystem9 fs)
    {
        var sw = Stopwatch.StartNew();

        var sourceFileDescription = fs.GetLatestVersions(folder)?.FirstOrDefault();
        var sourceFile = sourceFileDescription is { IsDirectory: false };
        var fileName = sourceFile ? Path.GetFileNameWithoutExtension(folder.Name) : folder.Name;
        var versionFile = target / fileName;

        // is content refreshed?
        var fullExtract = IsExtensionFolderToBeUpdated(folder, versionFile, fs);

        WriteDebug($"CHECK EXTENSION {folder.Name} MustCreateOrUpdate={fullExtract}, FullExtract={DebugOneShot}, duration={sw.ElapsedMilliseconds} ms");

        if (fullExtract)
        {
            sw.Restart();
            // Only a .zip file is extracted and only a folder is copied recursively. Any other
            // kind of file extracts nothing, and the load then depends on what is already in the
            // target.
            switch (Path.GetExtension(folder.Name).ToLower())
            {
                case ".zip" when sourceFile:
                    ExtractExtensionPackage(folder, versionFile, fs);
                    break;
                default:
                    if (!sourceFile)
                        fs.Copy(folder, null, fs, versionFile, null, EntryCopyOptions.Recurse);
                    break;
            }

            WriteDebug($"Copy/Extract {folder.Name} end: {sw.ElapsedMilliseconds} ms");
        }

        return LoadExtension(versionFile, fs);
    }

    /// <summary>
    /// Forced to true while the one-shot flag is set. Otherwise it is true when nothing exists at
    /// versionFile yet, or when the source's latest Version is greater than the extracted copy's. A
    /// null source Version compares as not greater, so the existing copy is kept.
    /// </summary>
    private static bool IsExtensionFolderToBeUpdated(EntryPath folder, EntryPath versionFile, IFileSystem9 fs)
    {
        if (DebugOneShot)
            return true;

        // are extensions different version?
        var versionEntry = fs.GetLatestVersions(versionFile)?.FirstOrDefault();
        if (versionEntry == null)
            // create extension 
            return true;

        var downloadTime = fs.GetLatestVersions(folder).Value.FirstOrDefault()?.Version;
        var extensionTime = versionEntry.Version;

        // compare version
        if (downloadTime > extensionTime)
            return true;

        return false;
    }

    private static void ExtractExtensionPackage(EntryPath zipPath, EntryPath extensionPath, IFileSystem9 fs)
    {
        // If this check fails nothing is touched, and any previous extraction stays in place.
        if (!ZipUtility.IsSafeZip(zipPath, 10000))
            return;
        // clear folder
        fs.TryRemove(extensionPath);
        // Removing the folder first keeps files dropped from a newer package from surviving; the
        // true argument overwrites any files that remain.
        System.IO.Compression.ZipFile.ExtractToDirectory(zipPath.ToPlatform(), extensionPath.ToPlatform(), true);
    }

    private static Extension? LoadExtension(EntryPath folder, IFileSystem9 fs)
    {
        var serializer = Serializer.CreateIni();
        // string.Equals is ordinal and case-sensitive, so only a file named exactly Extension.conf
        // is found. Without it, or if it fails to load, the folder is not treated as an extension.
        var extensionFile = fs.GetChildren(folder).FirstOrDefault(f => f.Name.Equals("Extension.conf"));
        if (extensionFile == null)
            return null;
        var extensionInfo = fs.Load<ExtensionInfo>(extensionFile, serializer);
        if (extensionInfo == null)
            return null;
        var executablePath = folder / extensionInfo.ExecutableName;
        // The code page defaults to 1252, and a missing version falls back to one derived from the
        // executable's SHA-256 hash.
        return new Extension(extensionInfo.DisplayName, extensionInfo.Interface, executablePath, extensionInfo.CodePage ?? "1252", folder, extensionInfo.Version ?? GetFileVersion(executablePath, fs));
    }

    /// <summary>
    /// Computes the file version from an executable file.
    /// </summary>
    private static Version GetFileVersion(EntryPath executablePath, IFileSystem9 fs)
    {
        using var executable = fs.Open(executablePath, access: EntryAccess.Read);
        using var hash = System.Security.Cryptography.SHA256.Create();
        var fileChecksum = hash.ComputeHash(executable);
        // Masking with int.MaxValue clears the top bit so each part fits a non-negative int, which
        // the Version constructor requires; e.g. 0xFFFFFFFF becomes 2147483647. The result is
        // 0.0.x.y built from the first eight hash bytes, read in machine byte order.
        const long ubit = int.MaxValue;
        return new Version(0, 0, (int)(BitConverter.ToUInt32(fileChecksum, 0) & ubit),
            (int)(BitConverter.ToUInt32(fileChecksum, 4) & ubit));
    }
}

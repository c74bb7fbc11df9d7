/*
 * Stores catalog children as files in a log directory named after name, under root. Each catalog
 * path maps to a subdirectory named by the lowercase base32 SHA1 of its parts. That subdirectory
 * holds a .directory.json record of the original path, plus one file per child, named by the child
 * ID in base32 and holding the child's data. Updates write the record once and then the children.
 * GetDirectories reads the records back with their latest write times.
 */
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Catalog;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Serialization;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

internal sealed class FileSystemEntryCatalog(EntryPath root, string name, IFileSystem9? fs = null) : IFineRawEntryCatalog, IDisposable
{
    private readonly EntryPath _directoryPath = root / EntryPath.GetNice(name + ".Log");
    private readonly IFileSystem9 _fs = fs ?? UnifiedFileSystem9.Local;
    private readonly Serializer _serializer = Serializer.CreateNewtonSoftJsonSerializer();

    /// <summary>
    /// This targets the parent of the log directory, which is root, not the log directory itself.
    /// </summary>
    void IDisposable.Dispose()
    {
        _fs.TryRemove(_directoryPath.GetParent(), EntryAccess.Write);
    }

    /// <summary>
    /// Each part is followed by two zero bytes, so parts such as [ab, c] and [a, bc] hash
    /// differently. The stream is rewound before hashing.
    /// </summary>
    private EntryPath ConvertPath(EntryPath path)
    {
        using var memoryStream = new MemoryStream();
        foreach (var part in path.Parts)
        {
            var data = System.Text.Encoding.UTF8.GetBytes(part);
            memoryStream.Write(data, 0, data.Length);
            memoryStream.WriteByte(0);
            memoryStream.WriteByte(0);
        }
        memoryStream.SeekToBegin();
        return _directoryPath / SHA1.HashData(memoryStream).ToBase32String(false).ToLower();
    }

    IEnumerable<EntryCatalogChild?>? IRawEntryCatalog.GetChildren(EntryPath path)
    {
        EntryPath fsPath = ConvertPath(path);
        if (!_fs.Exists(fsPath, EntryAccess.Read)) return null;
        return GetChildren(fsPath);
    }
    private IEnumerable<EntryCatalogChild?> GetChildren(EntryPath path)
    {
        // The sequence is lazy: each child file is read only during iteration. Its name is decoded
        // from base32 back into the child ID.
        return _fs
                .GetChildren(path,EntryAccess.Read)
                .Where(p => p.Name != ".directory.json")
                .Select(p =>
                {
                    var id = p.Name.FromBase32();
                    var data = _fs.Read(p, null);
                    return EntryCatalogChild.CreateRaw(id, data);
                });
    }
    /// <summary>
    /// Writes a single child into the catalog of the path's parent.
    /// </summary>
    void IFineRawEntryCatalog.Update(EntryPath path, EntryCatalogChild? child)
    {
        UpdateChildren(path.GetParent(), [child]);
    }
    void IFineRawEntryCatalog.Update(EntryPath path, IEnumerable<EntryCatalogChild?>? children)
    {
        UpdateChildren(path, children);
    }
    public void UpdateChildren(EntryPath path, IEnumerable<EntryCatalogChild?>? children)
    {
        EntryPath fsPath = ConvertPath(path);
        var pathPath = fsPath / ".directory.json";
        // The record is written only when it is absent, so the first path saved under a given hash
        // is kept.
        if(!_fs.Exists(pathPath, EntryAccess.Read))
        {
            _fs.Save(path.ShallowClone(), pathPath, _serializer, null, EntryAccess.Write);
        }

        foreach (var child in children)
        {
            WriteData(fsPath, child);
        }
    }
    private void WriteData(EntryPath fsPath, EntryCatalogChild? child)
    {
        if (child == null) return;
        // A sharing violation is retried after a one-second wait. With the limit of 10, the write
        // is tried up to 11 times; the eleventh failure, or any other exception, propagates.
        var retries = 0;

        while (true)
        {
            try
            {
                _fs.Write(fsPath / child.ID.ToBase32String(false).ToLower(), child.Data, EntryAccess.Write);
                break;
            }
            catch (FileSystem9SharingViolationException) when(retries < 10)
            {
            }
            FiberUtility.Sleep(UnitsUtility.Seconds(1));
            retries++;
        }
    }

    IEnumerable<(EntryPath, DateTime)> IFineRawEntryCatalog.GetDirectories()
    {
        if (!_fs.Exists(_directoryPath, EntryAccess.Read))
            yield break;
        foreach (EntryPath entryPath in _fs.GetChildren(_directoryPath, EntryAccess.Read))
        {
            yield return GetDirectoryInformation(entryPath);
        }
    }

    private (EntryPath Path, DateTime LastTouchTime) GetDirectoryInformation(EntryPath path)
    {
        // Single throws unless exactly one latest version is reported. The time falls back to the
        // version value when LastWriteTimeUtc is null.
        var lastVersion = _fs.GetLatestVersions(path, EntryAccess.Read).Value.Single();
        var pathPath = path / ".directory.json";
        using var fileStream = _fs.Open(pathPath, null, EntryAccess.Read);
        return (_serializer.Deserialize<EntryPath>(fileStream)!, lastVersion.LastWriteTimeUtc ?? lastVersion.Version);

    }

    void IFineRawEntryCatalog.Remove(EntryPath path)
    {
        if (path is not null)
        {
            EntryPath fsPath = ConvertPath(path);
            _fs.TryRemove(fsPath, EntryAccess.Write, true);
            _fs.TryRemove(_directoryPath, EntryAccess.Write);
            return;
        }
        // A null path removes the whole log directory instead of one hashed subdirectory.
        _fs.TryRemove(_directoryPath, EntryAccess.Write, true);
    }
}

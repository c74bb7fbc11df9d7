/*
 * Resolves requested fragment versions into version information, and checks stored fragments for
 * corruption. GetFragmentsVersions first asks each fragment entry for its version list directly.
 * It resolves the remaining requests in a second pass grouped by parent folder. Both enumerators
 * are lazy iterators, so lookups, logging, removals and additions to the caller's collections
 * happen only while the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using GalrozaOne.IO;
using GalrozaOne.IO.Factory;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment
{
    public partial class FragmentFileSystem9 : FileSystem9<FragmentEntry>, IServiceProvider, IPurgeFileSystem9, IAuditFileSystem9, IAttributesFileSystem9, ICopyFileSystem9, IFragmentFileSystem9, ICheckFileSystem, IBatchFileSystem9
    {
        /// <summary>
        /// Holds one name string, with the getter and the setter both tagged with the serialized
        /// name "Name".
        /// </summary>
        private sealed class EntryNameHolder
        {
            private string name;

            [Serialize(Name = "Name")]
            public string GetName() => name;

            [Serialize(Name = "Name")]
            public void SetName(string value)
            {
                name = value;
            }
        }

        /// <summary>
        /// Versions found on the direct path are yielded before any from the grouped pass, so
        /// output order can differ from input order: if a/x has a version list and a/y does not,
        /// a/x's versions come first and a/y is resolved later through folder a.
        /// </summary>
        public IEnumerable<FragmentEntryVersionInformation> GetFragmentsVersions(IEnumerable<AnyVersion> anyVersion, TransactionSource transactionSource, IdentitySource identitySource, ICollection<Exception> missingEntries = null)
        {
            var result = new List<AnyVersion>();
            foreach (var version in anyVersion)
            {
                var entry = GetEntryPath(version.Path) as FragmentEntry;
                if (entry == null)
                {
                    result.Add(version);
                    continue;
                }
                var versions = GetVersionList(entry, version.Version, transactionSource, identitySource);
                // A null version list sends the request on to the folder lookup below instead of
                // yielding nothing.
                if (versions != null)
                {
                    foreach (var v in versions)
                        yield return v;
                    continue;
                }
                result.Add(version);
            }
            var versionsByEntry = from v in result
                                  let entryPath = GetEntryPath(v.Path)
                                  let parentPath = entryPath.GetParent()
                                  let key = new { Path = entryPath, Parent = parentPath, Version = v.Version }
                                  group key by parentPath;
            foreach (var g in versionsByEntry)
            {
                var folder = GetExistingEntry(g.Key, transactionSource, identitySource);
                // The parent's children are listed once and keyed by name, so many requests under
                // one folder cost a single listing.
                var fragments = EnumerateChildEntries(folder, null, transactionSource, identitySource).ToSafeDictionary(e => e.Name);
                foreach (var version in g)
                {
                    // missingEntries is optional; absent entries are recorded only when a caller
                    // supplies it.
                    if (!fragments.TryGetValue(version.Path.Name, out var fragment))
                    {
                        missingEntries?.Add(new FileSystem9EntryNotFoundException("Entry not found", version.Path));
                        continue;
                    }
                    // A fragment that exists but lacks the requested version is reported apart
                    // from a missing fragment, with the version attached as exception data.
                    if (!GetVersionsByDate(fragment, transactionSource, identitySource).TryGetValue(version.Version, out var versionInformation))
                    {
                        missingEntries?.Add(new FileSystem9EntryNotFoundException("Parse version not found", version.Path)
                                .WithData("version", version.Version));
                        continue;
                    }
                    foreach (var v in versionInformation)
                        yield return v;
                }
            }
        }

        private IEnumerable<FileSystemCheck> GetFragmentChecks(EntryPath path, DateTime createdAfter, FileSystemCheckOptions options, ICollection<EntryPath> corruptedPaths)
        {
            var fragmentChanged = GetLatestWriteTime(path);
            // Fragments last written before createdAfter are skipped without being opened.
            if (fragmentChanged < createdAfter)
                yield break;
            var serializer = new BinarySerializer(false);
            EncryptionInformation encryptionInformation;
            using (var stream = GetInnerFileSystem().Open(path, null, EntryAccess.Read, null, null))
                encryptionInformation = serializer.SafeDeserialize<EncryptionInformation>(stream);
            // A stored algorithm means the fragment is not reported; a null deserialization result
            // or a null algorithm both lead to the corruption path.
            if (encryptionInformation?.Algorithm != null)
                yield break;
            var runTime = PlatformProvider.GetImplementation<IRuntimeInformationProvider>();
            // On a supported runtime the corruption is logged and reported; otherwise the iterator
            // throws and yields no check.
            if (runTime.IsDotNetRunTimeVersionSupported)
                Log9.WriteError($"Fragment {path} was corrupted");
            else
                throw new InvalidOperationException("dotnet runtime has changed");
            var fileSystemCheck = options.Check(this, $"{options.Directory.LiteralUri}: fragment {path} (created on {GetInnerFileSystem().GetLatestVersions(path, EntryAccess.Read, null, null)?.First().CreationTimeUtc?.ToIsoString()}) was corrupted", Log9Level.Error, FileSystemCheckFlags.Corrupted);
            // Only a fixed check deletes the fragment from the inner file system and drops it from
            // the caller's corruptedPaths.
            if (fileSystemCheck.Fixed)
            {
                GetInnerFileSystem().Remove(path, EntryAccess.Write, false, null, null);
                corruptedPaths.Remove(path);
            }
            yield return fileSystemCheck;
        }
    }
}

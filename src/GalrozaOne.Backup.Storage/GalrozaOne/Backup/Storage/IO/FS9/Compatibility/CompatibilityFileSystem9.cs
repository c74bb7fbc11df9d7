using GalrozaOne.Collections;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.IO.FS9.Wrapper;
using GalrozaOne.Reflection;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalrozaOne.Backup.Storage.IO.FS9.Compatibility
{
    /// <summary>
    /// A file system to handle file system with version &lt;= 9.2.
    /// </summary>
    /// <seealso cref="GalrozaOne.IO.FS9.Wrapper.WrapperFileSystem9" />
    public class CompatibilityFileSystem9 : WrapperFileSystem9
    {
        private readonly string _wrapperEntryGroup;
        private LegacyReport? _legacyReport;
        private IDictionary<string, EntryPath>? _networkHosts;
        private static readonly EntryPath LocalFilePath = EntryPath.Absolute("localhost", "file");
        private static readonly EntryPath LocalhostPath = EntryPath.Absolute("localhost");

        /// <summary>
        /// Initializes a new instance of the <see cref="CompatibilityFileSystem9"/> class.
        /// </summary>
        /// <param name="innerFileSystem">The inner file system.</param>
        public CompatibilityFileSystem9(IFileSystem9 innerFileSystem, LegacyReport? legacyReport = null) :
            base(innerFileSystem)
        {
            _legacyReport = legacyReport;
            // The assembly-qualified type name serves as the wrapper entry group, so each concrete
            // subtype gets its own group.
            _wrapperEntryGroup = GetType().AssemblyQualifiedName!;
        }

        /// <summary>
        /// Gets the wrapper entry group.
        /// </summary>
        public override string WrapperEntryGroup => _wrapperEntryGroup;

        private LegacyReport GetLegacyReport()
        {
            // The report is computed once, on first use, from the root of the inner file system,
            // unless one was passed to the constructor. Later changes to the inner tree are not
            // reflected.
            _legacyReport ??= Report(InnerFileSystem);
            return _legacyReport;
        }

        private IDictionary<string, EntryPath> GetNetworkHosts()
        {
            // Built once and cached. ToDictionary throws if two legacy network entries share a
            // name. When there is no old network layout, the dictionary stays empty.
            _networkHosts ??= GetEntries(null, null).ToDictionary(s => s.Name);
            return _networkHosts;
        }

        /// <summary>
        /// Determines whether a file system 9 needs to wrap.
        /// </summary>
        /// <param name="fileSystem9">The file system9.</param>
        /// <param name="legacy">The legacy.</param>
        /// <returns></returns>
        public static bool RequiresCompatibility(IFileSystem9 fileSystem9, out LegacyReport legacy)
        {
            legacy = Report(fileSystem9);
            // Wrapping is needed if any legacy layout is present.
            return legacy.HasFiles || legacy.HasOldComputer || legacy.HasOldNetwork || legacy.HasLegacyComputer;
        }

        /// <summary>
        /// Create a compatibility wrapper.
        /// </summary>
        /// <param name="fileSystem9">The file system9.</param>
        /// <returns></returns>
        public static IFileSystem9 Create(IFileSystem9 fileSystem9)
        {
            if (RequiresCompatibility(fileSystem9, out var legacy))
                return new CompatibilityFileSystem9(fileSystem9, legacy);
            return fileSystem9;
        }

        private static LegacyReport Report(IFileSystem9 s)
        {
            var entries = s.GetChildren(EntryPath.Absolute()).ToArray();
            // A root child with a null name marks the old network layout, "?" marks the old
            // computer layout, and "~" marks the legacy computer layout.
            var hasOldNetwork = entries.Any(s => s.Name == null);
            var hasOldComputer = entries.Any(s => s.Name == "?");
            // Both the "~" root and the "localhost" root are checked for a files folder.
            var hasFiles = s.Exists(EntryPath.Absolute("~", "files")) || s.Exists(EntryPath.Absolute("localhost", "files"));
            var hasLegacyComputer = entries.Any(s => s.Name == "~");
            return new LegacyReport(hasOldNetwork, hasOldComputer, hasFiles, hasLegacyComputer);
        }

        /// <summary>
        /// TryParse.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="prefetchEntry">if set to <c>true</c> [prefetch entry].</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <returns></returns>
        protected override GalrozaOne.IO.FS9.Wrapper.WrapperFileSystem9.Wrappers TryParseWrapperEntry(AnyPath path, bool prefetchEntry, TransactionSource? transactionSource, IdentitySource? identitySource)
        {
            var entryPath = path.AsEntryPath();
            if (entryPath == null)
                return null;
            // when computer only is asked, we try to find the right network
            if (entryPath.Length == 1)
            {
                var hosts = InnerFileSystem!.GetChildren(AnyPathBuilder.Create(), transactionSource: transactionSource, identitySource: identitySource);
                var entry = ComputerList(hosts).FirstOrDefault(s => s.Name == entryPath.Name);
                if (entry != null)
                    return new Wrappers(default, entry);
            }
            // try fix & unwrap
            var innerEntryPath = FixLegacy(entryPath) ?? entryPath;
            return new Wrappers(default, new WrapperEntry(innerEntryPath, entryPath, this));
        }

        /// <summary>
        /// Unwraps an entry path.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <returns></returns>
        protected override EntryPath Unwrap(EntryPath entryPath, TransactionSource? transactionSource, IdentitySource? identitySource) =>
            throw new InvalidOperationException("Use GetWrapperEntry");

        private EntryPath? FixLegacy(EntryPath s)
        {
            if (!s.IsAbsolute)
                return s;
            // filter out some invalid cases
            if (GetLegacyReport().HasOldComputer && s.Host == "localhost" && s.Protocol == "file")
                return FixFile(s);
            if (GetLegacyReport().HasLegacyComputer && s.Host == "localhost")
                return FixComputer(s);
            if (GetLegacyReport().HasOldNetwork && s.Protocol == "cifs")
                return FixNetwork(s);
            // The second part, which is the protocol, is replaced with "files". For example
            // "/h/file/a" becomes "/h/files/a".
            if (GetLegacyReport().HasFiles && s.Length > 1 && s.Protocol == "file")
                return FixFiles(s);
            return null;
        }

        private static EntryPath FixFiles(EntryPath s)
        {
            var parts = s.Parts.ToList();
            parts[1] = "files";
            return EntryPath.Absolute(parts);
        }

        /// <summary>
        /// "/localhost/file/a/b" becomes "/?/a/b". The host and protocol parts are dropped.
        /// </summary>
        private static EntryPath FixFile(EntryPath s) => EntryPath.Absolute("?") / s.Parts.Skip(2);

        private EntryPath FixComputer(EntryPath s)
        {
            if (!GetLegacyReport().HasFiles)
                return EntryPath.Absolute("~") / s.Parts.Skip(1);
            if (s.Length < 2)
                return EntryPath.Absolute("~") / s.Parts.Skip(1);
            if (s[1] != "file")
                return EntryPath.Absolute("~") / s.Parts.Skip(1);
            // When a files folder exists, "localhost/file/x" maps to "~/files/x". Any other
            // localhost path maps to "~" followed by everything after the host.
            return EntryPath.Absolute("~", "files") / s.Parts.Skip(2);
        }

        private EntryPath FixNetwork(EntryPath s)
        {
            var host = s.Host;
            // The host is looked up among the hosts found under the old network layout. An unknown
            // host is returned unchanged, which makes the translation a no-op.
            if (GetNetworkHosts().TryGetValue(host, out var h))
                return h / s.Parts.Skip(2);
            return s;
        }

        /// <summary>
        /// Wraps an entry path.
        /// </summary>
        /// <param name="innerEntryPath">The inner entry path.</param>
        /// <returns></returns>
        protected override EntryPath Wrap(EntryPath innerEntryPath) => FromLegacy(innerEntryPath);

        /// <summary>
        /// Fixes paths.
        /// </summary>
        /// <param name="innerEntryPath">The inner entry path.</param>
        /// <returns></returns>
        public static EntryPath FromLegacy(EntryPath innerEntryPath)
        {
            return Fix(innerEntryPath) ?? innerEntryPath;
        }

        private static EntryPath? Fix(EntryPath s)
        {
            // The order matters. A "files" protocol is checked before the first-part markers, so
            // "/~/files/x" becomes a localhost/file path and not a computer path.
            if (s.Length > 1 && s.Protocol == "files")
                return CleanDollar(s);
            if (s.Length > 0 && s[0] == "?")
                return FileFromLegacy(s);
            if (s.Length > 0 && s[0] == "~")
                return ComputerFromLegacy(s);
            if (s.Length > 0 && s[0] == null)
                return NetworkFromLegacy(s);
            return null;
        }

        /// <summary>
        /// This drops the host and the "files" protocol and re-roots the rest under localhost/file.
        /// For example "/h/files/a" becomes "/localhost/file/a".
        /// </summary>
        private static EntryPath CleanDollar(EntryPath s) => LocalFilePath / s[2..];
        private static EntryPath FileFromLegacy(EntryPath s) => LocalFilePath / s[1..];
        private static EntryPath ComputerFromLegacy(EntryPath s) => LocalhostPath / s[1..];
        /// <summary>
        /// Old network paths need at least four parts, and the fourth names the host. For example
        /// "[null]/x/y/h/d" becomes "/h/cifs/d". Shorter paths are returned unchanged.
        /// </summary>
        private static EntryPath NetworkFromLegacy(EntryPath s) =>
            s.Length < 4 ? s :
            EntryPath.Absolute(s[3], "cifs") / s.Parts.Skip(4);

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="access">The access.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <returns></returns>
        public override IEnumerable<EntryPath> GetChildren(AnyPath path, EntryAccess access = EntryAccess.Data, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        {
            var (_, entry) = GetWrapperEntry(path, transactionSource, identitySource);
            // Synthesized entries have no inner directory of their own, so their children are
            // returned as they were built.
            if (entry is CompatibilityEntry compatibilityEntry)
                return compatibilityEntry.Children;
            var children = InnerFileSystem!.GetChildren(entry.InnerEntryPath, access, transactionSource, identitySource);
            return EnhanceComputerList(entry, children);
        }


        /// <summary>
        /// Tries to load a list of children for all specified directories.
        /// Returns null when batch is not supported by the storage, and let caller do the job.
        /// </summary>
        /// <param name="directories">The directories.</param>
        /// <param name="recursionDepth">The recursion depth: 0 will enumerate all files, 1 will enumerate directories.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <returns></returns>
        public override IEnumerable<IGrouping<EntryPath, EntryPath>>? TryLoadDirectoriesChildren(IEnumerable<EntryPath> directories, int recursionDepth,
            TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        {
            if (InnerFileSystem!.AsService<IBatchFileSystem9>() == null)
                return null;
            return directories.SelectMany(s => GetDirectoriesChildren(s, recursionDepth, transactionSource, identitySource));
        }

        private IEnumerable<IGrouping<EntryPath, EntryPath>> GetDirectoriesChildren(EntryPath s, int recursionDepth,
            TransactionSource? transactionSource, IdentitySource? identitySource)
        {
            var (_, entry) = GetWrapperEntry(s, transactionSource, identitySource);
            if (entry is CompatibilityEntry compatibilityEntry)
                return new SingleItemList<IGrouping<EntryPath, EntryPath>>(new EnumerableGrouping<EntryPath, EntryPath>(compatibilityEntry, compatibilityEntry.Children));
            var innerFileSystem = InnerFileSystem!.AsService<IBatchFileSystem9>();
            // If the inner storage does not support batch loading, nothing is returned for this
            // directory.
            if (innerFileSystem == null)
                return Array.Empty<IGrouping<EntryPath, EntryPath>>();
            return innerFileSystem
                .TryLoadDirectoriesChildren(new SingleItemList<EntryPath>(entry.InnerEntryPath), recursionDepth, transactionSource, identitySource)!
                .Select(s => new EnumerableGrouping<EntryPath, EntryPath>(new WrapperEntry(s.Key, FromLegacy(s.Key), this), EnhanceComputerList(entry, s)));
        }

        private IEnumerable<EntryPath> EnhanceComputerList(WrapperEntry s, IEnumerable<EntryPath> children)
        {
            // Only the root listing is rebuilt into a host list. Deeper listings only have their
            // legacy names merged.
            if (s.Length == 0)
                return ComputerList(children);
            else
                return FilterComputerList(children);
        }

        private IEnumerable<EntryPath> FilterComputerList(IEnumerable<EntryPath> s)
        {
            // Fix item to remove localhost if we have "localhost" and ?
            var collection = s.ToSafeDictionary(s => s, Fix, EntryPathComparer);
            // Nothing in this listing is in a legacy layout, so every child is passed through,
            // with its inner path as its outer path.
            if (collection.Values.All(s => s is null))
                return collection.Keys.Select(CreateEntry);
            // Each legacy path that translates to the same current path forms one group, and the
            // untranslated path is kept first, so a host stored both the new way and the old way
            // is listed once, under its new path.
            return collection
                .Select(s => new { Pair = s, Path = s.Value ?? s.Key })
                .GroupBy(s => s.Path, s => s.Pair, EntryPathComparer)
                .Select(s => s.OrderBy(s => s.Value is not null).First())
                .Select(s => new WrapperEntry(s.Key, s.Value ?? s.Key, this));
        }

        private IEnumerable<WrapperEntry> ComputerList(IEnumerable<EntryPath> s)
        {
            // first, we need to check if there are files under "computer"
            s = s.Read();
            var hosts = new HashSet<WrapperEntry>();
            // if we have "/files/localhost", we want "localhost" to come up
            var files = s.Where(s => s.Name == "?").ToArray();
            if (files.Any())
            {
                // A synthetic "localhost" is only made when no real "localhost" entry exists
                // beside "?", so the host never shows up twice.
                if (s.All(s => s.Name != "localhost"))
                {
                    var file = files.First();
                    // The protocol is "files" when a files folder was found, else "file", so the
                    // synthesized host points to the layout that really exists.
                    var localhost = new WrapperEntry(file, EntryPath.Absolute("localhost", GetLegacyReport().FilesProtocol), this);
                    hosts.Add(new CompatibilityEntry(file, localhost.GetParent(), localhost, this));
                }
            }
            // now let's look for files directly under root
            var computers = s.Where(s => s.Name == "~").ToArray();
            if (computers.Any())
            {
                var computer = computers.First();
                hosts.Add(new WrapperEntry(computer, EntryPath.Absolute("localhost"), this));
            }
            // from legacy computer names
            foreach (var h in GetNetworkHosts())
            {
                var host = new WrapperEntry(h.Value, EntryPath.Absolute(h.Key, "cifs"), this);
                hosts.Add(new CompatibilityEntry(h.Value, host.GetParent(), host, this));
            }

            // now, everything that needs cleaning up
            hosts.AddRange(s.Where(s => s.Name != null && s.Name != "?" && s.Name != "~").Select(s => new WrapperEntry(s, s, this)));
            return hosts;
        }

        private IEnumerable<EntryPath> GetEntries(TransactionSource? s, IdentitySource? identitySource) =>
            GetLegacyReport().HasOldNetwork
                ? InnerFileSystem!.GetChildren(EntryPath.Absolute(), transactionSource: s, identitySource: identitySource)
                    .Where(e => e.Name == null)
                    .SelectMany(e => GetEntries(e, 2, s, identitySource))
                : Array.Empty<EntryPath>();

        private IEnumerable<EntryPath> GetEntries(EntryPath s, int depth, TransactionSource? s1, IdentitySource? identitySource)
        {
            var entries = InnerFileSystem!.GetChildren(s, transactionSource: s1, identitySource: identitySource);
            // Depth 0 returns the children themselves. From the root, depth 3 reaches four-part
            // paths, which is the length that NetworkFromLegacy expects.
            if (depth == 0)
                return entries;
            return entries.SelectMany(s => GetEntries(s, depth - 1, s1, identitySource));
        }

        private WrapperEntry CreateEntry(EntryPath s) => new(s, s, this);

        /// <summary>
        /// Legacy layouts found in a file system.
        /// </summary>
        public sealed class LegacyReport
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="LegacyReport"/> class.
            /// </summary>
            /// <param name="hasOldNetwork">if set to <c>true</c> [has old network].</param>
            /// <param name="hasOldComputer">if set to <c>true</c> [has old computer].</param>
            /// <param name="hasFiles">if set to <c>true</c> [has files].</param>
            /// <param name="hasLegacyComputer">if set to <c>true</c> [has legacy computer].</param>
            public LegacyReport(bool hasOldNetwork, bool hasOldComputer, bool hasFiles, bool hasLegacyComputer)
            {
                HasOldNetwork = hasOldNetwork;
                HasOldComputer = hasOldComputer;
                HasFiles = hasFiles;
                HasLegacyComputer = hasLegacyComputer;
            }

            /// <summary>
            /// Gets a value indicating whether network entries are stored the old way.
            /// </summary>
            public bool HasOldNetwork { get; }

            /// <summary>
            /// Gets a value indicating whether computer entries are stored the old way.
            /// </summary>
            public bool HasOldComputer { get; }

            /// <summary>
            /// Gets a value indicating whether a "files" folder exists.
            /// </summary>
            public bool HasFiles { get; }

            /// <summary>
            /// Gets a value indicating whether a legacy computer entry exists.
            /// </summary>
            public bool HasLegacyComputer { get; }

            /// <summary>
            /// Gets the protocol used for local files.
            /// </summary>
            public string FilesProtocol => HasFiles ? "files" : "file";
        }
    }
}

using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.IO.FS9.Wrapper;

namespace GalrozaOne.IO.FS9
{
    /// <summary>
    /// File system that has a child path
    /// </summary>
    /// <remarks>
    /// <para>
    /// For example: https://www.server.com/drive/folder/optimal/getting-started.html
    /// has root entry /drive/folder/optimal,
    /// /getting-started.html is mounted to /drive/folder/optimal/getting-started.html
    /// </para>
    /// </remarks>
    /// <seealso cref="GalrozaOne.IO.FS9.Wrapper.WrapperFileSystem9" />
    public class NestedFileSystem9 : WrapperFileSystem9
    {
        private readonly bool _isAbsolute;
        private readonly string _wrapperEntryGroup;
        private readonly EntryPath _rootEntryPath;

        private NestedFileSystem9(IFileSystem9 innerFileSystem, EntryPath rootEntryPath, bool absolute)
            : base(innerFileSystem)
        {
            _isAbsolute = absolute;
            // The group key combines the wrapper type with the root URI, so two nested systems
            // over the same inner one stay distinct only when their roots differ.
            _wrapperEntryGroup = GetType().AssemblyQualifiedName + rootEntryPath.LiteralUri;
            _rootEntryPath = rootEntryPath;
        }

        /// <summary>
        /// Gets the wrapper entry group.
        /// This value is forwarded from InnerFileSystem when no children have been created,
        /// and then arbitrarily chosen based on name when some children have been created.
        /// </summary>
        /// <value>
        /// The wrapper entry group.
        /// </value>
        public override string WrapperEntryGroup { get => _wrapperEntryGroup; }

        private EntryPath NestedEntryPath => _rootEntryPath;

        /// <summary>
        /// Creates the specified inner file system.
        /// </summary>
        /// <param name="innerFileSystem">The inner file system.</param>
        /// <param name="rootPath">The root path.</param>
        /// <param name="absolute"></param>
        /// <returns></returns>
        public static IFileSystem9? Create(IFileSystem9? innerFileSystem, AnyPath rootPath, bool absolute)
        {
            if (innerFileSystem == null)
                return null;
            var rootEntryPath = innerFileSystem.TryParse(rootPath);
            // An empty root would nest nothing, so the inner file system is returned unwrapped
            // instead of adding a layer that does nothing.
            if (rootEntryPath.Length == 0)
                return innerFileSystem;
            return new NestedFileSystem9(innerFileSystem, rootEntryPath, absolute);
        }

        /// <summary>
        /// Creates the specified file system root.
        /// </summary>
        /// <param name="fileSystemRoot">The file system root.</param>
        /// <param name="absolute"></param>
        /// <returns></returns>
        public static IFileSystem9? Create(FileSystemRoot? fileSystemRoot, bool absolute)
            => Create(fileSystemRoot?.FileSystem, fileSystemRoot?.Root, absolute);

        protected override EntryPath Unwrap(EntryPath entryPath, TransactionSource? transactionSource, IdentitySource? identitySource)
        {
            // Any path outside the root is refused with an exception instead of being mapped, so
            // inner calls never see foreign paths.
            if (!StartsWith(entryPath, NestedEntryPath))
                throw Regular<InvalidOperationException>(new InvalidOperationException(
                    $"Unrelated child: “{entryPath}” is not child of “{NestedEntryPath}”"));
            // Strips the root parts; for root /a/b, /a/b/c/d becomes c/d.
            var unwrappedEntryPath = entryPath[NestedEntryPath.Length..];
            // In absolute mode, the relative remainder is turned into an absolute path, so c/d
            // becomes /c/d.
            if (_isAbsolute && !unwrappedEntryPath.IsAbsolute)
                return EntryPath.Absolute(unwrappedEntryPath);
            return unwrappedEntryPath;
        }

        /// <summary>
        /// Inverse of Unwrap: prefixes the root to inner paths.
        /// </summary>
        protected override EntryPath Wrap(EntryPath innerEntryPath)
            => NestedEntryPath / innerEntryPath;

        private static bool StartsWith(EntryPath path, EntryPath prefix)
        {
            // An empty prefix matches every path.
            if (prefix.Length == 0)
                return true;
            if (path.Length < prefix.Length)
                return false;
            // Compares whole parts, not characters, so /ab does not count as starting with /a.
            return path.Parts.Take(prefix.Length).SequenceEqual(prefix.Parts);
        }
    }
}

/*
 * Remembers entry paths that come back from opening or creating entries, keyed by path,
 * transaction source and identity source, so later unwrapping of an equal path under the same
 * transaction and identity yields the stored instance. Open, OpenFork, Create and CreateFork each
 * pass their call to the wrapped file system, then record the returned stream's path before
 * handing the stream back. Wrap leaves paths unchanged, and Unwrap falls back to the given path
 * whenever the cache has no match.
 */
using System;
using GalrozaOne.Cache;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.IO.FS9.Wrapper;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9.Cache
{
    /// <summary>
    /// A <see cref="IFileSystem9"/> that caches the entry path.
    /// </summary>
    /// <seealso cref="GalrozaOne.IO.FS9.Wrapper.WrapperFileSystem9" />
    public class EntryPathCacheFileSystem9 : WrapperFileSystem9
    {
        /// <summary>
        /// Each value is the same path object that its key was built from, so a hit returns an
        /// instance equal to the lookup path.
        /// </summary>
        private readonly ICache<CacheKey, EntryPath> _pathCache;
        private readonly string _wrapperEntryGroup;

        /// <summary>
        /// The cacheSize and lifeTime arguments go straight to MemoryCache; their defaults are 0
        /// and null.
        /// </summary>
        public EntryPathCacheFileSystem9(IFileSystem9 innerFileSystem, int cacheSize = default, TimeSpan? lifeTime = null)
            : base(innerFileSystem)
        {
            // The runtime type is used rather than this class, so a subclass reports its own
            // assembly-qualified name as its group; it is computed once here.
            _wrapperEntryGroup = GetType().AssemblyQualifiedName;
            _pathCache = new MemoryCache<CacheKey, EntryPath>(lifeTime, false, capacity: cacheSize);
        }

        public override string WrapperEntryGroup => _wrapperEntryGroup;

        protected override EntryPath Unwrap(EntryPath entryPath, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // A hit needs all three parts to match, so the same path under another transaction or
            // identity misses and the given path comes back.
            if (_pathCache.TryGet(new CacheKey(entryPath, transactionSource, identitySource), out var innerEntryPath))
                return innerEntryPath;
            return entryPath;
        }

        /// <summary>
        /// Paths from the inner file system pass out unchanged, which is why Unwrap can fall back
        /// to its input.
        /// </summary>
        protected override EntryPath Wrap(EntryPath innerEntryPath) => innerEntryPath;

        /// <summary>
        /// Set is used rather than a get-or-add, so a later stream with an equal key replaces the
        /// stored instance.
        /// </summary>
        private EntryPath EntryPathCache(EntryPath entryPath, TransactionSource transactionSource, IdentitySource identitySource)
        {
            _pathCache.Set(new CacheKey(entryPath, transactionSource, identitySource), entryPath);
            return entryPath;
        }

        /// <summary>
        /// Only the stream's path is cached; the stream itself is returned untouched.
        /// </summary>
        private EntryStream EntryPathCache(EntryStream entryStream, TransactionSource transactionSource, IdentitySource identitySource)
        {
            EntryPathCache(entryStream.EntryPath, transactionSource, identitySource);
            return entryStream;
        }

        public override EntryStream Open(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource transactionSource = null,
            IdentitySource identitySource = null)
            => EntryPathCache(base.Open(path, version, access, transactionSource, identitySource), transactionSource, identitySource);

        public override EntryStream OpenFork(AnyPath path, EntryForkID entryFork, DateTime? version = null, EntryAccess access = EntryAccess.Read,
            TransactionSource transactionSource = null,
            IdentitySource identitySource = null) => EntryPathCache(base.OpenFork(path, entryFork, version, access, transactionSource, identitySource), transactionSource, identitySource);

        public override EntryStream Create(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, EntryVersionType type = EntryVersionType.File, EntryVersionAttributes attributes = EntryVersionAttributes.None,
            TransactionSource transactionSource = null,
            IdentitySource identitySource = null, ulong? length = null, EntryVersionInformation previousVersion = null)
            => EntryPathCache(base.Create(path, version, access, type, attributes, transactionSource, identitySource, length, previousVersion), transactionSource, identitySource);

        public override EntryStream CreateFork(EntryStream entryStream, EntryForkID entryFork, EntryAccess access = EntryAccess.Write,
            TransactionSource transactionSource = null,
            IdentitySource identitySource = null, ulong? length = null, EntryVersionInformation previousVersion = null)
            => EntryPathCache(base.CreateFork(entryStream, entryFork, access, transactionSource, identitySource, length, previousVersion), transactionSource, identitySource);

        /// <summary>
        /// The same path opened under two transaction sources gives two separate entries, because
        /// equality and hashing cover all three fields.
        /// </summary>
        private sealed class CacheKey : IEquatable<CacheKey>
        {
            private readonly EntryPath _entryPath;
            private readonly TransactionSource _transactionSource;
            private readonly IdentitySource _identitySource;

            public CacheKey(EntryPath entryPath, TransactionSource transactionSource, IdentitySource identitySource)
            {
                _entryPath = entryPath;
                _transactionSource = transactionSource;
                _identitySource = identitySource;
            }

            public EntryPath EntryPath => _entryPath;
            public TransactionSource TransactionSource => _transactionSource;
            public IdentitySource IdentitySource => _identitySource;

            /// <summary>
            /// The three hashes are combined with XOR; the sources use GetSafeHashCode while the
            /// path's own GetHashCode is called directly.
            /// </summary>
            public override int GetHashCode() => EntryPath.GetHashCode() ^ TransactionSource.GetSafeHashCode() ^ IdentitySource.GetSafeHashCode();

            /// <summary>
            /// A non-CacheKey object becomes null through the as cast and so compares unequal.
            /// </summary>
            public override bool Equals(object obj) => Equals(obj as CacheKey);

            public bool Equals(CacheKey other)
            {
                // ReSharper disable once MergeConditionalExpression
                return other != null
                       && EntryPath.Equals(other.EntryPath)
                       && TransactionSource.SafeEquals(other.TransactionSource)
                       && IdentitySource.SafeEquals(other.IdentitySource);
            }
        }
    }
}

using GalrozaOne.IO.FS9;

namespace GalrozaOne.Unix.IO.FS9
{
    /// <summary>
    /// Small helpers the POSIX FS9 calls.
    /// </summary>
    internal static class PosixExtensions
    {
        /// <summary>
        /// Whether <paramref name="value"/> holds flags other than <paramref name="flags"/>.
        /// </summary>
        public static bool HasOther<TEnum>(this TEnum value, TEnum flags) where TEnum : struct, Enum
            => (System.Convert.ToUInt64(value) & ~System.Convert.ToUInt64(flags)) != 0;

        /// <summary>
        /// The value of <paramref name="key"/>, or the default when it is absent.
        /// </summary>
        public static TValue? GetOptional<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
            => dictionary.TryGetValue(key, out var value) ? value : default;

        /// <summary>
        /// Reads a value only for its side effect (a getter that may throw).
        /// </summary>
        public static void IgnoreThrow<T>(this T value)
        {
        }

        /// <summary>
        /// Whether <paramref name="path"/> is <paramref name="prefix"/> or below it.
        /// </summary>
        public static bool StartsWith(this EntryPath path, EntryPath prefix)
            => path.Length >= prefix.Length && path.Parts.Take(prefix.Length).SequenceEqual(prefix.Parts);

        /// <summary>
        /// Whether <paramref name="path"/> is a strict ancestor of <paramref name="child"/>.
        /// </summary>
        public static bool IsAncestorOf(this EntryPath path, EntryPath child)
            => child.Length > path.Length && child.StartsWith(path);
    }

    /// <summary>
    /// Shared empty sequences.
    /// </summary>
    internal static class Empty<T>
    {
        public static readonly IEnumerable<T> Enumerable = Array.Empty<T>();
    }

    /// <summary>
    /// Shared empty dictionaries.
    /// </summary>
    internal static class Empty<TKey, TValue> where TKey : notnull
    {
        public static readonly IReadOnlyDictionary<TKey, TValue> Dictionary = new Dictionary<TKey, TValue>();
    }
}

namespace GalrozaOne.Unix.IO.FS9
{
    /// <summary>
    /// Entry path helpers of the POSIX FS9.
    /// </summary>
    internal static class PosixEntryPathExtensions
    {
        /// <summary>
        /// Whether <paramref name="path"/> is below <paramref name="parent"/>.
        /// </summary>
        public static bool IsChildOf(this EntryPath path, EntryPath parent) => parent.IsAncestorOf(path);

        /// <summary>
        /// <paramref name="path"/> with its base <paramref name="oldBase"/> replaced by <paramref name="newBase"/>.
        /// </summary>
        public static EntryPath ReplaceBase(this EntryPath path, EntryPath oldBase, EntryPath newBase)
            => path.StartsWith(oldBase) ? newBase / path.Parts.Skip(oldBase.Length) : path;

        /// <summary>
        /// The mount point (drive) that holds <paramref name="path"/>.
        /// </summary>
        public static EntryPath Drive(this EntryPath path)
            => System.IO.DriveInfo.GetDrives()
                .Select(d => EntryPath.FromUnix(d.Name))
                .Where(path.StartsWith)
                .MaxBy(d => d.Length) ?? path;
    }
}

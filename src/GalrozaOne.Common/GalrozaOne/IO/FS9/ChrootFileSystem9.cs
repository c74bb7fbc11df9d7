using System;
using System.Linq;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.IO.FS9.Wrapper;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// Chroot file system
/// </summary>
/// <seealso cref="GalrozaOne.IO.FS9.Wrapper.WrapperFileSystem9" />
public class ChrootFileSystem9 : WrapperFileSystem9
{
    /// <summary>
    /// When true, Wrap presents every outside path as absolute even if the stripped inner path was
    /// relative.
    /// </summary>
    private readonly bool _absolute;

    // this identifier should identify the file system unambiguously
    private readonly string _globalIdentifier;
    private readonly EntryPath _rootEntryPath;

    /// <inheritdoc />
    protected ChrootFileSystem9(IFileSystem9 innerFileSystem, EntryPath root, bool absolute)
        : base(innerFileSystem)
    {
        _absolute = absolute;
        // Type name plus root URI keeps two chroots over different roots from claiming the same
        // entry group, while two chroots of one type over the same root share it.
        _globalIdentifier = GetType().AssemblyQualifiedName + root.LiteralUri;
        _rootEntryPath = root;
    }

    /// <summary>
    /// Gets a string that identifies the wrapped entries, ie each inner entry maps to one and only one wrapped entry,
    /// even in different file systems.
    /// </summary>
    public override string WrapperEntryGroup => _globalIdentifier;

    /// <summary>
    /// Gets the root.
    /// </summary>
    /// <value>
    /// The root.
    /// </value>
    public EntryPath Root => _rootEntryPath;

    /// <summary>
    /// Creates the specified inner file system.
    /// </summary>
    /// <param name="innerFileSystem">The inner file system.</param>
    /// <param name="rootPath">The root path.</param>
    /// <param name="absolute">if set to <c>true</c> [absolute].</param>
    /// <returns></returns>
    public static IFileSystem9? Create(IFileSystem9? innerFileSystem, AnyPath rootPath, bool absolute)
    {
        // A null inner file system yields null rather than a wrapper, so callers can chain Create
        // without checking.
        if (innerFileSystem == null) return null;
        var rootEntryPath = innerFileSystem.TryParse(rootPath);
        // An empty root would confine nothing, so the inner file system is returned unwrapped
        // instead of adding a no-op layer.
        if (rootEntryPath.Length == 0) return innerFileSystem;
        return new ChrootFileSystem9(innerFileSystem, rootEntryPath, absolute);
    }

    /// <summary>
    /// Unwraps an outside path to an inner path.
    /// </summary>
    /// <param name="entryPath">Wrapped entry path.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>Inner entry path</returns>
    protected override EntryPath Unwrap(EntryPath entryPath, TransactionSource transactionSource, IdentitySource identitySource)
        => Root / entryPath;

    /// <summary>
    /// Wraps an inner path to an outside path.
    /// </summary>
    /// <param name="innerEntryPath">Inner entry path.</param>
    /// <returns>
    /// Wrapped path
    /// </returns>
    protected override EntryPath Wrap(EntryPath innerEntryPath)
    {
        // Wrap only accepts inner paths under Root; anything else cannot be expressed inside the
        // chroot and is reported as an error rather than silently escaping.
        if (!IsChild(innerEntryPath, Root))
            throw Regular(new InvalidOperationException($"Unrelated child: “{innerEntryPath}” is not child of “{Root}”"));
        // Drops the root's leading parts, e.g. inner a/b/c under root a/b gives c.
        var result = innerEntryPath[Root.Length..];
        // Only adds absoluteness; a result already absolute is kept as is.
        return _absolute && !result.IsAbsolute ? EntryPath.Absolute(result) : result;
    }

    /// <summary>
    /// Determines whether the entry is child of the other one.
    /// </summary>
    /// <param name="entryPath">The entry.</param>
    /// <param name="parentPath">The potential parent.</param>
    /// <returns>
    ///   <c>true</c> if the specified entry is child of the other one; otherwise, <c>false</c>.
    /// </returns>
    private static bool IsChild(EntryPath entryPath, EntryPath parentPath)
    {
        // an empty parent contains everything
        if (parentPath.Length == 0) return true;
        // if the entry is less deep than the parent, then it's not a child
        if (entryPath.Length < parentPath.Length) return false;
        // compare
        return entryPath.Parts.Take(parentPath.Length).SequenceEqual(parentPath.Parts);
    }
}

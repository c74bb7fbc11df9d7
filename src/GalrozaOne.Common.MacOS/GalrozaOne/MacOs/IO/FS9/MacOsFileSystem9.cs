using System;
using System.Linq;
using System.Runtime.InteropServices;
using GalrozaOne.Information.CodeName;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Unix.IO.FS9;

namespace GalrozaOne.MacOs.IO.FS9;

/// <summary>
/// The local file system of macOS: the POSIX file system, with the special directories of the macOS layout.
/// <c>UnifiedFileSystem9.LoadLocal</c> finds it in this platform module.
/// </summary>
[FileSystem9ExceptionWrapper]
public class MacOsFileSystem9 : PosixFileSystem9, ISpecialDirectoriesFileSystem9
{
    /// <summary>The temp directory (TMPDIR, the per-user folder that macOS gives)</summary>
    private readonly EntryPath tempDirectory = EntryPath.FromUnix(System.IO.Path.GetTempPath());

    /// <summary>The library directory: /Library for root, ~/Library for a user</summary>
    private readonly EntryPath libraryDirectory;

    /// <summary>The variable data directory: /var for root, ~/.var for a user (as on Linux)</summary>
    private readonly EntryPath variableDirectory;

    private EntryPath editorDirectory;
    private EntryPath productDirectory;
    private EntryPath toolDirectory;

    /// <summary>UTIME_OMIT of macOS (sys/stat.h) is -2, where Linux has (1 &lt;&lt; 30) - 2</summary>
    static MacOsFileSystem9() => UtimeOmit = -2;

    /// <summary>
    /// Initializes a new instance of the <see cref="MacOsFileSystem9"/> class.
    /// </summary>
    public MacOsFileSystem9()
    {
        var isRoot = Mono.Unix.Native.Syscall.geteuid() == 0;
        var home = EntryPath.FromUnix(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
        libraryDirectory = isRoot ? EntryPath.FromUnix("/Library") : home / "Library";
        variableDirectory = isRoot ? EntryPath.FromUnix("/var") : home / ".var";
    }

    /// <summary>The flags of renameatx_np (sys/stdio.h) that are renameat2's RENAME_EXCHANGE and RENAME_NOREPLACE</summary>
    private const uint RENAME_SWAP = 0x2, RENAME_EXCL = 0x4;

    [DllImport("libc", SetLastError = true)]
    private static extern int renameatx_np(int fromfd, string from, int tofd, string to, uint flags);

    /// <inheritdoc />
    /// <remarks>macOS has no renameat2, which the POSIX file system renames with: renameatx_np has the same two modes.</remarks>
    public override bool TryMove(AnyPath sourcePath, AnyPath targetPath, EntryMoveOptions options = EntryMoveOptions.None, TransactionSource transactionSource = null, IdentitySource identitySource = null)
    {
        var overWrite = options.HasFlag(EntryMoveOptions.Overwrite);
        var source = GetPosixEntry(sourcePath, EntryAccess.Delete, transactionSource, identitySource);
        var target = GetPosixEntry(targetPath, overWrite ? EntryAccess.Delete : EntryAccess.None, transactionSource, identitySource);
        // The paths are absolute, so the directory descriptors (AT_FDCWD, -2 on macOS) are not read.
        return renameatx_np(-2, source.LiteralPath, -2, target.LiteralPath, overWrite ? RENAME_SWAP : RENAME_EXCL) == 0;
    }

    /// <inheritdoc />
    public virtual EntryPath EditorRelativePath
        => editorDirectory ??= EntryPath.Relative(EntryPath.GetNiceUnix(CodeNameAttribute.EditorName));

    /// <inheritdoc />
    public virtual EntryPath ProductRelativePath
        => productDirectory ??= EntryPath.Relative(CodeNameAttribute.ProductParts.Select(p => EntryPath.GetNiceUnix(p)));

    /// <inheritdoc />
    public virtual EntryPath ToolRelativePath
        => toolDirectory ??= EntryPath.Relative(CodeNameAttribute.ToolParts.Select(p => EntryPath.GetNiceUnix(p)));

    /// <summary>
    /// The folder of the tool (<see cref="ToolRelativePath" /> if not specified) in <paramref name="directory"/>.
    /// </summary>
    private EntryPath Concat(EntryPath directory, EntryPath toolRelativePath) => directory / (toolRelativePath ?? ToolRelativePath);

    /// <inheritdoc />
    public virtual EntryPath GetTempDirectory(EntryPath toolRelativePath = null) => Concat(tempDirectory, toolRelativePath);

    /// <inheritdoc />
    /// <remarks>macOS has no RAM disk of its own: the fast temp directory is the temp directory.</remarks>
    public virtual EntryPath GetFastTempDirectory(EntryPath toolRelativePath = null) => Concat(tempDirectory, toolRelativePath);

    /// <inheritdoc />
    public virtual EntryPath GetConfigurationDirectory(EntryPath toolRelativePath = null) => Concat(libraryDirectory / "Preferences", toolRelativePath);

    /// <inheritdoc />
    public virtual EntryPath GetLogDirectory(EntryPath toolRelativePath = null) => Concat(libraryDirectory / "Logs", toolRelativePath);

    /// <inheritdoc />
    public virtual EntryPath GetCacheDirectory(EntryPath toolRelativePath = null) => Concat(libraryDirectory / "Caches", toolRelativePath);

    /// <inheritdoc />
    public virtual EntryPath GetLocalStorageDirectory(EntryPath toolRelativePath = null) => Concat(libraryDirectory / "Application Support", toolRelativePath);

    /// <inheritdoc />
    public virtual EntryPath GetSpoolDirectory(EntryPath toolRelativePath = null) => Concat(variableDirectory / "spool", toolRelativePath);

    /// <inheritdoc />
    public virtual EntryPath GetLockDirectory(EntryPath toolRelativePath = null) => Concat(variableDirectory / "lock", toolRelativePath);

    /// <inheritdoc />
    public virtual EntryPath GetRunDirectory(EntryPath toolRelativePath = null) => Concat(variableDirectory / "run", toolRelativePath);

    /// <inheritdoc />
    public virtual EntryPath GetLegacyCommonApplicationDirectory(string productName = "GalrozaOne")
        => EntryPath.FromUnix(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)) / EntryPath.GetNiceUnix(productName);

    /// <inheritdoc />
    public virtual EntryPath GetExtensionsDirectory(EntryPath toolRelativePath = null)
        => EntryPath.FromUnix(AppDomain.CurrentDomain.BaseDirectory).GetParent() / "extension";
}

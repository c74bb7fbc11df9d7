namespace GalrozaOne.IO.FS9;

using System;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.Utility;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public partial class EntryPath
{
    /// <summary>
    /// Creates EntryPath from parts
    /// </summary>
    public static EntryPath? SafeAbsolute(IEnumerable<string>? parts) => parts == null ? null : new EntryPath(true, parts);

    /// <summary>
    /// Creates an absolute entry path from parts
    /// </summary>
    public static EntryPath Absolute(params string[] parts) => new(true, parts.AsSpan());

    /// <summary>
    /// Creates an absolute entry path from parts
    /// </summary>
    public static EntryPath Absolute(IEnumerable<string> parts) => new(true, parts);

    /// <summary>
    /// Creates an absolute entry path from parts
    /// </summary>
    public static EntryPath Absolute(ReadOnlySpan<string> parts) => new(true, parts);

    /// <summary>
    /// Creates an absolute, empty, entry path
    /// </summary>
    public static EntryPath Absolute() => EmptyAbsolute;

    /// <summary>
    /// Creates an absolute entry path from host and other parts
    /// </summary>
    public static EntryPath Absolute(string? host, params string[] protocolAndParts) => new(true, host, protocolAndParts);

    /// <summary>
    /// Creates an absolute entry path, making a relative path if needed.
    /// </summary>
    public static EntryPath Absolute(EntryPath entryPath) => entryPath.IsAbsolute ? entryPath : new EntryPath(true, entryPath);

    // ReSharper disable once AssignNullToNotNullAttribute

    /// <summary>
    /// Creates a relative, empty, entry path
    /// </summary>
    public static EntryPath Relative() => EmptyRelative;

    /// <summary>
    /// Creates a relative entry path from parts
    /// </summary>
    public static EntryPath Relative(IEnumerable<string> parts) => new(false, parts);

    /// <summary>
    /// Creates a relative entry path, recasting an absolute path.
    /// </summary>
    public static EntryPath Relative(EntryPath entryPath) => entryPath.IsAbsolute ? new EntryPath(false, entryPath) : entryPath;

    /// <summary>
    /// Creates the relative.
    /// </summary>
    /// <param name="firstPart">The first part.</param>
    /// <param name="parts">The parts.</param>
    /// <returns/>
    public static EntryPath Relative(string firstPart, params string[] parts) => new(false, firstPart, parts);

    /// <summary>
    /// Converts the specified URI to an entry path.
    /// </summary>
    public static EntryPath FromUri(Uri uri)
    {
        return new EntryPath(uri);
    }

    /// <summary>
    /// Inverse of ToString().
    /// </summary>
    /// <param name="literal">the generic file name (or absolute URI)</param>
    /// <returns>an EntryPath</returns>
    public static EntryPath? TryFromUri(string? literal)
    {
        // A strict Uri parse is tried first, then a lenient split on "://". Text without "://"
        // gives null.
        return
            TryFromAbsoluteUri(literal) ??
            TryFromFileOrCifsUri(literal);
    }

    /// <summary>
    /// Converts a string to a path, assuming this string is current platform literal
    /// </summary>
    /// <param name="literal">the literal</param>
    /// <returns>an EntryPath</returns>
    public static EntryPath FromCurrentPlatform(string? literal)
    {
        return FromPlatform(literal, PlatformProvider.Kernel);
    }

    /// <summary>
    /// Converts a string to a path, based on the platform parameter
    /// </summary>
    /// <param name="literal">the literal</param>
    /// <param name="osKernelType">Win32 or Linux</param>
    /// <returns>an EntryPath</returns>
    /// <exception cref="System.ArgumentOutOfRangeException"></exception>
    public static EntryPath FromPlatform(string? literal, OSKernelType osKernelType)
    {
        // Only Win32, Linux and MacOS are accepted here; Unix, Default and Browser throw.
        return osKernelType switch
        {
            OSKernelType.Win32 => FromWin32(literal),
            OSKernelType.Linux => FromUnix(literal),
            OSKernelType.MacOS => FromUnix(literal),
            _ => throw new ArgumentOutOfRangeException(nameof(osKernelType)),
        };
    }

    /// <summary>
    /// Parses a string literal, either as a URI, either as current platform
    /// </summary>
    /// <param name="literal">The literal.</param>
    /// <returns/>
    public static EntryPath FromUriOrCurrentPlatform(string? literal)
    {
        return FromUriOrPlatform(literal, PlatformProvider.Kernel);
    }

    /// <summary>
    /// Parses a string literal, either as a URI, either as the given platform
    /// </summary>
    /// <param name="literal">The literal.</param>
    /// <param name="osKernelType">Win32 or Linux</param>
    /// <returns/>
    public static EntryPath FromUriOrPlatform(string? literal, OSKernelType osKernelType)
    {
        // Any literal that contains "://" is taken as a URI and never as a platform path.
        return TryFromUri(literal) ?? FromPlatform(literal, osKernelType);
    }

    /// <summary>
    /// Attempts to extract EntryPath from an absolute URI
    /// </summary>
    /// <param name="literal">The literal.</param>
    private static EntryPath? TryFromAbsoluteUri(string? literal)
    {
        // Requiring "://" keeps Windows paths such as "C:\x" away from Uri.TryCreate, which would
        // otherwise read them as file URIs.
        if (literal is not ({ } s and not "") ||
            !s.Contains(Uri.SchemeDelimiter) ||
            !Uri.TryCreate(s, UriKind.Absolute, out var uri))
            return null;
        return FromUri(uri);
    }

    /// <summary>
    /// Attempts to extract EntryPath from any path (URI or local path)
    /// </summary>
    /// <param name="path">The literal.</param>
    public static EntryPath? TryFromAnyPath(AnyPath path)
    {
        // An EntryPath already present takes precedence over the URI.
        if (path.EntryPath != null)
            return path.EntryPath;
        if (path.Uri != null)
            return FromUri(path.Uri);
        return null;
    }

    /// <summary>
    /// Attempts to parse literal as if it was a native file path
    /// </summary>
    /// <param name="literal">The literal.</param>
    private static EntryPath? TryFromFileOrCifsUri(string? literal)
    {
        if (literal.IsNullOrEmpty())
            return null;
        var protocolIndex = literal.IndexOf(Uri.SchemeDelimiter, StringComparison.Ordinal);
        if (protocolIndex < 0)
            return null;
        var sections = literal[(protocolIndex + Uri.SchemeDelimiter.Length)..].Split('/');
        var parts = new List<string> { sections[0], literal[..protocolIndex] };
        parts.AddRange(sections.Skip(1));
        return Absolute(parts);
    }

    /// <summary>
    /// Creates an entry path from UNIX-style file name, absolute path
    /// Tilde have to be replaced
    /// </summary>
    public static EntryPath FromUnix(string? literal)
    {
        // Null or empty input gives the empty absolute path.
        if (literal.IsNullOrEmpty())
            return Absolute();
        // A slash-free word that looks like a host becomes a host-only path, not a relative name.
        if (IsHostname(literal))
        {
            if (IsLocalHost(literal))
                return Absolute(LocalHostName);
            return Absolute(literal);
        }
        if (literal[0] != '/')
            return Relative(literal.Split(HostSeparator, StringSplitOptions.RemoveEmptyEntries));
        // Rooted paths are local files, e.g. "/usr/local" gives ["localhost", "file", "usr",
        // "local"].
        var parts = literal.Split(HostSeparator, StringSplitOptions.RemoveEmptyEntries).ToList();
        parts.Insert(0, FileProtocol);
        parts.Insert(0, LocalHostName);
        return Absolute(parts);
    }

    /// <summary>
    /// Gets this, as a <see cref="OSKernelType.Unix"/> literal
    /// </summary>
    /// <returns></returns>
    public string? ToUnix()
    {
        // Relative paths are joined without a leading slash and without the ".." check.
        if (!IsAbsolute)
            return string.Join('/', Parts);
        if (Length == 0)
            return null;
        if (Length == 1)
            return LocalHost ? LocalHostName : Host;
        // A non-local host or a non-file protocol has no Unix form; the resulting null lets
        // ToPlatformOrUri fall back to the URI.
        if (!IsLocalHost(Host))
            return null;
        if (!IsLocalProtocol(Protocol))
            return null;
        var parts = Parts.Skip(2);
        // Relatives are seen as absolute, as we're local (and =~ local are seen as "local")
        // so we give "/"+parts
        return ToUnixPath(parts);
    }

    /// <summary>
    /// Joins parts to form Unix path
    /// </summary>
    private string ToUnixPath(IEnumerable<string> parts)
    {
        const char separator = UnixPathSeparator;
        // For example, ["usr", "bin"] gives "/usr/bin", and a ".." part throws
        // FileSystem9PathNotSupported.
        return "/" + string.Join(separator, parts.Select(CheckPart));
    }

    /// <summary>
    /// Converts a Linux/MacOS like file name to a friendly file name (bin/pro1.bin → Pro1.bin)
    /// </summary>
    public static string? GetNiceUnix(string? rawName, bool allowDashes = false)
    {
        // With dashes allowed, word boundaries inside camel case become dashes before lowercasing.
        if (allowDashes)
            rawName = WordBoundary.Replace(rawName, match => match.Groups["pw"].Value + "-" + match.Groups["nw"].Value);

        var sb = new StringBuilder();
        for (var index = 0; index < rawName.Length; index++)
        {
            var c = rawName[index];
            if (c == '·')
                sb.Append('.');
            else
            {
                var prev = index > 0 ? rawName[index - 1] : '\0';
                var next = index < rawName.Length - 1 ? rawName[index + 1] : '\0';
                // Everything is lowercased except a 'T' or 'W' between digits and a 'Z' after a
                // digit, so "Pro1·Bin" gives "pro1.bin" while "12T34Z" is kept.
                var boundary = c == 'T' && char.IsDigit(prev) && char.IsDigit(next) ||
                               c == 'W' && char.IsDigit(prev) && char.IsDigit(next) ||
                               c == 'Z' && char.IsDigit(prev);
                sb.Append(boundary ? c : char.ToLower(c));
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Converts a string literal to Win32 path. Parses both Unix and Win32 literals, and composes platform fine.
    /// </summary>
    // ReSharper disable once FlagArgument
    public static EntryPath FromWin32(string? literal)
    {
        if (literal.IsNullOrEmpty())
            return Absolute();

        if (IsHostname(literal))
        {
            if (IsLocalHost(literal))
                return Absolute(LocalHostName);
            return Absolute(literal);
        }

        // "\\?" alone means the local file root, mirroring ToWin32Full, which returns "\\?" when
        // there are no parts.
        if (literal == @"\\?")
            return Absolute(LocalHostName, FileProtocol);

        var (parts, isAbsolute) = GetWin32Parts(literal);
        if (!isAbsolute)
            return Relative(parts);
        return Absolute(parts);
    }

    /// <summary>
    /// Gets the NOT nice <c>FreeBSD 11·i386</c> form, but with proper slashes <c>FreeBSD 11\i386</c>.
    /// If it is local path (<see cref="IsAbsolute"/>), returns local path.
    /// If it is network path like local:// protocol, 
    /// </summary>
    public string? ToShortWin32()
    {
        // The short form never adds the long prefix; CIFS paths still get "\\".
        return ToWin32(false, IsAbsolute);
    }

    /// <summary>
    /// Gets the NOT nice <c>FreeBSD 11·i386</c> form, but with proper slashes <c>FreeBSD 11\i386</c>.
    /// If this is not an absolute path (<see cref="IsAbsolute"/>), returns local path.
    /// If it is network path (like local:// protocol), returns UNC path
    /// </summary>
    public string? ToLongWin32()
    {
        // The long form always adds the "\\?\" or "\\?\UNC\" prefix.
        return ToWin32(true, IsAbsolute);
    }

    /// <summary>
    /// Gets the NOT nice <c>FreeBSD 11·i386</c> form, but with proper slashes <c>FreeBSD 11\i386</c>.
    /// If path is too long, it starts with "\\?\", e.g. "\\?\UNC\localhost\C$\Documents and Settings\Administrator\My Documents"
    /// UNC try to use UNC prefix
    /// </summary>
    public string? ToWin32()
    {
        // This form adds the long prefix only when the path is longer than 260 characters.
        return ToWin32(null, IsAbsolute);
    }

    /// <summary>
    /// Gets parts, including an eventual drives (first element, e.g. "C:")
    /// </summary>
    private static (IList<string> Parts, bool IsAbsolute) GetWin32Parts(string? file)
    {
        // Paths starting with two separators are UNC or long-prefixed and skip the drive checks.
        // Absolute results get host and protocol in front, e.g. "C:\Windows" gives ["localhost",
        // "file", "C:", "Windows"].
        if (file.IsNullOrEmpty())
            throw new FileSystem9Exception("Path must be non-empty and non-null", (EntryPath?)null, Event9.FilesystemFileErrorTechnical);
        var isAbsolute = true;
        if (!StartsWithDoubleSeparator(file))
        {
            (file, isAbsolute) = GetWin32FileAbsolute(file);
        }
        var (protocol, host, relativePath) = SplitVolumeRoot(file);
        var list = relativePath.Split(Win32PathSeparators, StringSplitOptions.RemoveEmptyEntries).ToList();
        if (isAbsolute)
        {
            list.Insert(0, protocol);
            list.Insert(0, host);
        }
        return (list, isAbsolute);
    }

    private static (string, bool) GetWin32FileAbsolute(string file)
    {
        var isAbsolute = true;
        // "C:\x" is absolute and "x\y" is relative. A bare "C:" is kept as the drive alone, and
        // "C:x" throws.
        var (first, rest) = GetDriveWin32FileInfo(file);
        if (IsDirectorySeparator(rest.FirstOrDefault()))
        {
            if (first == null)
            {
                // A rooted path without a drive is accepted only with forward slashes. It gets the
                // current directory's root in front; the mixed separators are split away later.
                if (file.Contains('\\') || !file.Contains('/'))
                    throw new FileSystem9Exception("Invalid absolute local path without drive", (EntryPath?)null, Event9.FilesystemFileErrorTechnical);
                // Something like "/GalrozaOne/config.txt"
                file = System.IO.Path.GetPathRoot(System.IO.Directory.GetCurrentDirectory()) + file;
            }
        }
        else
        {
            if (first == null)
            {
                isAbsolute = false;
            }
            else if (rest == "")
                file = first;
            else
                throw new FileSystem9Exception("Invalid path with drive and relative path", (EntryPath?)null, Event9.FilesystemFileErrorTechnical);
        }
        return (file, isAbsolute);
    }

    private static bool IsDirectorySeparator(char first) => Win32PathSeparators.Contains(first);

    private static bool IsAbsoluteLocalPath(string path) => IsDirectorySeparator(path.FirstOrDefault());

    private static bool StartsWithDoubleSeparator(string path)
    {
        // At least three characters are needed, so a lone "\\" is not taken as UNC.
        return path.Length > 2 && IsDirectorySeparator(path[0]) && IsDirectorySeparator(path[1]);
    }

    /// <summary>
    /// Returns drive and rest
    /// </summary>
    private static (string?, string) GetDriveWin32FileInfo(string path)
    {
        // Any letter followed by ':' counts as a drive, e.g. "D:\data" gives ("D:", "\data").
        if (path.Length < 2)
            return (null, path);
        if (!char.IsLetter(path[0]))
            return (null, path);
        if (path[1] != ':')
            return (null, path);
        return (path[..2], path[2..]);
    }

    /// <summary>
    /// Returns what kind of file protocol the file has (e.g. "cifs:" for "\\server\folder\file.txt" )
    /// </summary>
    internal static (string Protocol, string Host, string Path) SplitVolumeRoot(string path)
    {
        // Long prefixes are removed first: "\\?\C:\x" becomes local "C:\x", and "\\?\UNC\srv\s"
        // becomes CIFS host "srv".
        path = RemoveLongPathPrefix(path);

        // "GLOBALROOT\" is matched case-insensitively and stays as the first path part, so
        // ToWin32Full can restore its prefix.
        if (path.StartsWith(GlobalRoot + Win32PathSeparator, StringComparison.OrdinalIgnoreCase))
            return (FileProtocol, LocalHostName, path);

        if (!path.StartsWith("\\\\"))
            return (FileProtocol, LocalHostName, path);

        var index = path.IndexOf('\\', 2);
        if (index > 0)
            return (CifsProtocol, path.Substring(2, index - 2), path.Substring(index + 1));
        // A server without a share, e.g. "\\srv", gives host "srv" and an empty path.
        return (CifsProtocol, path.Substring(2), "");
    }

    /// <summary>
    /// The long UNC prefix is tested first because it also starts with the short prefix.
    /// </summary>
    private static string RemoveLongPathPrefix(string path) =>
        path.StartsWith(Win32LongUncPrefix) ?
            $"{Win32PathSeparator}{Win32PathSeparator}{path[Win32LongUncPrefix.Length..]}" :
            path.StartsWith(Win32UncPrefix) ?
                path[Win32UncPrefix.Length..] :
                path;

    /// <summary>
    /// Converts to Win32
    /// </summary>
    /// <param name="uncIfPossible">If true, gets the path with \\files\etc. If false, returns the localhost (or even current) one, i.e. C:\etc. If null, returns UNC if length is above 260 characters.</param>
    /// <param name="absolute">If not absolute, doesn't return UNC and drive</param>
    private string? ToWin32(bool? uncIfPossible, bool absolute)
    {
        // Relative paths get neither a drive nor a prefix.
        if (!absolute)
            return string.Join(Win32PathSeparator, Parts.Select(CheckPart));
        if (Length == 0)
            return null;
        if (Length == 1)
            return LocalHost ? LocalHostName : this[0];
        return ToWin32Full(Host, Protocol, Parts.Skip(2).ToArray(), uncIfPossible);
    }

    /// <summary>
    /// converts to Win32
    /// </summary>
    private static string ToWin32WithPrefixIfLong(string path, bool? uncIfPossible, string notLongPrefix, string? shortPrefix)
    {
        // A null flag adds the prefix only when the path is over 260 characters, the classic Win32
        // path limit; the length is measured without the prefix.
        if (uncIfPossible ?? path.Length > 260)
            return notLongPrefix + path;
        return shortPrefix is not null ? shortPrefix + path : path;
    }

    /// <summary>
    /// Converts this from host+parts to Win32 path
    /// </summary>
    private string? ToWin32Full(string? host, string? protocol, IReadOnlyList<string> parts, bool? uncIfPossible)
    {
        var path = string.Join(Win32PathSeparator, parts.Select(CheckPart));

        // For example, ["srv", "cifs", "share"] gives "\\srv\share", or "\\?\UNC\srv\share" in the
        // long form.
        if (protocol == CifsProtocol)
        {
            if (path.IsNullOrEmpty())
                return ToWin32WithPrefixIfLong((host ?? ""), uncIfPossible, Win32LongUncPrefix, @"\\");
            return ToWin32WithPrefixIfLong($"{host}{Win32PathSeparator}{path}", uncIfPossible, Win32LongUncPrefix, @"\\");
        }

        // Protocols other than cifs, file and files have no Win32 form.
        if (!IsLocalProtocol(protocol))
            return null;
        if (IsLocalHost(host))
        {
            if (!parts.Any())
                return @"\\?";
            // GLOBALROOT paths always get "\\?\", whatever their length.
            if (GlobalRoot.NoCaseEquals(parts[0]))
                return Win32UncPrefix + path;
        }
        // For file paths the host is not part of the result; the first folder acts as the drive,
        // e.g. ["localhost", "file", "C:", "x"] gives "C:\x".
        return ToWin32WithPrefixIfLong(path, uncIfPossible, Win32UncPrefix, null);
    }


    /// <summary>
    /// Both "file" and "files" count as local protocols.
    /// </summary>
    private static bool IsLocalProtocol(string? protocol) => protocol == FileProtocol || protocol == "files";

    /// <summary>
    /// Gets a nice win32 file name
    /// </summary>
    public static string? GetNiceWin32(string? rawFileName)
    {
        return rawFileName!.Replace("·", "");
    }
}

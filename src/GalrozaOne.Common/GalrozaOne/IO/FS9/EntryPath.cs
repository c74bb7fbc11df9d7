using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.Net.Name;
using GalrozaOne.Net.Utility;
using GalrozaOne.Text;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// Entry path (what is commonly known as a path in a filesystem)
/// </summary>
[DataContract(Name = "EntryPath")]
[CollectionBuilder(typeof(EntryPathBuilder), nameof(EntryPathBuilder.Create))]
public partial class EntryPath : IEquatable<EntryPath>, IFormattable, ILiteralParameter, IComparable<EntryPath>, IComparable, IEnumerable<string>
{
    /// <summary>
    /// The parts
    /// </summary>
    private readonly ILookupTable _parts;

    /// <summary>
    /// The is absolute
    /// </summary>
    private readonly bool _isAbsolute;

    /// <summary>
    /// The host cache
    /// </summary>
    private (string Host, int? Port, string UserInfo)? _hostPortUserInfoCache;

    /// <summary>
    /// The local host name
    /// </summary>
    public const string LocalHostName = "localhost";

    /// <summary>
    /// The file protocol
    /// </summary>
    public const string FileProtocol = "file";

    /// <summary>
    /// The CIFS protocol
    /// </summary>
    public const string CifsProtocol = "cifs";

    /// <summary>
    /// The component protocol
    /// </summary>
    public const string ComponentProtocol = "component";

    /// <summary>
    /// The volumes protocol
    /// </summary>
    public const string VolumeProtocol = "volumes";

    /// <summary>
    /// The ellipsis part
    /// </summary>
    public const string Ellipsis = "[…]";

    /// <summary>
    /// The scheme used when there is no protocol
    /// </summary>
    public const string NoScheme = "s-";

    /// <summary>
    /// Unix path separator
    /// </summary>
    public const char UnixPathSeparator = '/';

    /// <summary>
    /// Win32 path separator
    /// </summary>
    public const char Win32PathSeparator = '\\';

    /// <summary>
    /// Win32 UNC prefix
    /// </summary>
    public const string Win32UncPrefix = @"\\?\";

    /// <summary>
    /// Win32 long UNC prefix
    /// </summary>
    public const string Win32LongUncPrefix = @"\\?\UNC\";

    /// <summary>
    /// The global root
    /// </summary>
    public const string GlobalRoot = "GLOBALROOT";

    /// <summary>
    /// Stores the parts as given. For absolute paths the layout is host first, then protocol, then
    /// folders; relative paths hold folders only.
    /// </summary>
    private EntryPath(bool isAbsolute, ILookupTable parts)
    {
        _parts = parts;
        IsAbsolute = isAbsolute;
    }

    /// <summary>
    /// An empty path, absolute (the root) or relative.
    /// </summary>
    protected EntryPath(bool isAbsolute)
        : this(isAbsolute, PathPartsFactory.Empty)
    {
    }

    protected EntryPath(bool isAbsolute, ReadOnlySpan<string> parts)
        : this(isAbsolute, PathPartsFactory.FromStrings(parts))
    {
    }

    protected EntryPath(bool isAbsolute, IEnumerable<string> parts)
        : this(isAbsolute, PathPartsFactory.FromSequence(parts))
    {
    }

    /// <summary>
    /// A path made of a first part (the host, for an absolute path) and the following parts.
    /// </summary>
    protected EntryPath(bool isAbsolute, string? firstPart, string[] parts)
        : this(isAbsolute, firstPart is null ? PathPartsFactory.FromStrings(parts) : PathPartsFactory.FromPrefixAndParts(firstPart, parts))
    {
    }

    /// <summary>
    /// The parts of <paramref name="entryPath"/>, as an absolute or relative path.
    /// </summary>
    protected EntryPath(bool isAbsolute, EntryPath entryPath)
        : this(isAbsolute, entryPath._parts)
    {
    }

    /// <summary>
    /// A copy of <paramref name="entryPath"/> (derived entries carry a path this way).
    /// </summary>
    protected EntryPath(EntryPath entryPath)
        : this(entryPath.IsAbsolute, entryPath._parts)
    {
    }

    /// <summary>
    /// The first <paramref name="length"/> parts of <paramref name="entryPath"/>.
    /// </summary>
    private EntryPath(EntryPath entryPath, int length)
        : this(entryPath, 0, length)
    {
    }

    /// <summary>
    /// <paramref name="length"/> parts of <paramref name="entryPath"/> from <paramref name="startIndex"/>;
    /// only a path that starts at the first part keeps being absolute.
    /// </summary>
    private EntryPath(EntryPath entryPath, int startIndex, int length)
        : this(entryPath.IsAbsolute && startIndex == 0, PathPartsFactory.Wrap(entryPath._parts, startIndex, length))
    {
    }

    private EntryPath(Uri? uri)
    {
        if (uri is null)
        {
            IsAbsolute = true;
            _parts = PathPartsFactory.Empty;
            return;
        }
        if (uri.IsAbsoluteUri)
        {
            // This reverses the "xe--" escaping written by HostEscape, so a host survives a round
            // trip through ToLiteralUri.
            var host = HostUnicodeUnescape(uri.Host);
            // "~" and loopback hosts collapse to "localhost", so equivalent local paths hold the
            // same first part.
            if (IsLocalHost(host))
                host = LocalHostName;
            if (!uri.UserInfo.IsNullOrEmpty())
                host = uri.UserInfo + "@" + host;
            if (!uri.IsDefaultPort)
                host += $":{uri.Port}";
            var parts = new List<string> { host };
            // The "s-" scheme is only a placeholder written for host-only paths, so it is not kept
            // as a protocol part.
            if (uri.Scheme != NoScheme)
                parts.Add(uri.Scheme);
            // The fragment is joined before unescaping, so a '#' inside a name stays in the path.
            // Empty segments from "//" or a trailing slash produce no parts.
            parts.AddRange(Uri.UnescapeDataString(uri.AbsolutePath + uri.Fragment).Split(HostSeparator, StringSplitOptions.RemoveEmptyEntries));
            // The query sticks to the last part, which is the host or protocol when there are no
            // folders. QueryEscape splits it again at '?'.
            if (!uri.Query.IsNullOrEmpty())
                parts[^1] += uri.Query;
            IsAbsolute = true;
            _parts = PathPartsFactory.FromSequence(parts);
            return;
        }
        // A relative URI is split as it stands, without unescaping; FromLiteralParameter unescapes
        // before it gets here.
        var relativeParts = uri.ToString().Split(HostSeparator, StringSplitOptions.RemoveEmptyEntries);
        IsAbsolute = false;
        _parts = PathPartsFactory.FromStrings(relativeParts.AsSpan());
    }

    /// <summary>
    /// EOL host separator
    /// </summary>
    private static readonly char[] HostSeparator = { '/' };

    /// <summary>
    /// The absolute
    /// </summary>
    private static readonly EntryPath EmptyAbsolute = new(true, ReadOnlySpan<string>.Empty);

    /// <summary>
    /// The relative
    /// </summary>
    private static readonly EntryPath EmptyRelative = new(false, ReadOnlySpan<string>.Empty);

    /// <summary>
    /// Matches a lowercase letter followed by an uppercase one, so GetNiceUnix can insert a dash,
    /// e.g. "freeBsd" becomes "free-bsd".
    /// </summary>
    private static readonly Regex WordBoundary = RegexFactory.Create("(?<pw>[a-z])(?<nw>[A-Z])", RegexOptions.Compiled);

    /// <summary>
    /// The UTF-8 escaper
    /// </summary>
    private static readonly CharEscaper Escaper = new("-", 16, 2, "");

    /// <summary>
    /// The accepted chars
    /// </summary>
    private static CharSelector _acceptedChars = new CategoryCharSelector(null, null, null, null, "abcdefghijklmnopqrstuvwxyz0123456789.@", null, null, null);

    /// <summary>
    /// The secure host escaper (punycode is not supported)
    /// </summary>
    private static readonly StringEscaper HostEscaper = new(_acceptedChars, Escaper, Encoding.UTF8, "xe--");

    /// <summary>
    /// Win32 path separators
    /// </summary>
    public static readonly char[] Win32PathSeparators = { '\\', '/' };

    /// <summary>
    /// Gets empty entry path (no parts).
    /// </summary>
    [DataMember(Name = "Parts")]
    public IEnumerable<string> Parts { get => YieldParts(); init => _parts = PathPartsFactory.FromSequence(value); }

    /// <summary>
    /// Parts count
    /// </summary>
    public int Length => _parts.GetCount();

    /// <summary>
    /// Gets a value indicating whether this instance is absolute path
    /// </summary>
    [DataMember(Name = "IsAbsolute", EmitDefaultValue = false)]
    [DefaultValue(true)]
    public virtual bool IsAbsolute { get => _isAbsolute; init => _isAbsolute = value; }

    /// <summary>
    /// Indexing.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <returns/>
    public string this[int index] => _parts[index];

    /// <summary>
    /// Ranging.
    /// </summary>
    /// <param name="range">The range.</param>
    /// <returns/>
    public EntryPath this[Range range] => GetPathOrRange(range.Start, range.End);

    /// <summary>
    /// Indexing.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <returns/>
    public string this[Index index] => this[GetValidIndex(index)];

    /// <summary>
    /// File name (i.e., the last part)
    /// </summary>
    public string? Name => Length == 0 ? null : this[Length - 1];

    /// <summary>
    /// Returns usually the host (e.g. "localhost", "user@host.example:33/", "[::1]:1234",), and in the exceptional case
    /// there is no host, corresponding data (.e.g. GUID for volumes protocol)
    /// </summary>
    public virtual string? FullHost
    {
        // A relative path has no host, so asking for one throws. The first part may still carry
        // user info and a port, e.g. "user@h:22".
        get
        {
            if (!IsAbsolute)
                throw new InvalidOperationException();
            if (Length == 0)
                return null;
            return this[0];
        }
    }

    /// <summary>
    /// Gets the host, port tuple
    /// </summary>
    public (string? Host, int? Port) HostPort => (HostPortUserInfo.Host, HostPortUserInfo.Port);

    /// <summary>
    /// Gets the host, port, user info tuple
    /// </summary>
    public (string? Host, int? Port, string? UserInfo) HostPortUserInfo => _hostPortUserInfoCache ?? (_hostPortUserInfoCache = GetHostPortUserInfo()).Value;

    /// <summary>
    /// Gets the host as seen in URL/INP entries. Note that it still could contain UserInfo etc.
    /// </summary>
    /// <value>The host.</value>
    public string? Host => HostPortUserInfo.Host;

    /// <summary>
    /// Gets the port
    /// </summary>
    public int? Port => HostPortUserInfo.Port;

    /// <summary>
    /// Gets the user information.
    /// </summary>
    /// <value>The user information.</value>
    public string? UserInfo => HostPortUserInfo.UserInfo;

    /// <summary>
    /// Gets the user info as credential
    /// </summary>
    public NetworkCredential? UserInfoCredential
    {
        get
        {
            var userInfo = HostPortUserInfo.UserInfo;
            if (userInfo == null)
                return null;
            return UriUtility.GetCredentialFromUserInfo(userInfo);
        }
    }

    /// <summary>
    /// Gets the protocol, e.g. file, http, whatever. This is also the first element after any host element (fqdn, etc.)
    /// </summary>
    public virtual string? Protocol
    {
        // The arrow form goes into the exception data so the failing path is visible in logs. A
        // host-only path has no protocol and gives null.
        get
        {
            if (!IsAbsolute)
            {
                var exception = new InvalidOperationException();
                exception.Data.Add("Literal", ToArrowString());
                throw exception;
            }
            if (Length < 2)
                return null;
            return this[1];
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is localhost (based on <see cref="IsLocalHost(string)"/>)
    /// </summary>
    public bool LocalHost => IsLocalHost(Host);

    /// <summary>
    /// Converts back to URI.
    /// </summary>
    public Uri? Uri => GetUri(ToLiteralUri(true), null);

    /// <summary>
    /// Gets the literal URI of current object, which may not comply with real URI norms.
    /// </summary>
    public string LiteralUri => ToLiteralUri(false);

    /// <summary>
    /// Gets the path as its string value: the current platform's form, else the literal URI (what
    /// <see cref="FromUriOrCurrentPlatform"/> reads back).
    /// </summary>
    public string StringValue => ToPlatformOrUri()!;

    /// <summary>
    /// Relative paths get a leading "." so they are not read as absolute, e.g. relative ["a", "b"]
    /// gives ".→a→b".
    /// </summary>
    private string ToArrowString()
    {
        var parts = Parts;
        if (!IsAbsolute)
            parts = new[] { "." }.Concat(parts);
        return string.Join("→", parts);
    }

    /// <summary>
    /// Determines whether the specified host is local host.
    /// </summary>
    /// <param name="host">The host.</param>
    /// <returns><c>true</c> if the specified host is local host; otherwise, <c>false</c>.</returns>
    public static bool IsLocalHost(string? host)
    {
        // "~" counts as local as well, matching the host normalization in the URI constructor.
        return host == LocalHostName || host == "~" || DnsEx.IsLoopback(host);
    }

    /// <summary>
    /// Gets a value indicating whether given string looks like a FQDN (or "localhost", or "~"
    /// </summary>
    /// <param name="hostOrPath">The host or path.</param>
    /// <returns><c>true</c> if the specified host or path is a host; otherwise, <c>false</c>.</returns>
    public static bool IsHost(string hostOrPath)
    {
        if (IsHostname(hostOrPath))
            return true;
        return IsAddress(hostOrPath);
    }

    /// <summary>
    /// A bare word such as "docs" passes this test, so FromUnix and FromWin32 treat it as a host
    /// rather than a relative name. A drive such as "C:" fails because of the ':'.
    /// </summary>
    private static bool IsHostname(string? name)
    {
        if (name.IsNullOrEmpty())
            return false;
        return char.IsLetterOrDigit(name[0]) && name.Skip(1).All(ch => !@"/\:@?""<>|".Contains(ch));
    }

    private static bool IsAddress(string host)
    {
        return IPAddress.TryParse(host, out _);
    }

    /// <summary>
    /// With no host part, all three values are null, including UserInfo despite its declared type.
    /// </summary>
    private (string? Host, int? Port, string UserInfo) GetHostPortUserInfo()
    {
        var fullHost = FullHost;
        if (fullHost == null)
            return (null, null, null!);
        return fullHost.SplitHostPortUserInfo();
    }

    /// <summary>
    /// This is lazy; parts are read from the table only as the caller enumerates.
    /// </summary>
    private IEnumerable<string> YieldParts()
    {
        for (var index = 0; index < _parts.GetCount(); index++)
            yield return _parts[index];
    }

    /// <summary>
    /// Gets the parent, or <see langword="null" /> if there is no parent.
    /// </summary>
    /// <summary>
    /// The root of the path: its host and protocol (the path itself when it has no more parts).
    /// </summary>
    public EntryPath GetRoot() => Length <= 2 ? this : new EntryPath(this, 2);

    [DebuggerStepThrough]
    public virtual EntryPath? GetParent()
    {
        // An empty path has no parent. A host-only absolute path has the empty absolute path as
        // its parent, not null.
        if (Length == 0)
            return null;
        return new EntryPath(this, Length - 1);
    }

    /// <summary>
    /// Returns true if is component is matched.
    /// </summary>
    /// <returns><c>true</c> if is component matched, <c>false</c> otherwise</returns>
    public bool IsComponent() => Protocol == ComponentProtocol;

    /// <summary>
    /// Returns a new entry path, built from the current, appending the given part.
    /// </summary>
    public static EntryPath operator /(EntryPath path, string appendedPart)
    {
        return path.Add(appendedPart);
    }

    /// <summary>
    /// Adds the specified new part.
    /// </summary>
    protected virtual EntryPath Add(string appendedPart)
    {
        // The appended part is not checked here; ".." is only rejected when converting to a
        // platform string, by CheckPart.
        return new EntryPath(IsAbsolute, PathPartsFactory.Narrow(_parts, appendedPart));
    }

    /// <summary>
    /// Returns a new entry path, built from the current, appending the given parts.
    /// </summary>
    public static EntryPath operator /(EntryPath path, IEnumerable<string> appendedParts)
    {
        return Catenate(path, PathPartsFactory.FromSequence(appendedParts));
    }

    /// <summary>
    /// When nothing is appended, the same instance is returned and no copy is made.
    /// </summary>
    private EntryPath CatenateWithoutIndirection(ILookupTable parts)
    {
        if (parts.GetCount() == 0)
            return this;
        return new EntryPath(IsAbsolute, PathPartsFactory.Combine(_parts, parts));
    }

    /// <summary>
    /// Returns a new entry path, built from the current, appending the given sub-path.
    /// </summary>
    public static EntryPath operator /(EntryPath path, EntryPath subPath)
    {
        // An empty relative left side acts as identity, so the result keeps subPath's kind.
        // Otherwise the left side's kind wins, and an absolute subPath's host and protocol become
        // plain folders.
        if (path.Length == 0 && !path.IsAbsolute)
            return subPath;

        return Catenate(path, subPath._parts);
    }

    private static EntryPath Catenate(EntryPath path, ILookupTable parts)
    {
        if (parts.GetCount() == 0)
            return path;
        return path.CatenateWithoutIndirection(parts);
    }

    /// <summary>
    /// Enumerates this instance.
    /// </summary>
    public IEnumerator<string> GetEnumerator()
    {
        return Parts.GetEnumerator();
    }

    /// <summary>
    /// Determines whether the specified <see cref="object" /> is equal to this instance.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    public override bool Equals(object? obj)
    {
        // Equality, hashing and ordering all go through EntryPathComparer.Default, so they stay
        // consistent with each other.
        return ((IEquatable<EntryPath>)this).Equals(obj as EntryPath);
    }

    bool IEquatable<EntryPath>.Equals(EntryPath? a)
    {
        return EntryPathComparer.Default.Equals(this, a);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    public override int GetHashCode()
    {
        return EntryPathComparer.Default.GetHashCode(this);
    }

    /// <summary>
    /// The literal data, usable with <see cref="LiteralDataProvider"/>
    /// </summary>
    public string ToLiteralParameter()
    {
        // This is the escaped URI form; FromLiteralParameter parses it back.
        return ToLiteralUri(true);
    }

    /// <summary>
    /// Inverse of ToString().
    /// </summary>
    /// <param name="literal">the file name (or absolute URI)</param>
    /// <returns>an EntryPath</returns>
    public static EntryPath FromLiteralParameter(string literal)
    {
        // Relative literals are written with a leading "/" by EnumerateParts. Anything else must
        // be an absolute URI, or the Uri constructor throws.
        if (literal.StartsWith("/"))
            return new EntryPath(new Uri(Uri.UnescapeDataString(literal), UriKind.Relative));

        return new EntryPath(new Uri(literal, UriKind.Absolute));
    }

    /// <summary>
    /// Returns a string that represents this instance.
    /// </summary>
    public override string ToString()
    {
        // The provider is passed along, but the formatting below does not use it.
        return ToString(null, Fiber.CurrentUICulture);
    }


    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Formats the value of the current instance using the specified format.
    /// </summary>
    /// <param name="format">The format to use, or “w” for Win32 format, or “x” for Unix format, or “u” for URI format.</param>
    /// <param name="formatProvider">The provider to use to format the value.</param>
    /// <returns>
    /// The value of the current instance in the specified format.
    /// </returns>
    public string ToString(string? format, IFormatProvider? formatProvider)
    {
        // Any format other than "w", "x" or "u" gives the current platform form. When no platform
        // form exists (a non-local host or a non-file protocol), it falls back to the literal URI.
        return format switch
        {
            "w" => ToPlatformOrUri(OSKernelType.Win32)!,
            "x" => ToPlatformOrUri(OSKernelType.Unix)!,
            "u" => LiteralUri,
            _ => ToPlatformOrUri()!
        };
    }

    /// <summary>
    /// Implements the operator ==.
    /// </summary>
    /// <returns>
    /// The result of the operator.
    /// </returns>
    public static bool operator ==(EntryPath? a, EntryPath? b)
    {
        if (a is null)
            return b is null;
        return a.Equals(b);
    }

    /// <summary>
    /// Implements the operator !=.
    /// </summary>
    /// <returns>
    /// The result of the operator.
    /// </returns>
    public static bool operator !=(EntryPath? a, EntryPath? b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Gets valid index
    /// </summary>
    /// <param name="index">Maybe end indexed index</param>
    /// <returns>actual index</returns>
    private int GetValidIndex(Index index)
    {
        // A from-end index counts back from Length, e.g. ^1 on 5 parts gives 4. No bounds check is
        // made here.
        return index.IsFromEnd ? Length - index.Value : index.Value;
    }

    /// <summary>
    /// Gets path, or simplified, from current range
    /// </summary>
    private EntryPath GetPathOrRange(Index start, Index stop)
    {
        // For example, [1..^1] on 5 parts gives start 1, stop 4 and count 3.
        var startIndex = GetValidIndex(start);
        var stopIndex = GetValidIndex(stop);
        var count = stopIndex - startIndex;
        return GetInnerPathRange(startIndex, count);
    }

    /// <summary>
    /// Gets the inner path range.
    /// </summary>
    /// <param name="startIndex">The start index.</param>
    /// <param name="newLength">The count.</param>
    /// <returns></returns>
    private EntryPath GetInnerPathRange(int startIndex, int newLength)
    {
        // "length" is the exclusive end index; an end past Length throws.
        var length = startIndex + newLength;
        if (length > Length)
            throw new ArgumentException("new length is too long", nameof(newLength));
        // Whole-path and parent ranges reuse this instance and GetParent, so derived types keep
        // their own behaviour for those cases.
        if (startIndex == 0)
        {
            if (newLength == Length)
                return this;
            if (newLength == Length - 1)
                return GetParent()!;
        }
        return CreateSubPath(startIndex, newLength);
    }

    /// <summary>
    /// Creates the sub path.
    /// </summary>
    protected virtual EntryPath CreateSubPath(int startIndex, int newLength)
    {
        return new EntryPath(this, startIndex, newLength);
    }

    /// <summary>
    /// Converts e.g. <c>/usr/local/bin</c> to a nice Win32 style filename
    /// </summary>
    /// <param name="osKernelType">Win32 or Linux (Unix or MacOS defaults to Unix,)</param>
    public string? ToPlatformOrUri(OSKernelType? osKernelType = default)
    {
        return ToPlatform(osKernelType) ?? LiteralUri;
    }

    /// <summary>
    /// Converts e.g. <c>/usr/local/bin</c> to a nice Win32 style filename
    /// </summary>
    /// <param name="osKernelType">Win32 or Linux (Unix or MacOS defaults to Unix,) if <see langword="null"/>, uses current platform</param>
    public string? ToPlatform(OSKernelType? osKernelType = default)
    {
        if (osKernelType == null)
            return ToPlatform(PlatformProvider.Kernel);

        return osKernelType switch
        {
            OSKernelType.Default => ToPlatform(PlatformProvider.Kernel),
            OSKernelType.Win32 => ToShortWin32(),
            OSKernelType.Linux => ToUnix(),
            OSKernelType.MacOS => ToUnix(),
            OSKernelType.Unix => ToUnix(),
            OSKernelType.Browser => ToPlatform(PlatformProvider.Kernel),
            _ => throw new ArgumentOutOfRangeException(nameof(osKernelType), (Exception?)null)
        };
    }

    /// <summary>
    /// Converts raw file name (e.g. FreeBSD /usr/bin/whatever.bin) to a nice file name (e.g. "Whatever.bin")
    /// </summary>
    public static string? GetNice(string? rawFileName, bool allowDashes = false)
    {
        return GetNice(rawFileName, PlatformProvider.Kernel, allowDashes);
    }

    /// <summary>
    /// Converts raw file name (e.g. FreeBSD /usr/bin/whatever.bin) to a nice file name (e.g. "Whatever.bin")
    /// </summary>
    public static string? GetNice(string? rawFileName, OSKernelType osKernelType, bool allowDashes = false)
    {
        // Only Linux and Unix get the Unix rules; every other kernel, MacOS included, gets the
        // Win32 rules.
        return osKernelType is OSKernelType.Linux or OSKernelType.Unix
            ? GetNiceUnix(rawFileName, allowDashes)
            : GetNiceWin32(rawFileName);
    }

    /// <summary>
    /// Converts to an ellipsis form, so that first and last parts are displayed, and some of the middle parts are skipped
    /// </summary>
    public string? ToEllipsis(OSKernelType osKernelType, int maximumLength)
    {
        return ToEllipsisLiteral(maximumLength, ep => ep.ToPlatform(osKernelType));
    }

    /// <summary>
    /// Makes a new copy of current instance (same parts), regardless of its derived status.
    /// </summary>
    public EntryPath ShallowClone()
    {
        // A plain EntryPath is returned as is. Derived instances are copied into a plain
        // EntryPath, which drops their overridden behaviour.
        if (GetType() == typeof(EntryPath))
            return this;
        return new EntryPath(this);
    }

    /// <summary>
    /// Gets the common ancestor, if relevant.
    /// </summary>
    /// <param name="a">The first path.</param>
    /// <param name="b">The second path.</param>
    /// <param name="comparer">The used comparer. <c>null</c> is allowed and means the <see cref="EntryPathComparer.Default"/> is used</param>
    /// <returns>The common ancestor; or themselves if some path are empty; or <c>nil</c> if none of theme are ancestor of each other.</returns>
    /// <exception cref="System.InvalidOperationException">Both paths must be either relative or absolute</exception>
    public static EntryPath? GetCommonAncestor(EntryPath? a, EntryPath? b, EntryPathComparer? comparer)
    {
        // If one path is null, the other is returned; two nulls give null.
        if (b == null)
            return a;
        if (a == null)
            return b;
        comparer ??= EntryPathComparer.Default;
        if (a.IsAbsolute != b.IsAbsolute)
            throw new InvalidOperationException("Both paths must be either relative or absolute");
        // Checking containment first returns the original instance when one path already contains
        // the other.
        if (comparer.IsSameOrAncestorOf(a, b))
            return a;
        if (comparer.IsSameOrAncestorOf(b, a))
            return b;
        // Parts are compared here with ordinal string equality, not with the given comparer. If
        // even the first part differs, the result is an empty path of a's kind, not null.
        var count = Math.Min(a.Length, b.Length);
        [SuppressMessage("ReSharper", "AccessToModifiedClosure")]
        int FindCommonIndex()
        {
            for (var index = 0; index != count; index++)
            {
                if (a[index] != b[index])
                    return index;
            }

            return count;
        }

        var commonCount = FindCommonIndex();
        return new EntryPath(a, 0, commonCount);
    }

    /// <summary>
    /// Compares the current object with another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>
    /// A value that indicates the relative order of the objects being compared. The return value has the following meanings: Value Meaning Less than zero This object is less than the <paramref name="other" /> parameter.Zero This object is equal to <paramref name="other" />. Greater than zero This object is greater than <paramref name="other" />.
    /// </returns>
    int IComparable<EntryPath>.CompareTo(EntryPath? other)
    {
        return EntryPathComparer.Default.Compare(this, other);
    }

    /// <summary>
    /// Compares the current object with another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>
    /// A value that indicates the relative order of the objects being compared. The return value has the following meanings: Value Meaning Less than zero This object is less than the <paramref name="other" /> parameter.Zero This object is equal to <paramref name="other" />. Greater than zero This object is greater than <paramref name="other" />.
    /// </returns>
    int IComparable.CompareTo(object? other)
    {
        return ((IComparable<EntryPath>)this).CompareTo(other as EntryPath);
    }

    /// <summary>
    /// Gets a debug representation, parts separated by "|", relative paths starting with "."
    /// </summary>
    public string ToDebugString()
    {
        // For example, absolute ["h", "file", "a"] gives "|h|file|a", and relative ["a"] gives
        // ".|a".
        var prefix = IsAbsolute ? "|" : ".|";
        return prefix + string.Join("|", Parts);
    }

    /// <summary>
    /// Gets a value indicating whether this instance can be serialized as is.
    /// </summary>
    public virtual bool IsSerializable => true;

    /// <summary>
    /// Returns this instance if serializable, otherwise a plain copy.
    /// </summary>
    public virtual EntryPath AsSerializable()
    {
        if (IsSerializable)
            return this;
        return ShallowClone();
    }

    /// <summary>
    /// Ensures the part is not a parent reference.
    /// </summary>
    private string CheckPart(string part)
    {
        // A ".." would make the platform string climb above the path, so every platform conversion
        // maps its parts through this check.
        if (part == "..")
            throw new FileSystem9PathNotSupported("Path contains a “..” part", this);
        return part;
    }

    /// <summary>
    /// Literal UTF-7 using our own escaping for URI parameters. This representation is escaped differently
    /// from the one used in URI.
    /// </summary>
    private string ToLiteralUri(bool enumerateParameters)
    {
        return ToLiteralUri(Parts, enumerateParameters);
    }

    /// <summary>
    /// Internal function to generate a literal URI from this instance, outer parts.
    /// </summary>
    private string? ToLiteralUri(IEnumerable<string> outerParts, bool enumerateParameters)
    {
        // An empty absolute path has no literal and gives null. Otherwise host and protocol are
        // skipped here because they form the scheme and authority.
        if (IsAbsolute)
        {
            if (Length == 0)
                return null;
            return ToLiteralHostUri(outerParts.Skip(2), enumerateParameters);
        }
        return EnumerateParts(outerParts, enumerateParameters);
    }

    /// <summary>
    /// Creates a URI literal, i.e. a raw string, maybe without proper escaping (e.g. _ is allowed in hostnames)
    /// </summary>
    private string? ToLiteralHostUri(IEnumerable<string> outerParts, bool enumerateParameters)
    {
        if (FullHost == null)
            return null;
        string? host;
        int? port;
        string? userInfo;
        (host, port, userInfo) = HostPortUserInfo;
        // Loopback and "~" are written as "localhost", matching what the URI constructor produces
        // when parsing.
        if (IsLocalHost(host))
            host = LocalHostName;
        // Only hosts that Uri.CheckHostName rejects are escaped; valid host names and IP addresses
        // are written unchanged.
        var hostPort = UriExtensions.JoinHostPort(HostEscape(host), port);
        // User info is written without escaping.
        if (userInfo != null)
            hostPort = userInfo + "@" + hostPort;
        // A URI needs a scheme, so a host-only path gets the "s-" placeholder, e.g.
        // ["example.org"] gives "s-://example.org". The URI constructor drops it again.
        if (Length == 1)
            return NoScheme + "://" + hostPort;
        var literalUri = Protocol + "://" + hostPort;
        if (Length > 2)
            literalUri += EnumerateParts(outerParts, enumerateParameters);
        return literalUri;
    }

    private static string HostEscape(string host)
    {
        if (Uri.CheckHostName(host) == UriHostNameType.Unknown)
            return HostUnicodeEscape(host);
        return host;
    }

    private static string HostUnicodeEscape(string host)
    {
        return HostEscaper.Escape(host);
    }

    private static string HostUnicodeUnescape(string host)
    {
        if (!host.StartsWith("xe--"))
            return host;
        // Only hosts carrying the "xe--" prefix are unescaped; the prefix itself is left as is,
        // and a literal "--" after it is rewritten before unescaping.
        return HostEscaper.Unescape(host[..4] + host[4..].Replace("--", "-2D-"));
    }

    /// <summary>
    /// Enumerates the parts, with special care for special elements (e.g. father '.')
    /// </summary>
    private string EnumerateParts(IEnumerable<string> outerParts, bool enumerateParameters)
    {
        // Every part but the last is escaped as a path segment. The last part may carry a query,
        // so it goes through QueryEscape. The result always starts with "/", even for relative or
        // empty paths, which FromLiteralParameter relies on.
        var parts = outerParts.ToArray();
        return "/" + string.Join("/", parts.Select((s, i) => i < parts.Length - 1 ? PartEscape(s, enumerateParameters) : QueryEscape(s, enumerateParameters)));
    }

    /// <summary>
    /// Escape for query
    /// </summary>
    private static string QueryEscape(string s, bool enumerateParameters)
    {
        if (!enumerateParameters)
            return s;
        // Only the name before the first '?' is escaped; the parameters after it are kept
        // verbatim.
        return s.SplitHalf('?') is var (c, parameters) ?
            GalrozaOne.Utility.StringEscaping.Url.Escape(c) + (parameters == null ? "" : "?" + parameters) :
            s;
    }

    /// <summary>
    /// Escape for part
    /// </summary>
    private static string PartEscape(string s, bool enumerateParameters)
    {
        return enumerateParameters ? GalrozaOne.Utility.StringEscaping.Url.Escape(s) : s;
    }

    /// <summary>
    /// Converts to URI.
    /// </summary>
    /// <param name="forceAbsoluteIfNone">If true, and <see cref="IsAbsolute"/> returns false, created URI has UriKind.Absolute</param>
    private Uri? GetUri(string relativePath, bool? forceAbsoluteIfNone)
    {
        // A null flag means the URI kind follows IsAbsolute.
        var uriKind = (forceAbsoluteIfNone ?? IsAbsolute) ? UriKind.Absolute : UriKind.Relative;
        try
        {
            return new Uri(relativePath, uriKind);
        }
        catch (UriFormatException)
        {
            // The literal is logged and the exception is rethrown, so callers still see the
            // failure.
            Log9.WriteError($"Invalid URI format: {relativePath} ({uriKind})");
            throw;
        }
    }

    /// <summary>
    /// Converts into an URI literal, but with ellipsis, i.e. /some/long/path → /some/[…]/path. If there are too many parts to fit into <see cref="maximumLength"/>, ellipsis will protrude further.
    /// </summary>
    /// <remarks>This string is not suitable for machine parsing, but only for output for humans.</remarks>
    public string? ToEllipsisLiteralUri(int maximumLength)
    {
        return ToEllipsisLiteral(maximumLength, p => p.ToLiteralUri(false));
    }

    /// <summary>
    /// Converts into a literal with ellipsis, i.e. C:/some/long/path → C:/some/[…]/path. If there are too many parts to fit into <see cref="maximumLength"/>, ellipsis will protrude further.
    /// </summary>
    /// <param name="toLiteral">Literal converter, to literal</param>
    /// <remarks>This string is not suitable for machine parsing, but only for output for humans.</remarks>
    public string? ToEllipsisLiteral(int maximumLength, Func<EntryPath, string?> toLiteral)
    {
        // An empty path gives null. For absolute paths the host and protocol are never elided;
        // only the parts after them are shortened.
        if (Length == 0)
            return null;
        var startIndex = IsAbsolute ? 2 : 0;
        var tail = Parts.Take(startIndex).ToList();
        var parts = Parts.Skip(startIndex).ToList();
        bool first = true;
        while (true)
        {
            var currentLiteral = toLiteral(new EntryPath(IsAbsolute, tail.Concat(parts)));
            // The loop stops as soon as the literal fits. Once two or fewer parts remain, it
            // returns the literal even if that is still too long.
            if (currentLiteral == null || currentLiteral.Length <= maximumLength)
                return currentLiteral;
            if (parts.Count <= 2)
                return currentLiteral;
            // The first round swaps the middle part for the ellipsis. Later rounds remove two
            // entries at the same index and insert one ellipsis, so the count drops by one each
            // round. For example, [a, b, c, d, e, f] becomes [a, b, …, d, e, f], then [a, b, …, e,
            // f], then [a, …, e, f].
            var removeIndex = parts.Count / 2 - 1;
            if (!first)
                parts.RemoveAt(removeIndex);
            parts.RemoveAt(removeIndex);
            parts.Insert(removeIndex, Ellipsis);
            first = false;
        }
    }
}

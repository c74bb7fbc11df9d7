using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Text;

namespace GalrozaOne.Http;

/// <summary>
/// Abstract HTTP header (request or response)
/// </summary>
public abstract class HttpHeader
{
    public const string ConnectionTypeClose = "Close";
    public const string ConnectionTypeKeepAlive = "Keep-Alive";

    private string _httpVersion;
    private readonly List<HeaderEntry> _headers;
    private static readonly char[] _headerSeparator = new[] { ':' };

    /// <summary>
    /// Initializes a new instance of the <see cref="HttpHeader"/> class.
    /// </summary>
    protected HttpHeader()
    {
        _headers = [];
        HttpVersion = "1.1";
    }

    /// <summary>
    /// Gets or sets the HTTP version.
    /// </summary>
    /// <value>
    /// The HTTP version.
    /// </value>
    public string HttpVersion
    {
        get => _httpVersion;
        set
        {
            _httpVersion = value;
        }
    }

    /// <summary>
    /// Gets or sets the connection type.
    /// </summary>
    /// <value>
    /// The connection.
    /// </value>
    public HttpConnectionType Connection
    {
        get
        {
            var headerConnection = HeaderConnection;
            // With no recognized Connection header, the default comes from the HTTP version.
            if (headerConnection == null)
                return DefaultConnection;
            return (HttpConnectionType)headerConnection;
        }
        set
        {
            switch (value)
            {
                case HttpConnectionType.Close:
                    SetHeader("Connection", ConnectionTypeClose);
                    break;
                case HttpConnectionType.KeepAlive:
                    SetHeader("Connection", ConnectionTypeKeepAlive);
                    break;
                // Only Close and KeepAlive can be written.
                default: throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
    }

    /// <summary>
    /// Gets the specified connection from header.
    /// </summary>
    /// <value>
    /// The connection.
    /// </value>
    protected HttpConnectionType? HeaderConnection
    {
        get
        {
            // The first Connection value that reads as Close or Keep-Alive (case-insensitive)
            // wins. Other tokens are passed over, and if none match the result is null.
            foreach (var connection in GetHeaders("Connection"))
            {
                if (string.Equals(connection, ConnectionTypeClose, StringComparison.OrdinalIgnoreCase))
                    return HttpConnectionType.Close;
                if (string.Equals(connection, ConnectionTypeKeepAlive, StringComparison.OrdinalIgnoreCase))
                    return HttpConnectionType.KeepAlive;
            }
            return null;
        }
    }

    /// <summary>
    /// Gets the default connection if none is set in header.
    /// </summary>
    protected HttpConnectionType DefaultConnection
    {
        get
        {
            // Only the exact string "1.1" defaults to keep-alive. Every other version string
            // defaults to close.
            if (HttpVersion == "1.1")
                return HttpConnectionType.KeepAlive;
            return HttpConnectionType.Close;
        }
    }

    /// <summary>
    /// Gets or sets the cache control type.
    /// </summary>
    /// <value>
    /// The type of the cache control.
    /// </value>
    public HttpCacheControlType CacheControl
    {
        get => HttpCacheControlType.FromValues(GetHeaders("Cache-Control"));
        set
        {
            // Existing Cache-Control entries are always removed first, so assigning null simply
            // clears them. Each raw value becomes a separate header entry.
            RemoveHeader("Cache-Control");
            if (value == null)
                return;
            foreach (var child in value.RawValues)
            {
                AddHeader("Cache-Control", child);
            }
        }
    }

    /// <summary>
    /// Adds a new header.
    /// </summary>
    /// <param name="header">The header.</param>
    /// <param name="value">The value.</param>
    public void AddHeader(string header, string value)
    {
        lock (_headers)
            _headers.Add(new(header, value));
    }

    /// <summary>
    /// Removes a header from header collection.
    /// There may be more than one.
    /// </summary>
    /// <param name="header">The header.</param>
    public void RemoveHeader(string header)
    {
        lock (_headers)
        {
            // FindIndex is repeated until it returns null, so every matching entry is removed, not
            // just the first.
            while (true)
            {
                var toRemove = EnumerableExtensions.FindIndex(_headers, _ => _.StartsWith(header));
                if (toRemove == null)
                    break;
                _headers.RemoveAt(toRemove.Value);
            }
        }
    }

    /// <summary>
    /// Sets a header value.
    /// </summary>
    /// <param name="header">The header.</param>
    /// <param name="value">The value.</param>
    public void SetHeader(string header, string value)
    {
        lock (_headers)
        {
            // Monitor locks are reentrant, so the nested lock taken by RemoveHeader does not
            // deadlock. Holding the outer lock makes the remove and the add one atomic step for
            // other threads.
            RemoveHeader(header);
            _headers.Add(new(header, value));
        }
    }

    /// <summary>
    /// Gets a header value by the specified header tag.
    /// </summary>
    /// <param name="header">The header tag.</param>
    /// <returns></returns>
    public string? this[string header] => GetHeader(header);

    /// <summary>
    /// Gets a header value by the specified header tag.
    /// </summary>
    /// <param name="header">The header tag.</param>
    /// <param name="splitComma">If <c>true</c>, return()s a split comma; by default, no.</param>
    /// <returns></returns>
    public string GetHeader(string header, bool splitComma = false)
    {
        lock (_headers)
        {
            // SingleOrDefault throws InvalidOperationException when more than one entry matches.
            // GetHeaders is the call for repeated headers. When nothing matches, an empty string
            // is returned, never null.
            var kv = _headers.SingleOrDefault(_ => _.StartsWith(header));
            if (kv != null)
                return SplitComma(kv.Value, splitComma).First();
            else
                return "";
        }
    }

    /// <summary>
    /// Gets a header value by the specified header tag.
    /// There may be several header values with the same header tag (such as multiple "Cache-Control").
    /// </summary>
    /// <param name="header">The header tag.</param>
    /// <param name="splitComma">If <c>true</c>, return()s a split comma; by default, no.</param>
    /// <returns></returns>
    public ImmutableArray<string> GetHeaders(string header, bool splitComma = false)
    {
        // ToArray builds a fresh array, and AsImmutableArray wraps it without copying. No one else
        // holds that array, so the immutability holds.
        return ImmutableCollectionsMarshal.AsImmutableArray(EnumerateHeaders(header, splitComma).ToArray());
    }

    private IEnumerable<string> EnumerateHeaders(string header, bool splitComma)
    {
        lock (_headers)
        {
            // This query is lazy. GetHeaders is what materializes it.
            return _headers.Where(_ => _.StartsWith(header)).SelectMany(headerLine => SplitComma(headerLine.Value, splitComma));
        }
    }

    private static IEnumerable<string> SplitComma(string value, bool splitComma)
    {
        if (!splitComma)
            return [value.Trim()];
        return value.SplitQuoted([',']).Select(_ => _.Trim());
    }

    /// <summary>
    /// Gets the tags.
    /// </summary>
    /// <value>
    /// The tags.
    /// </value>
    public ImmutableArray<string> Tags => GetTags();

    private ImmutableArray<string> GetTags()
    {
        lock (_headers)
            return ImmutableCollectionsMarshal.AsImmutableArray(_headers.Select(_ => _.Key).ToArray());
    }

    /// <summary>
    /// Clears tags.
    /// </summary>
    protected void ClearTags()
    {
        lock (_headers)
            _headers.Clear();
    }

    public override string ToString()
    {
        return LiteralHeaders;
    }

    /// <summary>
    /// Get the read header stream.
    /// </summary>
    /// <value>
    /// The raw header.
    /// </value>
    protected string LiteralHeaders
    {
        get
        {
            lock (_headers)
            {
                // Entries with a null value are skipped. Each line ends with CRLF, and one more
                // CRLF closes the block, for example "A: 1\r\nB: 2\r\n\r\n".
                return _headers
                    .Where(_ => _.Value != null)
                    .Aggregate(string.Empty, (e, s) => e + HeaderLine(s.Key, s.Value, false) + "\r\n")
                    + "\r\n";
            }
        }
    }

    /// <summary>
    /// Convert Unicode to a code page such as US-ASCII or ISO-8859-1
    /// </summary>
    /// <param name="s">The string.</param>
    /// <returns></returns>
    protected static string UnicodeToFakeCodePage(string s)
    {
        var utf8 = Encoding.UTF8.GetBytes(s);
        // Each UTF-8 byte becomes one char in the range 0-255, so the result can be written
        // byte-for-byte. For example, "é" encodes to two bytes and so becomes two chars here.
        return new(utf8.Select(_ => (char)_).ToArray());
    }

    /// <summary>
    /// Converts a fake code page to Unicode.
    /// </summary>
    /// <param name="s">The string.</param>
    /// <returns></returns>
    protected static string FakeCodePageToUnicode(string s)
    {
        // This reverses UnicodeToFakeCodePage. Every char is truncated to its low byte and the
        // bytes are decoded as UTF-8, so only strings whose chars are all below 256 survive the
        // round trip.
        var bytes = s.Select(_ => (byte)_).ToArray();
        return Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// Converts a header line to code page (fake or real)
    /// </summary>
    /// <param name="tag">The tag.</param>
    /// <param name="value">The value.</param>
    /// <param name="convertToFakeCodePage">if set to <c>true</c>, will convert to code page and replace value escapes.</param>
    /// <returns></returns>
    private static string HeaderLine(string tag, string value, bool convertToFakeCodePage)
    {
        var displayValue = convertToFakeCodePage ? UnicodeToFakeCodePage(value) : value;
        return tag + ": " + displayValue;
    }

    /// <summary>
    /// Gets the lines of header; a sort of reverse-engineering.
    /// </summary>
    /// <param name="key">The header key.</param>
    /// <param name="escape">if set to <c>true</c>, escape following \\ \r etc.</param>
    /// <returns></returns>
    protected string[] GetTagLines(string key, bool escape)
    {
        return _headers.Where(_ => _.StartsWith(key)).Select(_ => HeaderLine(key, _.Value, escape)).ToArray();
    }

    /// <summary>
    /// Sets a header line.
    /// The line may not be consistent or valid.
    /// </summary>
    /// <param name="line">The line.</param>
    /// <param name="unescape">if set to <c>true</c>, parse escape characters as well, such as \\, \r, etc.</param>
    protected void AddTagLine(string line, bool unescape)
    {
        // Splitting only at the first colon keeps colons inside the value, so "Host: example:8080"
        // keeps its port. A line without any colon is dropped silently.
        var tv = line.Split(_headerSeparator, 2);
        if (tv.Length == 2)
        {
            var tag = tv[0].Trim();
            var value = tv[1].Trim();
            var unescapedValue = unescape ? FakeCodePageToUnicode(value) : value;
            AddHeader(tag, unescapedValue);
        }
    }

    /// <summary>
    /// Reads headers from the specified HTTP stream.
    /// </summary>
    /// <param name="stream">The stream.</param>
    public virtual void ReadHeaders(Stream stream)
    {
        // Earlier entries are cleared, so reading replaces the collection instead of appending to
        // it.
        ClearTags();
        while (true)
        {
            var line = HttpUtility.ReadLine(stream);
            // An empty line ends the header block. A null line also stops the loop here.
            if (String.IsNullOrEmpty(line))
                break;
            AddTagLine(line, true);
        }
    }

    /// <summary>
    /// Gets the <see cref="Preference"/>s from the token
    /// </summary>
    /// <param name="headerValue"></param>
    /// <returns></returns>
    public static IEnumerable<Preference> GetPreferences(string? headerValue)
    {
        if (string.IsNullOrEmpty(headerValue))
            return [];
        // This splits on every comma with no handling of quotes, unlike SplitComma. Empty pieces
        // are dropped, so "a,,b" yields two preferences.
        var preferences = headerValue!.Split([','], StringSplitOptions.RemoveEmptyEntries);
        return preferences.Select(_ => new Preference(_));
    }

    private static string GetPreferenceLiteral(IEnumerable<Preference> preferences)
    {
        return string.Join(",", preferences.Select(_ => _.Literal));
    }

    /// <summary>
    /// Replaces or adds a header.
    /// handled particularly.
    /// </summary>
    /// <param name="header">The header.</param>
    /// <param name="value">The value.</param>
    /// <param name="weight">The weight.</param>
    public void SetHeader(string header, string value, double weight)
    {
        var preferences = GetHeaderPreferences(header).ToList();
        // Values are matched case-insensitively. On a match only the q parameter is replaced and
        // any other parameters are kept.
        var indexOfExistingValue = preferences.FindIndex(_ => string.Equals(_.Value, value, StringComparison.OrdinalIgnoreCase));
        if (indexOfExistingValue >= 0)
        {
            // Invariant culture keeps the decimal point, so 0.5 is written as "0.5" and not "0,5".
            preferences[indexOfExistingValue] = preferences[indexOfExistingValue].WithParameter("q", weight.ToString(CultureInfo.InvariantCulture));
        }
        else
            preferences.Add(new(value, weight));
        // The whole header is rewritten as one comma-joined line. This replaces all earlier
        // entries for the tag.
        SetHeader(header, GetPreferenceLiteral(preferences));
    }

    public IEnumerable<Preference> GetHeaderPreferences(string headerTag)
    {
        var headers = GetHeaders(headerTag);
        return headers.SelectMany(GetPreferences);
    }

    [DebuggerDisplay("{" + nameof(Literal) + "}")]
    public class Preference
    {
        private readonly string _value;
        private readonly IList<KeyValuePair<string, string?>> _parameters;

        public Preference(string literalValue)
        {
            // "text/html;q=0.8" gives the value "text/html" and the parameter q=0.8. Pieces after
            // the first are not trimmed.
            var parameters = literalValue.Trim().Split(';');
            _value = parameters[0];
            _parameters = parameters.Skip(1).Select(Parse).ToArray();
        }

        public Preference(string value, double weight)
        {
            _value = value;
            _parameters = [new("q", weight.ToString(CultureInfo.InvariantCulture))];
        }

        public Preference(string value, IEnumerable<KeyValuePair<string, string?>> parameters)
        {
            _value = value;
            _parameters = parameters.ToArray();
        }

        public string Value => _value;

        public double Weight
        {
            get
            {
                // A missing q, or one that does not parse, counts as weight 1.
                if (!Parameters.TryGetValue("q", out var value))
                    return 1;
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                    return 1;
                return d;
            }
        }

        /// <summary>
        /// A new dictionary is built on every access. ToDictionary throws ArgumentException if a
        /// key appears twice.
        /// </summary>
        public IDictionary<string, string?> Parameters =>
            _parameters.ToDictionary(_ => _.Key, _ => _.Value);

        public string Literal
        {
            get
            {
                // A q of exactly "1" is left out because it is the default. For example,
                // "a;q=1;x=y" renders as "a;x=y", while "q=1.0" is kept.
                var parameterString = string.Join(";", _parameters.Where(_ => _.Key != "q" || _.Value != "1").Select(_ => _.Key + "=" + _.Value));
                if (parameterString.IsEmpty())
                    return Value;
                return Value + ";" + parameterString;
            }
        }

        private static KeyValuePair<string, string?> Parse(string e)
        {
            var split = e.Split('=', 2);
            // A parameter without "=" is stored with a null value. Only the first "=" splits, so
            // the value may itself contain "=".
            if (split.Length == 1)
                return new KeyValuePair<string, string?>(e, null);
            return new KeyValuePair<string, string?>(split[0], split[1]);
        }

        public Preference WithParameter(string key, string? value)
        {
            var newParameters = new List<KeyValuePair<string, string?>>(_parameters);
            // Keys are compared ordinally and case-sensitively. The first matching key is replaced
            // in place; otherwise the parameter is appended at the end.
            var index = EnumerableExtensions.FindIndex(_parameters, _ => _.Key == key);
            var parameter = new KeyValuePair<string, string?>(key, value);
            if (index.HasValue)
                newParameters[index.Value] = parameter;
            else
                newParameters.Add(parameter);
            // A new instance is returned and this one is left unchanged.
            return new Preference(Value, newParameters);
        }
    }
}

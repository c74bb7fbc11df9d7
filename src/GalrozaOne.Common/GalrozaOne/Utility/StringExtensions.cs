using System.Globalization;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using GalrozaOne.Security;

// ReSharper disable once CheckNamespace
namespace GalrozaOne.Utility;

/// <summary>
/// String extensions
/// </summary>
public static class StringExtensions
{
    private static readonly char[] s_quoteChars = ['\'', '"'];

    /// <summary>
    /// Trims the start once.
    /// </summary>
    /// <param name="str">The string.</param>
    /// <param name="start">The start.</param>
    /// <param name="stringComparison">The string comparison.</param>
    /// <returns></returns>
    public static string TrimStartOnce(this string str, string start, StringComparison stringComparison = StringComparison.Ordinal)
    {
        if (str.StartsWith(start, stringComparison))
            return str.Substring(start.Length);
        return str;
    }

    /// <summary>
    /// Trims the end once.
    /// </summary>
    /// <param name="str">The string.</param>
    /// <param name="end">The end.</param>
    /// <param name="stringComparison">The string comparison.</param>
    /// <returns></returns>
    public static string TrimEndOnce(this string str, string end, StringComparison stringComparison = StringComparison.Ordinal)
    {
        if (str.EndsWith(end, stringComparison))
            return str.Substring(0, str.Length - end.Length);
        return str;
    }

    /// <summary>
    /// Trims the start.
    /// </summary>
    /// <param name="str">The string.</param>
    /// <param name="start">The start.</param>
    /// <param name="stringComparison">The string comparison.</param>
    /// <returns></returns>
    public static string TrimStart(this string str, string start, StringComparison stringComparison = StringComparison.Ordinal)
    {
        if (start.IsNullOrEmpty())
            return str;
        while (str.StartsWith(start, stringComparison))
            str = str.Substring(start.Length);
        return str;
    }

    /// <summary>
    /// Trims the end.
    /// </summary>
    /// <param name="str">The string.</param>
    /// <param name="end">The end.</param>
    /// <param name="stringComparison">The string comparison.</param>
    /// <returns></returns>
    public static string TrimEnd(this string str, string end, StringComparison stringComparison = StringComparison.Ordinal)
    {
        if (end.IsNullOrEmpty())
            return str;
        while (str.EndsWith(end, stringComparison))
        {
            str = str.Substring(0, str.Length - end.Length);
        }

        return str;
    }

    /// <summary>
    /// Uses invariant culture's formatter
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="args">The arguments.</param>
    /// <returns></returns>
    public static string NeutralFormat(this string format, params object[] args) =>
        string.Format(CultureInfo.InvariantCulture, format, args);

    /// <summary>
    /// Converts to int, using invariant culture
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public static int NeutralToInt(this string value) => int.Parse(value, CultureInfo.InvariantCulture);

    /// <summary>
    /// Converts to long, using invariant culture
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public static long NeutralToLong(this string value) => long.Parse(value, CultureInfo.InvariantCulture);

    /// <summary>
    /// Converts to lower case, using invariant culture
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public static string ToNeutralLower(this string value) => value.ToLower(CultureInfo.InvariantCulture);

    /// <summary>
    /// Determines whether this string and a specified other String object have the same value, case insensitively.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="test">The test.</param>
    /// <returns></returns>
    public static bool NoCaseEquals(this string value, string test)
        => string.Compare(value, test, StringComparison.OrdinalIgnoreCase) == 0;

    /// <summary>
    /// Determines whether this string contains the specified string, case insensitively.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="test">The test.</param>
    /// <returns></returns>
    public static bool NoCaseContains(this string value, string test)
        => value.IndexOf(test, StringComparison.OrdinalIgnoreCase) >= 0;

    /// <summary>
    /// Indicates whether this string is null or empty string
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public static bool IsNullOrEmpty(this string? value)
        => string.IsNullOrEmpty(value);

    /// <summary>
    /// Gets <c>null</c> if string is empty, or else the string itself
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public static string? EmptyAsNull(this string? value)
        => IsNullOrEmpty(value) ? null : value;

    /// <summary>
    /// Gets the replacement  if string is empty, or else the string itself
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="replacement">The replacement.</param>
    /// <returns></returns>
    public static string? IfNullOrEmpty(this string? value, string? replacement)
        => string.IsNullOrEmpty(value) ? replacement : value;

    /// <summary>
    /// Determines whether the specified string matches the simple-wildcard.
    /// </summary>
    /// <param name="value">The string.</param>
    /// <param name="wildcard">The wildcard.</param>
    /// <param name="ignoreCase">if set to <c>true</c> [ignore case].</param>
    /// <returns>
    /// 	<c>true</c> if the specified string matches the wildcard; otherwise, <c>false</c>.
    /// </returns>
    public static bool WildcardMatches(this string value, string wildcard, bool ignoreCase = false) =>
        value.WildcardMatches(wildcard, 0, 0, ignoreCase);

    /// <summary>
    /// Determines whether the specified string matches the simple-wildcard.
    /// </summary>
    /// <param name="a">The string.</param>
    /// <param name="b">The wildcard.</param>
    /// <param name="aIndex">The aIndex.</param>
    /// <param name="bIndex">The bIndex.</param>
    /// <param name="ignoreCase">if set to <c>true</c> [ignore case].</param>
    /// <returns>
    /// 	<c>true</c> if the specified string matches the wildcard; otherwise, <c>false</c>.
    /// </returns>
    private static bool WildcardMatches(this string a, string b, int aIndex, int bIndex, bool ignoreCase)
    {
        // A pattern of a single star matches everything, including the empty string, without
        // walking the value.
        if (b == "*")
            return true;
        while (true)
        {
            // End of pattern: the match holds only when the value is also fully consumed, so "ab"
            // against "a" fails.
            if (bIndex == b.Length)
                return aIndex == a.Length;
            // A '?' consumes exactly one character of the value; at the end of the value there is
            // nothing to consume, so "?" never matches an empty remainder.
            var bc = b[bIndex];
            switch (bc)
            {
                case '*':
                    // A trailing star matches any remainder, so the recursive scan is skipped.
                    if (bIndex == b.Length - 1)
                        return true;
                    // Tries every split point, including the empty tail (caIndex == a.Length), so
                    // "*" can absorb zero characters. Backtracking is exponential in the number of
                    // stars for long non-matching inputs.
                    for (var caIndex = aIndex; caIndex <= a.Length; caIndex++)
                        if (a.WildcardMatches(b, caIndex, bIndex + 1, ignoreCase))
                            return true;
                    return false;
                case '?':
                    if (aIndex == a.Length)
                        return false;
                    break;
                default:
                    if (aIndex == a.Length)
                        return false;
                    if (ignoreCase)
                    {
                        if (char.ToLowerInvariant(a[aIndex]) != char.ToLowerInvariant(b[bIndex]))
                            return false;
                    }
                    else
                    {
                        if (a[aIndex] != b[bIndex])
                            return false;
                    }

                    break;
            }

            aIndex++;
            bIndex++;
        }
    }

    /// <summary>
    /// Parses the arguments.
    /// </summary>
    /// <param name="commandLine">The command line.</param>
    /// <returns></returns>
    private static IReadOnlyList<string> ParseArguments(this string commandLine, char[] quoteChars)
    {
        StringBuilder builder = new StringBuilder();
        bool quoted = false;
        char quote = '\0';

        List<string> parts = new List<string>();
        foreach (char c in commandLine)
        {
            if (quote == '\0')
            {
                if (quoteChars.Any(qc => c == qc))
                {
                    // A part counts as quoted only when the quote opens it; a quote met mid-token
                    // (e.g. a="b c") keeps its quote characters in the result but still protects
                    // the separator.
                    quoted = builder.Length == 0;
                    quote = c;
                    builder.Append(c);
                }
                else if (char.IsSeparator(c) && quote == '\0')
                {
                    if (builder.Length > 0)
                    {
                        parts.Add(GetPart(builder, quoted));
                        builder = new StringBuilder();
                        quoted = false;
                    }
                }
                else
                    builder.Append(c);
            }
            else
            {
                // Only the same quote character closes the quoted section, so a single quote
                // inside double quotes is literal. Quote characters are kept in the builder and
                // stripped later by GetPart.
                if (c == quote)
                    quote = '\0';
                builder.Append(c);
            }
        }

        // An unclosed quote is not an error: the rest of the line becomes the last part, with its
        // opening quote kept because GetPart finds no matching end.
        if (builder.Length > 0)
            parts.Add(GetPart(builder, quoted));

        return parts;
    }

    private static string GetPart(StringBuilder builder, bool quoted)
    {
        // A lone quote character (length 1) is returned as is; stripping needs both an opening and
        // a closing quote.
        if (!quoted || builder.Length < 2)
            return builder.ToString();
        var quote = builder[0];
        // Strips the trailing quote first so the index used stays valid, then the leading one;
        // "'abc'" gives abc.
        if (builder[^1] == quote)
        {
            builder.Remove(builder.Length - 1, 1);
            builder.Remove(0, 1);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Parses the arguments like Main(string[] args) receives.
    /// </summary>
    /// <param name="commandLine">The command line.</param>
    /// <returns></returns>
    public static IReadOnlyList<string> ParseArguments(this string commandLine) =>
        commandLine.ParseArguments(s_quoteChars);

    /// <summary>
    /// Converts to Pascal format: only the first letter is uppercase and all the others are lowercase.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public static string ToPascal(this string value) =>
        string.IsNullOrEmpty(value) ? value : value.Substring(0, 1).ToUpper() + value.Substring(1).ToLower();

    /// <summary>
    /// Converts to upper camel case (first letters upper, others lower).
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns></returns>
    public static string ToUpperCamelCase(this string name) =>
        name.SetCamelCase(a => a.ToUpper());

    /// <summary>
    /// Converts to lower camel case (first letters lower).
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns></returns>
    public static string ToLowerCamelCase(this string name) =>
        name.SetCamelCase(a => a.ToLower());

    private static string SetCamelCase(this string a, Func<string, string> split)
    {
        if (a == null) return null;
        var first = a.GetCamelCaseFirst();
        // The recased prefix keeps its length, so the rest of the string is appended unchanged
        // from that offset.
        return split(first) + a.Substring(first.Length);
    }

    /// <summary>
    /// Grabs the initial camel case.
    /// </summary>
    /// <param name="a">The string.</param>
    /// <returns></returns>
    private static string GetCamelCaseFirst(this string a)
    {
        if (IsNullOrEmpty(a)) return a;
        if (char.IsUpper(a[0]))
            return a.GetUpperCamelCaseFirst();
        return a.GetLowerCamelCaseFirst();
    }

    private static string GetLowerCamelCaseFirst(this string a)
    {
        // IndexOf here returns null when no uppercase letter exists; the whole length is used
        // then, which makes the first word a single character unless the string is exactly 2 long.
        var index = a.IndexOf(char.IsUpper) ?? a.Length;
        // When the first uppercase letter sits at index 2, the first two characters are taken as
        // the leading word; otherwise only the first character is recased, e.g. "myName" recases
        // "m" only.
        if (index == 2)
            return a.Substring(0, 2);
        return a.Substring(0, 1);
    }

    private static string GetUpperCamelCaseFirst(this string a)
    {
        // For an upper-leading name the leading run of non-lowercase characters is taken, so
        // "HTTPServer" recases "HTTPS" and "ABC" recases the whole string.
        var index = a.IndexOf(char.IsLower);
        if (index == null)
            return a;
        return a.Substring(0, index.Value);
    }

    /// <summary>
    /// Trims the quotes.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public static string? TrimQuotes(this string? value)
    {
        if (value == null)
            return null;
        if (value.Length > 1)
        {
            if (value.StartsWith("\"") && value.EndsWith("\""))
                return value[1..^1];
            if (value.StartsWith("'") && value.EndsWith("'"))
                return value[1..^1];
        }

        return value;
    }

    public static string Trim(this string value, string startEnd)
    {
        // The length check stops an overlapping start and end, e.g. a single quote character, from
        // being counted as both; "\"\"" trims to an empty string.
        if (value.Length >= startEnd.Length * 2 && value.StartsWith(startEnd) && value.EndsWith(startEnd))
            return value.Substring(startEnd.Length, value.Length - startEnd.Length * 2);
        return value;
    }

    /// <summary>
    /// Splits the specified string.
    /// </summary>
    /// <param name="value">The value (must not be null).</param>
    /// <param name="separator">The separator (can't be null).</param>
    /// <param name="count">The count.</param>
    /// <returns></returns>
    public static IEnumerable<string> Split(this string value, string separator, int count)
    {
        int index = 0;
        int previousIndex = 0;
        // Starts at 1 because the final part is always emitted after the loop, so at most count
        // parts are produced; a count of 1 or less returns the whole string.
        for (int i = 1; i < count; i++)
        {
            var nIndex = value.IndexOf(separator, index);
            if (nIndex >= 0)
            {
                yield return value.Substring(previousIndex, nIndex - previousIndex);
                // Searching resumes after the separator, so separators never overlap; "a,,b" with
                // "," gives a, empty, b.
                var nIndex2 = nIndex + separator.Length;
                previousIndex = nIndex2;
                index = nIndex2;
            }
            else
                break;
        }

        // When no more separators are found, the remainder is the last part; it is empty when the
        // value ends with the separator.
        yield return value.Substring(previousIndex);
    }

    /// <summary>
    /// Splits the specified string (no max count)
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="separator">The separator.</param>
    /// <returns></returns>
    public static IEnumerable<string> Split(this string value, string separator) => Split(value, separator, int.MaxValue);

    private static IReadOnlyList<QueryParameter>? GetUriQueryParameters(this string query)
    {
        if (query == null) return null;
        // Only one leading '?' is removed, so a query with or without its marker parses the same.
        query = query.TrimStartOnce("?");
        // An empty query yields no parameters rather than one nameless parameter.
        if (query == "")
            return [];
        // Values are neither URL-decoded nor encoded; splitting is on the raw text, and '=' is
        // taken at its first occurrence only.
        var parameters = query.Split('&')
            .Select(QueryParameter.Parse).ToArray();
        return parameters;
    }

    private static string GetUriQueryString(IEnumerable<QueryParameter> uriQueryParameters) =>
        string.Join("&", uriQueryParameters.Select(qp => qp.ToString()));

    private static QueryParameter? GetUriQueryParameter(this IEnumerable<QueryParameter> uriQueryParameters, string parameter, bool ignoreCase)
        => uriQueryParameters.FirstOrDefault(qp => qp.MatchesName(parameter, ignoreCase));

    /// <summary>
    /// Determines whether has URI query parameter with the specified parameter.
    /// </summary>
    /// <param name="query">The query.</param>
    /// <param name="parameter">The parameter.</param>
    /// <returns></returns>
    public static bool HasUriQueryParameter(this string? query, string parameter, bool ignoreCase = false)
    {
        if (query == null)
            return false;
        var uriQueryParameters = query.GetUriQueryParameters();
        return uriQueryParameters.GetUriQueryParameter(parameter, ignoreCase) != null;
    }

    /// <summary>
    /// Gets query parameter with the specified parameter.
    /// </summary>
    /// <param name="query">The query.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="ignoreCase">if set to <c>true</c> [ignore case].</param>
    /// <returns></returns>
    public static string? GetUriQueryParameter(this string? query, string parameter, bool ignoreCase = false)
    {
        if (query == null)
            return null;
        var uriQueryParameters = query.GetUriQueryParameters();
        var kvQueryParameter = uriQueryParameters.GetUriQueryParameter(parameter, ignoreCase);
        if (kvQueryParameter == null)
            return null;
        return kvQueryParameter.GetValue();
    }

    /// <summary>
    /// Sets the query parameter with the specified parameter value.
    /// </summary>
    /// <param name="query">The query.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="value">The value.</param>
    /// <param name="ignoreCase">if set to <c>true</c> [ignore case].</param>
    /// <returns></returns>
    public static string SetUriQueryParameter(this string query, string parameter, string value, bool ignoreCase = false)
    {
        var uriQueryParameters = (query.GetUriQueryParameters() ?? []).ToList();
        var setQueryParameter = uriQueryParameters.GetUriQueryParameter(parameter, ignoreCase);
        // Only the first matching name is updated; later duplicates stay as they were. A new
        // parameter is appended at the end so existing order is preserved.
        if (setQueryParameter == null)
            uriQueryParameters.Add(new QueryParameter(parameter, value));
        else
            setQueryParameter.SetValue(value);
        return GetUriQueryString(uriQueryParameters);
    }

    /// <summary>
    /// Decodes bas32 string
    /// </summary>
    /// <param name="base32String">The base32.</param>
    /// <returns></returns>
    public static byte[] Base32ToBytes(this string base32String) => Base32.Decode(base32String);

    /// <summary>
    /// Decodes bas64 string
    /// </summary>
    /// <param name="base64String">The base64 string.</param>
    /// <returns></returns>
    public static byte[] Base64ToBytes(this string base64String) => System.Convert.FromBase64String(base64String.Base64Pad());

    /// <summary>
    /// Repeats the specified string.
    /// </summary>
    /// <param name="s">The s.</param>
    /// <param name="c">The c.</param>
    /// <returns></returns>
    public static string Repeat(this string s, int c)
    {
        var builder = "";
        while (c > 0)
        {
            builder += s;
            c--;
        }

        return builder;
    }

    /// <summary>
    /// Tries to convert to int.
    /// </summary>
    /// <param name="s">The string.</param>
    /// <returns></returns>
    public static int? TryToInt(this string s)
    {
        if (s is null)
            return null;
        if (int.TryParse(s, out var result))
            return result;
        return null;
    }

    /// <summary>
    /// Tries to convert to int.
    /// </summary>
    /// <param name="s">The string.</param>
    /// <returns></returns>
    public static int? TryToInt(this string s, CultureInfo cultureInfo)
    {
        if (s is null)
            return null;
        if (int.TryParse(s, NumberStyles.Integer, cultureInfo, out var result))
            return result;
        return null;
    }

    /// <summary>
    /// Tries to convert to long.
    /// </summary>
    /// <param name="s">The string.</param>
    /// <returns></returns>
    public static long? TryToLong(this string s)
    {
        if (s is null)
            return null;
        if (long.TryParse(s, out var result))
            return result;
        return null;
    }

    public static (string Left, string? Right) SplitHalf(this string s, char separator)
    {
        var index = s.IndexOf(separator);
        if (index < 0)
            return (s, null);
        return (s.Substring(0, index), s.Substring(index + 1));
    }

    public static (string Left, string? Right) SplitHalf(this string s, string separator)
    {
        var index = s.IndexOf(separator, StringComparison.OrdinalIgnoreCase);
        if (index < 0)
            return (s, null);
        return (s.Substring(0, index), s.Substring(index + separator.Length));
    }

    /// <summary>
    /// Gets the index of the chars in the string
    /// </summary>
    /// <param name="s">The s.</param>
    /// <param name="any">Objects to look for in the string.</param>
    /// <param name="startIndex">Start index for lookup.</param>
    /// <returns>The first index where any object is found in the enumeration.</returns>
    public static int? IndexOfAny(this string s, IEnumerable<string> any, int startIndex, out string capture)
    {
        // The sequence is materialised once so it is not re-enumerated at every position.
        var tests = any.Read();
        // Positions are scanned in order and, at each position, tests in their given order, so the
        // earliest position wins and ties go to the first listed test.
        for (var i = startIndex; i < s.Length; i++)
            foreach (var test in tests)
                if (s.StartsWith(i, test))
                {
                    capture = test;
                    return i;
                }

        // No match leaves capture null and returns null via default on int?.
        capture = null;
        return default;
    }

    /// <summary>
    /// Gets the index of the chars in the string.
    /// </summary>
    /// <param name="s">The s.</param>
    /// <param name="any">Objects to look for in the string.</param>
    /// <param name="startIndex">The start index.</param>
    /// <returns>The first index where any object is found in the enumeration.</returns>
    public static int? IndexOfAny(this string s, IEnumerable<string> any, int startIndex = 0) =>
        s.IndexOfAny(any, startIndex, out _);

    /// <summary>
    /// Determines whether the string starts at the specified index.
    /// </summary>
    /// <param name="a">A string.</param>
    /// <param name="b">The index where to look.</param>
    /// <param name="c">The string to look for.</param>
    /// <returns>
    /// 	<c>true</c> if the specified string starts with the substring at the specified index; otherwise, <c>false</c>.
    /// </returns>
    private static bool StartsWith(this string a, int b, string c)
    {
        // The bounds test comes first so the character loop never reads past the end. Comparison
        // is ordinal and case-sensitive.
        if (b + c.Length > a.Length) return false;
        for (var i = 0; i < c.Length; i++)
            if (a[b + i] != c[i])
                return false;
        return true;
    }

    private static string UnescapeString(this string s, string escape, bool doubleQuotes)
    {
        if (!doubleQuotes)
            return s;
        if (escape == null)
            return s;
        // Only doubled escapes are collapsed; a single escape character stays as it is.
        return s.Replace(escape + escape, escape);
    }

    /// <summary>
    /// Splits a parameter string escaped for param$arg1$arg2$arg3$...$argn
    /// </summary>
    /// <param name="s">The string.</param>
    /// <param name="separator">The separator.</param>
    /// <param name="quote">The quote.</param>
    /// <param name="options">The split options.</param>
    /// <param name="maximumPartsCount">The maximum parts count.</param>
    /// <param name="doubledQuotes">if set to <c>true</c> [doubled quotes].</param>
    /// <param name="extraSeparators">Other separators that <c>separator</c>, that will split the string</param>
    /// <returns>Enumeration of all parameters</returns>
    public static IEnumerable<string> SplitQuotes(this string s,
        string separator = " ", string quote = "\"", StringSplitOptions options = StringSplitOptions.None,
        int? maximumPartsCount = null, bool doubledQuotes = true, params string[] extraSeparators)
    {
        var partStart = 0;
        var searchIndex = 0;
        var quoted = false;
        var partsCount = 1;
        IReadOnlyCollection<string> parts;
        // The quote joins the search set so quote toggles are seen in the same scan as separators.
        if (quote != null)
            parts = new ReadOnlyArrayWrapper<string>(new[] { separator, quote });
        else
            parts = separator.ToReadOnlySingleton();
        if (extraSeparators.Length != 0)
            parts = parts.Concat(extraSeparators).Read();
        while (true)
        {
            var index = s.IndexOfAny(parts, searchIndex, out var captured);
            // Once the maximum count is reached the rest of the string, separators included,
            // becomes the last part.
            var lastPart = maximumPartsCount.HasValue && partsCount >= maximumPartsCount.Value;
            if (index is null || lastPart)
            {
                var remaining = s.Substring(partStart);
                // An empty remainder, e.g. after a trailing separator, is still yielded unless
                // empty entries are removed.
                if (!(options.HasAny(StringSplitOptions.RemoveEmptyEntries) && remaining.IsNullOrEmpty()))
                    yield return remaining.TrimQuotes(quote).UnescapeString(quote, doubledQuotes);
                yield break;
            }

            var nextIndex = index.Value + captured.Length;
            // A quote only toggles state and never ends a part; separators are ignored while
            // quoted. With doubled quotes the two toggles cancel, leaving the state unchanged.
            if (captured == quote)
                quoted = !quoted;
            else if (!quoted)
            {
                var part = s.Substring(partStart, index.Value - partStart);
                if (!(options.HasAny(StringSplitOptions.RemoveEmptyEntries) && part.IsNullOrEmpty()))
                    yield return part.TrimQuotes(quote).UnescapeString(quote, doubledQuotes);
                partsCount++;
                partStart = nextIndex;
            }

            // Searching always moves past the captured token, so the loop ends even on an empty
            // separator match at the string end.
            searchIndex = nextIndex;
        }
    }

    /// <summary>
    /// Trims the quotes.
    /// </summary>
    /// <param name="s">The s.</param>
    /// <param name="quote">The quote.</param>
    /// <returns></returns>
    private static string TrimQuotes(this string s, string? quote)
    {
        if (quote == null)
            return s;
        return s.Trim(quote);
    }

    /// <summary>
    /// Trims doubled quotes from the specified quote.
    /// </summary>
    /// <param name="s">The s.</param>
    /// <param name="quote">The quote.</param>
    /// <returns></returns>
    public static string TrimDedoubleQuotes(this string s, string quote = "\"")
    {
        // Only strings that start with the quote are unquoted; the quote must also end the string
        // for the trim to take place.
        return s.StartsWith(quote) ? s.Trim(quote).UnescapeString(quote, true) : s;
    }

    /// <summary>
    /// Escapes the string:
    /// - doubled escape characters
    /// - optional escaped quotes
    /// then encloses it with quotes
    /// </summary>
    /// <param name="s">The s.</param>
    /// <param name="separator">The separator (ex: " ").</param>
    /// <param name="quote">The quote (ex: ").</param>
    /// <param name="escapeQuotes">if set to <c>true</c> [escape quotes].</param>
    /// <param name="escapeChar">The escape character.</param>
    /// <returns></returns>
    public static string EscapeString(this string s, string separator, string? quote, bool escapeQuotes, char escapeChar)
    {
        // An empty string is always quoted so it survives as a distinct argument.
        if (s.Length > 0 && !s.Contains(separator) && (quote == null || !s.Contains(quote)) && !s.Contains(escapeChar))
            return s;
        // The escape character is doubled before quotes are escaped, otherwise the escapes added
        // for quotes would be doubled as well.
        s = s.Replace($"{escapeChar}", $"{escapeChar}{escapeChar}");
        if (escapeQuotes)
            if (quote != null)
                s = s.Replace(quote, $"{escapeChar}{quote}");
        return quote + s + quote;
    }

    /// <summary>
    /// Enquotes if necessary.
    /// </summary>
    /// <param name="s">The s.</param>
    /// <param name="separator">The separator.</param>
    /// <param name="quote">The quote.</param>
    /// <param name="doubleQuotes">if set to <c>true</c> [double quotes].</param>
    /// <returns></returns>
    public static string EnquoteIfNecessary(this string s,
        string separator = " ", string quote = "\"", bool doubleQuotes = true)
    {
        // A non-empty string that splits into exactly one part needs no quoting; Take(2) stops the
        // split after the second part.
        if (s.Length > 0 && s.SplitQuotes(separator, quote).Take(2).Count() == 1)
            return s;
        if (doubleQuotes && quote != null)
            s = s.Replace(quote, quote + quote);
        return quote + s + quote;
    }

    /// <summary>
    /// Joins a sequence of strings using specified <c>separator</c>, enquoting if necessary.
    /// </summary>
    /// <param name="parts">The parts.</param>
    /// <param name="separator">The separator.</param>
    /// <param name="quote">The quote.</param>
    /// <param name="doubleQuotes">if set to <c>true</c> [double quotes].</param>
    /// <returns></returns>
    public static string JoinEnquotedIfNecessary(this IEnumerable<string> parts,
        string separator = " ", string quote = "\"", bool doubleQuotes = true) =>
        string.Join(separator, parts.Select(s => s.EnquoteIfNecessary(separator, quote, doubleQuotes)));

    /// <summary>
    /// Finds the first string that matches one of given <c>Regex</c>es, starting at position <c>position</c>.
    /// </summary>
    /// <param name="s">The string to match.</param>
    /// <param name="position">Starting position.</param>
    /// <param name="regexes">The regexes.</param>
    /// <returns></returns>
    public static (Match Match, Regex Regex) FirstMatch(this string s, int position, params Regex[] regexes)
    {
        Match firstMatch = null;
        Regex firstRegex = null;
        foreach (var regex in regexes)
        {
            var match = regex.Match(s, position);
            if (!match.Success)
                continue;
            // A later regex replaces the current one only when it matches strictly earlier, so
            // among equal positions the first regex listed wins.
            if (firstMatch != null && match.Index >= firstMatch.Index)
                continue;
            firstMatch = match;
            firstRegex = regex;
            // A match right at the start position cannot be beaten, so remaining regexes are
            // skipped.
            if (match.Index == position)
                break;
        }

        return (firstMatch, firstRegex);
    }

    /// <summary>
    /// Determines whether string <c>container</c> contains <c>c</c> at index <c>index</c> 
    /// </summary>
    /// <param name="container">The string container.</param>
    /// <param name="c">The string contained.</param>
    /// <param name="index">The index within <c>container</c>.</param>
    /// <returns>
    ///   <c>true</c> if the specified container contains; otherwise, <c>false</c>.
    /// </returns>
    public static bool Contains(this string container, string c, int index)
    {
        // Bounds are checked before comparing; an empty c matches at any index up to the length.
        if (container.Length < c.Length + index) return false;
        for (var i = 0; i < c.Length; i++, index++)
            if (!container[index].Equals(c[i]))
                return false;
        return true;
    }

    /// <summary>
    /// Joins a sequences of string, keeping only non-empty strings
    /// </summary>
    /// <param name="parts">The parts.</param>
    /// <param name="separator">The separator.</param>
    /// <returns></returns>
    public static string JoinNonEmpty(this IEnumerable<string> parts, string separator = " ") =>
        string.Join(separator, parts.Where(a => !a.IsNullOrEmpty()));

    /// <summary>
    /// Converts the string to Base64, including line breaks.
    /// </summary>
    /// <param name="s">The s.</param>
    /// <returns></returns>
    public static string ToBase64Line(this string s) =>
        BytesUtility.ToBase64String(Encoding.UTF8.GetBytes(s));

    /// <summary>
    /// Pads Base64 string with '='.
    /// </summary>
    /// <param name="s">The base64 string.</param>
    /// <returns></returns>
    public static string Base64Pad(this string s)
    {
        // Pads to a multiple of 4; a string that is 1 more than a multiple of 4 can still fail to
        // decode after padding.
        while (s.Length % 4 != 0)
            s += "=";
        return s;
    }

    /// <summary>
    /// Converts the string from Base64, including line breaks.
    /// </summary>
    /// <param name="s">The s.</param>
    /// <returns></returns>
    public static string FromBase64Line(this string s) =>
        Encoding.UTF8.GetString(s.Base64ToBytes());

    /// <summary>
    /// Splits on all possible CRLF, LF or CR combinations
    /// </summary>
    /// <param name="s">The s.</param>
    /// <returns></returns>
    public static IEnumerable<string> SplitLines(this string s) => s.SplitLinesCRLF().SelectMany(SplitLinesCR).SelectMany(SplitLinesLF);

    /// <summary>
    /// Splits the string on CRLF combination only
    /// </summary>
    /// <param name="s">The s.</param>
    /// <returns></returns>
    public static IEnumerable<string> SplitLinesCRLF(this string s) => s.Split("\r\n", StringSplitOptions.None);

    /// <summary>
    /// Splits the string of '\n\ only
    /// </summary>
    /// <param name="s">The s.</param>
    /// <returns></returns>
    public static IEnumerable<string> SplitLinesLF(this string s) => s.Split("\n", StringSplitOptions.None);

    /// <summary>
    /// Splits the string on '\r' only
    /// </summary>
    /// <param name="s">The s.</param>
    /// <returns></returns>
    public static IEnumerable<string> SplitLinesCR(this string s) => s.Split("\r", StringSplitOptions.None);

    /// <summary>
    /// Converts to Unix new-lines ('\n').
    /// </summary>
    /// <param name="s">The string.</param>
    /// <returns></returns>
    public static string ToUnixNewLines(this string s) => string.Join("\n", s.SplitLines());

    /// <summary>
    /// Converts to Windows new-lines ("\r\n").
    /// </summary>
    /// <param name="s">The string.</param>
    /// <returns></returns>
    public static string ToWindowsNewLines(this string s) => string.Join("\r\n", s.SplitLines());

    /// <summary>
    /// Reads the string using a callback function from <c>StringReader</c>
    /// </summary>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="s">The s.</param>
    /// <param name="reader">The reader.</param>
    /// <returns></returns>
    public static TResult ReadString<TResult>(this string s, Func<StringReader, TResult> reader)
    {
        TResult result = default;
        var stringReader = new StringReader(s);
        try
        {
            var r = reader(stringReader);
            result = r;
        }
        finally
        {
            stringReader.Dispose();
        }

        return result;
    }

    /// <summary>
    /// Split the string on space characters, keeping Unicode order
    /// </summary>
    /// <returns>Enumeratable of parts.</returns>
    public static IEnumerable<string> SplitSpaceSeparated(this string s, int? maxParts = null)
    {
        StringBuilder builder = new StringBuilder();
        var part = 0;
        foreach (var c in s)
        {
            // A null maxParts makes this comparison false, so there is no limit; after the limit,
            // separators are kept verbatim in the last part.
            if (part >= maxParts)
            {
                builder.Append(c);
            }
            else if (char.IsSeparator(c))
            {
                if (builder.Length > 0)
                {
                    yield return builder.ToString();
                    builder.Clear();
                }
            }
            else
            {
                // The part counter rises when a part starts, so the limit is reached while the
                // last allowed part is still being built.
                if (builder.Length == 0)
                    part++;
                builder.Append(c);
            }
        }

        if (builder.Length > 0)
            yield return builder.ToString();
    }

    /// <summary>
    /// Splits the string on the given separator, returning the ranges of the parts
    /// </summary>
    /// <returns>Enumeratable of parts.</returns>
    public static IEnumerable<Range> SplitRanges(this string s, char separator)
    {
        var previous = -1;
        var chunk = 0;
        foreach (var c in s)
        {
            if (c == separator)
            {
                yield return (previous + 1)..chunk;
                previous = chunk;
            }
            // chunk is the current character index, so each range excludes its separator; "a,b"
            // gives 0..1 and 2..3.
            chunk++;
        }
        // chunk equals previous never holds after the loop, so a final range is always yielded: an
        // empty string gives 0..0 and a trailing separator gives an empty last range.
        if(chunk != previous)
            yield return (previous + 1)..chunk;
    }

    /// <summary>
    /// Converts to SecureString
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public static SecureString? ToSecureString(this IEnumerable<char>? value)
    {
        if (value == null)
            return null;
        var secureString = new SecureString();
        value.ForEach((v) => secureString.AppendChar(v));
        // Made read-only so callers cannot append to the returned value.
        secureString.MakeReadOnly();
        return secureString;
    }

    /// <summary>
    /// Converts to SecureBytes (UTF-8)
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public static SecureBytes? ToSecureBytes(this IEnumerable<char>? value) =>
        value == null ? null : new SecureBytes(Encoding.UTF8.GetBytes(value.ToArray()));

    /// <summary>
    /// Determines whether the specified value is null or empty.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public static bool IsNullOrEmpty(this SecureString? value) =>
        value == null || value.Length == 0;

    private sealed class QueryParameter
    {
        private readonly string _name;
        private string? _value;

        public QueryParameter(string name, string? value)
        {
            _name = name;
            SetValue(value);
        }

        public string GetName() => _name;

        public string? GetValue() => _value;

        public void SetValue(string? value) => _value = value;

        public bool MatchesName(string name, bool ignoreCase) =>
            string.Equals(GetName(), name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);

        public static QueryParameter? Parse(string? parameter)
        {
            if (parameter == null)
                return null;
            var index = parameter.IndexOf('=');
            if (index >= 0)
                return new QueryParameter(parameter.Substring(0, index), parameter.Substring(index + 1));
            return new QueryParameter(parameter, null);
        }

        public override string ToString()
        {
            // A null value writes the bare name while an empty value writes "name=", so both forms
            // round-trip.
            if (GetValue() == null)
                return GetName();
            return GetName() + "=" + GetValue();
        }
    }
}

// Stand-in for CPI.DirectoryServices' DN (LDAP distinguished name parser, not served by a package
// registry): parses DN strings as RFC 4514 and RFC 1779 write them (the latter is the form of
// X509Certificate.Subject / Issuer), with only the members the code calls.
using System.Text;

namespace CPI.DirectoryServices;

/// <summary>
/// Distinguished name: relative distinguished names in the order the text gives them.
/// </summary>
public sealed class DN
{
    public DN(string dnString)
    {
        ArgumentNullException.ThrowIfNull(dnString);
        RDNs = Parse(dnString);
    }

    /// <summary>Relative distinguished names, in the order of the text.</summary>
    public IReadOnlyList<RDN> RDNs { get; }

    public override string ToString() => string.Join(",", RDNs);

    private static IReadOnlyList<RDN> Parse(string text)
    {
        var rdns = new List<RDN>();
        var components = new List<RDNComponent>();
        var position = 0;
        SkipSpaces(text, ref position);
        if (position == text.Length)
            return rdns;
        while (true)
        {
            var type = ReadType(text, ref position);
            var value = ReadValue(text, ref position);
            components.Add(new RDNComponent(type, value));
            SkipSpaces(text, ref position);
            if (position == text.Length)
            {
                rdns.Add(new RDN(components));
                return rdns;
            }
            var separator = text[position++];
            if (separator == '+')
                continue;
            if (separator is ',' or ';')
            {
                rdns.Add(new RDN(components));
                components = new List<RDNComponent>();
                continue;
            }
            throw new ArgumentException($"Unexpected '{separator}' at {position - 1} in distinguished name", nameof(text));
        }
    }

    private static string ReadType(string text, ref int position)
    {
        SkipSpaces(text, ref position);
        var start = position;
        while (position < text.Length && text[position] != '=')
            position++;
        if (position == text.Length)
            throw new ArgumentException("Attribute type without '=' in distinguished name", nameof(text));
        var type = text[start..position].Trim();
        if (type.Length == 0)
            throw new ArgumentException("Empty attribute type in distinguished name", nameof(text));
        // OID forms may carry the RFC 1779 "OID." prefix
        if (type.StartsWith("OID.", StringComparison.OrdinalIgnoreCase))
            type = type[4..];
        position++; // '='
        return type;
    }

    private static string ReadValue(string text, ref int position)
    {
        SkipSpaces(text, ref position);
        var value = new StringBuilder();
        if (position < text.Length && text[position] == '"')
        {
            // Quoted value: a backslash escapes the next character, a doubled quote stands for one quote.
            position++;
            while (true)
            {
                if (position >= text.Length)
                    throw new ArgumentException("Unterminated quoted value in distinguished name", nameof(text));
                var c = text[position++];
                if (c == '\\' && position < text.Length)
                    value.Append(text[position++]);
                else if (c == '"')
                {
                    if (position < text.Length && text[position] == '"')
                    {
                        value.Append('"');
                        position++;
                    }
                    else
                        return value.ToString();
                }
                else
                    value.Append(c);
            }
        }
        // Plain value: ends at an unescaped separator; trailing spaces that are not escaped are dropped.
        var bytes = new List<byte>();
        var keptLength = 0;
        while (position < text.Length)
        {
            var c = text[position];
            if (c is ',' or ';' or '+')
                break;
            position++;
            if (c == '\\' && position < text.Length)
            {
                if (position + 1 < text.Length && IsHex(text[position]) && IsHex(text[position + 1]))
                {
                    // \XX: one byte of the UTF-8 form of the value
                    bytes.Add(Convert.ToByte(text.Substring(position, 2), 16));
                    position += 2;
                    continue;
                }
                FlushBytes(bytes, value);
                value.Append(text[position++]);
                keptLength = value.Length;
                continue;
            }
            FlushBytes(bytes, value);
            value.Append(c);
            if (c != ' ')
                keptLength = value.Length;
        }
        FlushBytes(bytes, value);
        if (bytes.Count == 0 && keptLength < value.Length && value.Length > 0 && value[^1] == ' ')
            value.Length = keptLength;
        return value.ToString();
    }

    private static void FlushBytes(List<byte> bytes, StringBuilder value)
    {
        if (bytes.Count == 0)
            return;
        value.Append(Encoding.UTF8.GetString(bytes.ToArray()));
        bytes.Clear();
    }

    private static bool IsHex(char c) => char.IsAsciiHexDigit(c);

    private static void SkipSpaces(string text, ref int position)
    {
        while (position < text.Length && char.IsWhiteSpace(text[position]))
            position++;
    }
}

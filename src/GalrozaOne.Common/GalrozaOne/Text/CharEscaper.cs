using System.Text;
using GalrozaOne.Utility;

namespace GalrozaOne.Text;

/// <summary>
/// Character escape
/// </summary>
public class CharEscaper
{
    private readonly int @base;
    private readonly int? length;
    private readonly string prefix;
    private readonly string suffix;

    /// <summary>
    /// Initializes a new instance of the <see cref="CharEscaper"/> class.
    /// </summary>
    /// <param name="prefix">The prefix.</param>
    /// <param name="base">The base.</param>
    /// <param name="length">The length.</param>
    /// <param name="suffix">The suffix.</param>
    public CharEscaper(string prefix, int @base = 16, int? length = null, string suffix = "")
    {
        this.prefix = prefix;
        this.length = length;
        this.suffix = suffix;
        this.@base = @base;
    }

    /// <summary>
    /// URI style escaper (with percent character)
    /// </summary>
    public static readonly CharEscaper Uri = new CharEscaper("%", 16, 2);

    /// <summary>
    /// URI style escaper for unicode (in hexadecimal base 16 bits, starting with letter 'u')
    /// </summary>
    public static readonly CharEscaper UriUnicode = new CharEscaper("%u", 16, 4);

    /// <summary>
    /// Gets the prefix.
    /// </summary>
    /// <value>
    /// The prefix.
    /// </value>
    public string Prefix => prefix;

    /// <summary>
    /// Gets the suffix.
    /// </summary>
    /// <value>
    /// The suffix.
    /// </value>
    public string Suffix => suffix;

    /// <summary>
    /// Gets the base.
    /// </summary>
    /// <value>
    /// The base.
    /// </value>
    public int Base => @base;

    /// <summary>
    /// Gets the length.
    /// </summary>
    /// <value>
    /// The length.
    /// </value>
    public int? Length => length;

    /// <summary>
    /// Escapes the specified character. May return a string, if character can be escaped, null otherwise.
    /// </summary>
    /// <param name="c">The character.</param>
    /// <returns></returns>
    public virtual string TryEscape(UnicodeChar c)
    {
        var sb = new StringBuilder();
        sb.Append(Prefix);
        // With a fixed length the digits are padded to that width; a code that needs more digits,
        // for example 0x100 with Uri (length 2), gives "100" and the escape is refused with null.
        var r = c.Code.ToNeutralString(Base, true, Length);
        if (r.Length > Length)
            return null;
        sb.Append(r);
        sb.Append(Suffix);
        return sb.ToString();
    }

    /// <summary>
    /// Tries to read the next escape in specified string
    /// </summary>
    /// <param name="s">The string.</param>
    /// <param name="index">The index.</param>
    /// <returns></returns>
    public virtual (UnicodeChar? c, int consumedCount) TryUnescape(string s, int index = 0)
    {
        long? l;
        // An index equal to the string length still goes on to the prefix check.
        if (index > s.Length)
            return (null, 0);
        if (!s.Contains(Prefix, index))
            return (null, 0);
        // The prefix is assumed to start exactly at index; only the digits and suffix after it are
        // parsed.
        index += Prefix.Length;
        (l, var i) = s.Substring(index).TryParseNeutralInt(Base, Length);
        if (l == null)
            return (null, 0);
        index += i;
        if (!s.Contains(Suffix, index))
            return (null, 0);
        // The consumed count covers prefix, digits and suffix, so the caller can advance past the
        // whole escape, for example 3 for "%41".
        return (new UnicodeChar((uint)l), Prefix.Length + i + Suffix.Length);
    }
}

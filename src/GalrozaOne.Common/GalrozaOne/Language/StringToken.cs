namespace GalrozaOne.Language;

using System;
using System.Diagnostics;

/// <summary>
/// Token matching either a fixed text, or the characters that a selector accepts.
/// </summary>
[DebuggerDisplay("{text}")]
public class StringToken : Token
{
    private readonly string? text;
    private readonly bool caseSensitive;
    private readonly Func<string, bool?>? select;

    /// <summary>
    /// Matches <paramref name="text"/>. A leading “~” makes the rest of the text match whatever its case.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="caseSensitive">if set to <c>false</c>, the text matches whatever its case.</param>
    public StringToken(string text, bool caseSensitive = true)
    {
        this.caseSensitive = caseSensitive;
        if (text.StartsWith("~"))
        {
            text = text.Substring(1);
            this.caseSensitive = false;
        }
        this.text = text;
    }

    /// <summary>
    /// Matches characters one by one: the selector is given the text read so far, the new character last;
    /// <c>true</c> takes the character and goes on, <c>false</c> ends the match before it, <c>null</c> rejects the token.
    /// At the end of the text the match ends; with no character left at all, the token does not match.
    /// </summary>
    /// <param name="select">The selector.</param>
    public StringToken(Func<string, bool?> select)
    {
        this.select = select;
    }

    /// <inheritdoc />
    public override bool Parse(Context context) => Expect(context, select is null ? ParseText : ParseSelection);

    private bool ParseText(Context context)
    {
        var comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        foreach (var expected in text!)
            if (!context.Expect(c => string.Equals(c.ToString(), expected.ToString(), comparison)))
                return false;
        return true;
    }

    private bool ParseSelection(Context context)
    {
        // at the end of the text, there is no character for the selector to accept: no match
        if (context.Peek() == '\0')
            return false;
        var read = "";
        while (context.Peek() != '\0')
        {
            var candidate = read + context.Peek();
            var accepted = select!(candidate);
            if (accepted is null)
                return false;
            if (!accepted.Value)
                break;
            context.GetNext();
            read = candidate;
        }
        return true;
    }
}

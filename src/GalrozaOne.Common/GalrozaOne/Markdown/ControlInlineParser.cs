using Markdig;
using Markdig.Helpers;
using Markdig.Parsers;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using System.Text.RegularExpressions;
using GalrozaOne.Text;

namespace GalrozaOne.Markdown;

// Markdig
/// <summary>
/// Markdown inline parser for controls.
/// </summary>
public class ControlInlineParser : InlineParser
{
    private readonly Regex regex;

    /// <summary>
    /// Initializes a new instance of the <see cref="ControlInlineParser"/> class.
    /// </summary>
    public ControlInlineParser()
    {
        // Matches "{! control parameters !}"; parameters are captured lazily up to the first
        // closing "!}".
        regex = RegexFactory.Create(@"^\{\!\s*(?<control>[\-\w]+)\s*(?<parameters>.*?)\s*\!\}");
        OpeningCharacters = ['{'];
    }

    /// <summary>
    /// Called when we choose to parse process a char in a <see cref="T:Markdig.Helpers.StringSlice" />.
    /// </summary>
    /// <param name="processor">The inline processor.</param>
    /// <param name="slice">The text slice</param>
    /// <returns>
    /// True if it is a match for this parser. False otherwise
    /// </returns>
    public override bool Match(InlineProcessor processor, ref StringSlice slice)
    {
        var text = slice.Text[slice.Start..];
        var match = regex.Match(text);

        if (!match.Success) return false;
        var control = match.Groups["control"].Value;
        var parameters = match.Groups["parameters"].Value;
        // create element
        var span = new SourceSpan(processor.GetSourcePosition(slice.Start, out var line, out var column),
            processor.GetSourcePosition(slice.Start + match.Length));
        // When the control name is not recognized no inline is set, yet the text is still
        // consumed, so the markup disappears from the output.
        if (SelectionInline.Get(control, parameters) is SelectionInline selectionInline)
        {
            // bind them together
            selectionInline.Span = span;
            selectionInline.Line = line;
            selectionInline.Column = column;
            // always closed
            selectionInline.IsClosed = true;
            processor.Inline = selectionInline;
        }

        slice.Start += match.Length;
        return true;
    }
}

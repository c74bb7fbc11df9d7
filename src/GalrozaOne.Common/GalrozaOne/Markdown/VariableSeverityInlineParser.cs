/*
 * Markdig inline parsers for paired markers: "#!level … !#" wraps text in an inline tagged with a
 * severity CSS class, and "#?flag … ?#" wraps text in an inline whose Keep flag decides
 * visibility. Each parser recognises its opening marker with an anchored, case-insensitive regex
 * and its closing marker as a plain literal. Both halves reach the PairInlineParser base through
 * the TryParseStart and TryParseEnd overrides.
 */
using System.Text.RegularExpressions;
using GalrozaOne.Text;
using Markdig.Helpers;
using Markdig.Renderers.Html;
using GalrozaOne.Markdown.MarkdigWorkarounds;

// ReSharper disable once CheckNamespace
namespace GalrozaOne.Markdown;

public class VariableSeverityInlineParser : PairInlineParser<VariableSeverityInline>
{
    /// <summary>
    /// Only the four listed keywords open a severity span, and spaces may sit between "#!" and the
    /// keyword.
    /// </summary>
    private readonly Regex re = RegexFactory.Create(@"^\#\!\s*(?<level>default|warning|error|failure)", RegexOptions.IgnoreCase);

    public VariableSeverityInlineParser()
        : base('!', '#')
    {
    }
    protected override VariableSeverityInline? TryParseStart(ref StringSlice slice)
    {
        if (MatchAndTake(ref slice, re) is not {} match)
            return null;
        var var = new VariableSeverityInline();
        // The regex ignores case, so "#!Warning" and "#!WARNING" both give the class "warning".
        var level = match.Groups["level"].Value.ToLower();
        var.GetAttributes()
            .AddClass(level);

        return var;
    }

    protected override VariableSeverityInline? TryParseEnd(ref StringSlice slice, VariableSeverityInline foundStart)
    {
        return MatchAndTake(ref slice, "!#")
            ? new VariableSeverityInline()
            : null;
    }
}
public class VisibilityInlineParser : PairInlineParser<VisibilityInline>
{
    /// <summary>
    /// "(null)" is accepted literally, so a value rendered as "(null)" still forms a valid opening
    /// marker.
    /// </summary>
    private readonly Regex re = RegexFactory.Create(@"^\#\?\s*(?<bool>(true|false|0|1|\(null\)))", RegexOptions.IgnoreCase);

    public VisibilityInlineParser()
        : base('?', '#')
    {
    }
    protected override VisibilityInline? TryParseStart(ref StringSlice slice)
    {
        if (MatchAndTake(ref slice, re) is not {} match)
            return null;
        return new()
        {
            Keep = ToBool(match.Groups["bool"].Value)
        };
    }

    /// <summary>
    /// "true" and "false" (any case) parse and "1" gives true; "0" and "(null)" give false, so they
    /// hide the text.
    /// </summary>
    private static bool ToBool(string @bool)
    {
        // "1" is checked first because bool.TryParse rejects it.
        if (@bool == "1")
            return true;
        if (bool.TryParse(@bool, out var b))
            return b;
        return false;
    }

    protected override VisibilityInline? TryParseEnd(ref StringSlice slice, VisibilityInline foundStart)
    {
        return MatchAndTake(ref slice, "?#")
            ? new VisibilityInline()
            : null;
    }
}

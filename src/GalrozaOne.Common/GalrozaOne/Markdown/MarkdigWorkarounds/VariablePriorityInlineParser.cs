/*
 * Parses a pair written as #' followed by a level word and closed by '#, for example #' Urgent ...
 * '#. The level is matched case-insensitively and lowercased, and it becomes the opener's CSS
 * class.
 */
using System.Text.RegularExpressions;
using GalrozaOne.Text;
using Markdig.Extensions;
using Markdig.Helpers;
using Markdig.Renderers.Html;

namespace GalrozaOne.Markdown.MarkdigWorkarounds;

public class VariablePriorityInlineParser : PairInlineParser<VariablePriorityInline>
{
    /// <summary>
    /// The regex to match priority markers.
    /// </summary>
    private readonly Regex variablePriorityRegex = RegexFactory.Create(@"^\#\'\s*(?<level>none|vigilance|important|urgent)", RegexOptions.IgnoreCase);

    /// <summary>
    /// Both characters trigger Match, since an opener starts with # and a closer with an
    /// apostrophe.
    /// </summary>
    public VariablePriorityInlineParser() : base('\'', '#')
    {
    }

    protected override  VariablePriorityInline TryParseStart(ref StringSlice slice)
    {
        if (MatchAndTake(ref slice, variablePriorityRegex) is not { } match)
        {
            return null;
        }
        var variablePriorityInline = new VariablePriorityInline();
        variablePriorityInline.GetAttributes().AddClass(match.Groups["level"].Value.ToLower());
        return variablePriorityInline;
    }

    protected override VariablePriorityInline TryParseEnd(ref StringSlice slice, VariablePriorityInline foundStart)
    {
        // Any '# closes the nearest open pair of this type, whatever its level; the closer carries
        // no class.
        if (!MatchAndTake(ref slice, "'#"))
        {
            return null;
        }
        return new VariablePriorityInline();
    }
}

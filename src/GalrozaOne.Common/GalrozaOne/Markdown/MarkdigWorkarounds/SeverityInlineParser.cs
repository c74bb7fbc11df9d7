/*
 * Uses the same scheme as the priority markers, but with exclamation marks: a run of two to four !
 * opens a SeverityInline whose Severity is the run length, and an equal run closes it. Both
 * markers carry a CSS class for the level; for example, !!!text!!! gives Severity 3 and class
 * error.
 */
using System.Text.RegularExpressions;
using GalrozaOne.Text;
using Markdig.Extensions;
using Markdig.Helpers;
using Markdig.Renderers.Html;

namespace GalrozaOne.Markdown.MarkdigWorkarounds;

public class SeverityInline : PairInline
{
    private int severity;
    public int Severity
    {
        get => severity;
        set => severity = value;
    }
}

public class SeverityInlineParser : PairInlineParser<SeverityInline>
{
    /// <summary>
    /// The regex to match severity markers.
    /// </summary>
    private readonly Regex severityRegex = RegexFactory.Create(@"^\!{2,4}", RegexOptions.None);

    public SeverityInlineParser() : base('!')
    {
    }

    private SeverityInline TryParseInline(ref StringSlice slice)
    {
        // Matching needs at least two !, so a single ! makes Match return false; a run longer than
        // four yields 4 and leaves the rest.
        var match = MatchAndTake(ref slice, severityRegex);
        if (match == null)
        {
            return null;
        }
        var severityInline = new SeverityInline { Severity = match.Length };
        severityInline.GetAttributes().AddClass(GetSeverityName(severityInline.Severity));
        return severityInline;
    }


    protected override SeverityInline TryParseStart(ref StringSlice slice)
    {
        return TryParseInline(ref slice);
    }

    protected override SeverityInline TryParseEnd(ref StringSlice slice, SeverityInline foundStart)
    {
        if (TryParseInline(ref slice) is not { } foundEnd)
        {
            return null;
        }
        
        // Only an equal count closes; the consumed marker is given back by the base, which
        // restores the slice.
        if (foundEnd.Severity != foundStart.Severity)
        {
            return null;
        }
        
        return foundEnd;
    }

    private static string GetSeverityName(int severity)
    {
        switch (severity)
        {
            case 0:
            case 1:
                return "success";
            case 2:
                return "warning";
            case 3:
                return "error";
            default:
                return "failure";
        }
    }

}

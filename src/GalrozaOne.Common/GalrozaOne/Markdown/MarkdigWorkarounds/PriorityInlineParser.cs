/*
 * Marks text wrapped in matching runs of two to four apostrophes as a PriorityInline whose
 * Priority is the run length, and tags both markers with a CSS class named for that level. A
 * closer must repeat the opener's count; for example, ''text'' gives Priority 2 and class
 * vigilance.
 */
using System.Text.RegularExpressions;
using GalrozaOne.Text;
using Markdig.Extensions;
using Markdig.Helpers;
using Markdig.Renderers.Html;

namespace GalrozaOne.Markdown.MarkdigWorkarounds;

public class PriorityInline : PairInline
{
    private int priority;
    public int Priority
    {
        get => priority;
        set => priority = value;
    }
}

public class PriorityInlineParser : PairInlineParser<PriorityInline>
{
    /// <summary>
    /// The regex to match priority markers.
    /// </summary>
    private readonly Regex priorityRegex = RegexFactory.Create(@"^\'{2,4}", RegexOptions.None);

    public PriorityInlineParser() : base('\'')
    {
    }

    private PriorityInline TryParseInline(ref StringSlice slice)
    {
        // The greedy {2,4} takes at most four, so five apostrophes yield Priority 4 and leave one
        // behind.
        var match = MatchAndTake(ref slice, priorityRegex);
        if (match == null)
        {
            return null;
        }
        var priorityInline = new PriorityInline { Priority = match.Length };
        priorityInline.GetAttributes().AddClass(GetPriorityName(priorityInline.Priority));
        return priorityInline;
    }

    
    protected override PriorityInline TryParseStart(ref StringSlice slice)
    {
        return TryParseInline(ref slice);
    }

    protected override PriorityInline TryParseEnd(ref StringSlice slice, PriorityInline foundStart)
    {
        if (TryParseInline(ref slice) is not { } foundEnd)
        {
            return null;
        }
        
        // A different count, as in '''x'', is no closer; the base then retries the same text as a
        // new opener.
        if (foundEnd.Priority != foundStart.Priority)
        {
            return null;
        }
        
        return foundEnd;
    }

    private static string GetPriorityName(int priority)
    {
        switch (priority)
        {
            case 0:
            case 1:
                return "none";
            case 2:
                return "vigilance";
            case 3:
                return "important";
            default:
                return "urgent";
        }
    }

}

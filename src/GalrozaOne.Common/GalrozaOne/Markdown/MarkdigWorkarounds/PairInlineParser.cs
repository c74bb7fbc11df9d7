/*
 * Base for inline markup bounded by an opening and a closing marker, whose content nests between
 * them. Match first tries to close the nearest still-open opener of the same type among the
 * current inline's ancestors, then tries to open a new one. Subclasses define the marker syntax in
 * TryParseStart and TryParseEnd; the base sets spans, position, IsClosed and the MatchingInline
 * links.
 */
using System.Linq;
using System.Text.RegularExpressions;
using GalrozaOne.Text;
using Markdig.Extensions;
using Markdig.Helpers;
using Markdig.Parsers;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;

namespace GalrozaOne.Markdown.MarkdigWorkarounds;

public class PairInline : ContainerInline
{
    /// <summary>
    /// Null on an opener that is still open, itself on a closed opener. On a closer, it points to its opener.
    /// </summary>
    private PairInline matchingInline;

    public PairInline MatchingInline
    {
        get => matchingInline;
        set => matchingInline = value;
    }

    private bool keep = true;
    
    public bool Keep
    {
        get => keep;
        set => keep = value;
    }
}


public abstract partial class PairInlineParser<TPairInline> : InlineParser, IPostInlineProcessor where TPairInline : PairInline
{
    protected PairInlineParser(params char[] markers)
    {
        OpeningCharacters = markers;
    }

    public override bool Match(InlineProcessor processor, ref StringSlice slice)
    {
        // Closing goes first, so a marker that could both close and open closes the pending pair.
        // If the closer is rejected, for example by a count mismatch, the restored slice is tried
        // again as a new opener.
        if (TryCloseParent(processor, ref slice))
        {
            return true;
        }
        return TryOpenInline(processor, ref slice);
    }

    private bool TryOpenInline(InlineProcessor processor, ref StringSlice slice)
    {
        var localSlice = slice;
        // The copy restores the slice on failure, so a failed parse consumes nothing, however far
        // the subclass advanced.
        if (TryParseStart(ref slice) is not { } priorityInline)
        {
            slice = localSlice;
            return false;
        }
        priorityInline.Span = new SourceSpan(processor.GetSourcePosition(localSlice.Start, out var line, out var column), processor.GetSourcePosition(slice.Start - 1));
        priorityInline.Line = line;
        priorityInline.Column = column;
        // IsClosed false lets Markdig nest the following inlines inside this opener.
        priorityInline.IsClosed = false;
        priorityInline.MatchingInline = null;
        processor.Inline = priorityInline;
        return true;
    }

    private bool TryCloseParent(InlineProcessor processor, ref StringSlice slice)
    {
        // Only openers of this parser's type with a null MatchingInline count, so a closed pair or
        // a closer is never matched again.
        if (MarkdownTreeExtensions.AncestorInlines(processor.Inline).OfType<TPairInline>().FirstOrDefault(i => i.MatchingInline == null) is not { } parentPriority)
        {
            return false;
        }

        var localSlice = slice;
        if (TryParseEnd(ref slice, parentPriority) is not { } priorityInline)
        {
            slice = localSlice;
            return false;
        }
        priorityInline.Span = new SourceSpan(processor.GetSourcePosition(localSlice.Start, out var line, out var column), processor.GetSourcePosition(slice.Start));
        priorityInline.Line = line;
        priorityInline.Column = column;
        priorityInline.IsClosed = true;
        priorityInline.MatchingInline = parentPriority;
        // The opener points to itself, as once post-processed: no longer found as open, and not taken for a closer.
        parentPriority.MatchingInline = parentPriority;
        processor.Inline = priorityInline;
        return true;
    }

    /// <summary>
    /// Compares from slice.Start onward and advances past s only on success; for example, Start 4
    /// with s "'#" becomes 6.
    /// </summary>
    protected bool MatchAndTake(ref StringSlice slice, string s)
    {
        if (!slice.Text.Substring(slice.Start).StartsWith(s))
        {
            return false;
        }
        slice.Start += s.Length;
        return true;
    }
    
    protected Match MatchAndTake(ref StringSlice slice, Regex r)
    {
        // The regexes used with this overload are anchored with ^, so only text at slice.Start can
        // match. Null means no match, and the slice is left unchanged.
        var match = r.Match(slice.Text.Substring(slice.Start));
        if (!match.Success)
        {
            return null;
        }
        slice.Start += match.Length;
        return match;
    }

    protected abstract TPairInline TryParseStart(ref StringSlice slice);

    protected abstract TPairInline TryParseEnd(ref StringSlice slice, TPairInline foundStart);
}

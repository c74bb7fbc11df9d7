using System.Collections.Generic;
using Markdig.Parsers;
using Markdig.Syntax.Inlines;

namespace GalrozaOne.Markdown.MarkdigWorkarounds;

public abstract partial class PairInlineParser<TPairInline>
{
    /// <summary>
    /// Closes the pairs found by the parser: a closing inline is appended inside its still-open opener, so what was
    /// parsed after the closer is moved back after the opener, the closer is removed and the opener is closed.
    /// An opener whose <see cref="PairInline.Keep"/> is false is removed with its content.
    /// </summary>
    public bool PostProcess(InlineProcessor state, Inline? root, Inline? lastChild, int postInlineProcessorIndex, bool isFinalProcessing)
    {
        if (root is not ContainerInline container)
            return true;
        var closers = new List<TPairInline>();
        Collect(container, closers);
        foreach (var closer in closers)
        {
            if (closer.MatchingInline is not TPairInline opener || closer.Parent == null)
                continue;
            Inline anchor = opener;
            for (var next = closer.NextSibling; next != null;)
            {
                var following = next.NextSibling;
                next.Remove();
                anchor.InsertAfter(next);
                anchor = next;
                next = following;
            }
            closer.Remove();
            opener.IsClosed = true;
            opener.MatchingInline = opener;
            if (!opener.Keep)
                opener.Remove();
        }
        return true;
    }

    private static void Collect(ContainerInline container, List<TPairInline> closers)
    {
        for (var child = container.FirstChild; child != null; child = child.NextSibling)
        {
            if (child is TPairInline pair && pair.MatchingInline != null && pair.MatchingInline != pair)
                closers.Add(pair);
            if (child is ContainerInline childContainer)
                Collect(childContainer, closers);
        }
    }
}

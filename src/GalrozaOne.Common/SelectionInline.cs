/*
 * Markdig inline base whose Get factory returns a ColoredSelectionInline for the "selection-set"
 * identifier, compared with NoCaseEquals, and null for any other identifier.
 */
using Markdig.Renderers;
using Markdig.Syntax.Inlines;
using GalrozaOne.Utility;

internal abstract class SelectionInline : Inline
{
    public abstract void Write(RendererBase renderer);

    public static SelectionInline? Get(string identifier, string innerText)
    {
        if (identifier.NoCaseEquals("selection-set"))
            return new ColoredSelectionInline(innerText);
        return null;
    }
}

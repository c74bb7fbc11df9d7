using Markdig.Renderers;
using Markdig.Renderers.Html;
using Markdig.Syntax;
using GalrozaOne.Markdown.MarkdigWorkarounds;

namespace GalrozaOne.Markdown;

// Markdown
/// <summary>
/// A renderer for a <see cref="PairInline"/> <see cref="MarkdownObject"/> to render it as an HTML tag.
/// </summary>
/// <seealso cref="IMarkdownObjectRenderer" />
public class HtmlTagRenderer<TPairInline> : IMarkdownObjectRenderer
    where TPairInline : PairInline
{
    /// <summary>
    /// Gets or sets the tag.
    /// </summary>
    /// <value>
    /// The tag.
    /// </value>
    protected string Tag { get; set; }

    /// <inheritdoc />
    public bool Accept(RendererBase renderer, System.Type objectType) => typeof(TPairInline).IsAssignableFrom(objectType);

    /// <inheritdoc />
    public void Write(RendererBase renderer, MarkdownObject objectToRender)
    {
        var pairInline = (TPairInline)objectToRender;
        // Non-HTML renderers go to WriteDefault, which writes nothing unless a subclass overrides
        // it.
        if (renderer is HtmlRenderer htmlRenderer)
            WriteHtml(htmlRenderer, pairInline);
        else
            WriteDefault(renderer, pairInline);
    }

    /// <summary>
    /// Writes the default.
    /// </summary>
    /// <param name="renderer">The renderer.</param>
    /// <param name="pairInline">The pair inline.</param>
    protected virtual void WriteDefault(RendererBase renderer, TPairInline pairInline)
    {
    }

    /// <summary>
    /// Writes the HTML.
    /// </summary>
    /// <param name="htmlRenderer">The HTML renderer.</param>
    /// <param name="pairInline">The pair inline.</param>
    protected virtual void WriteHtml(HtmlRenderer htmlRenderer, TPairInline pairInline)
    {
        // Tags are written only when inline HTML is on; otherwise the children are rendered
        // without the wrapping element.
        if (htmlRenderer.EnableHtmlForInline)
            htmlRenderer.Write("<").Write(Tag).WriteAttributes(pairInline).Write(">");

        htmlRenderer.WriteChildren(pairInline);

        if (htmlRenderer.EnableHtmlForInline)
            htmlRenderer.Write("</").Write(Tag).Write(">");
    }
}

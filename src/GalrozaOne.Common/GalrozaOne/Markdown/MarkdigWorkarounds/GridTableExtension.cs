/*
 * Registers GridTableParser as the first block parser, and an HtmlTableRenderer when the renderer
 * is HTML. Each is added only if one isn't already present, so running Setup again adds no
 * duplicates.
 */
using Markdig;
using Markdig.Extensions.Tables;
using Markdig.Renderers;
using System.Linq;

namespace GalrozaOne.Markdown.MarkdigWorkarounds;

// Markdown
/// <summary>
/// Grid tables extension.
/// </summary>
/// <seealso cref="Markdig.IMarkdownExtension" />
public class GridTableExtension : IMarkdownExtension
{
    /// <inheritdoc />
    public void Setup(MarkdownPipelineBuilder pipeline)
    {
        // Inserting at index 0 lets grid tables be tried before the other block parsers.
        if (!pipeline.BlockParsers.Contains<GridTableParser>())
            pipeline.BlockParsers.Insert(0, new GridTableParser());
    }

    /// <inheritdoc />
    public void Setup(MarkdownPipeline pipeline, IMarkdownRenderer renderer)
    {
        if (renderer is not HtmlRenderer htmlRenderer)
            return;
        if (!htmlRenderer.ObjectRenderers.Contains<HtmlTableRenderer>())
            htmlRenderer.ObjectRenderers.Add(new HtmlTableRenderer());
    }
}

/*
 * Registers pipe-table parsing and HTML rendering on a Markdig pipeline, using the given
 * PipeTableOptions or defaults. Each registration is skipped when one of that type is already
 * present, so calling Setup twice adds nothing twice.
 */
using Markdig;
using Markdig.Extensions.Tables;
using Markdig.Renderers;

namespace GalrozaOne.Markdown.MarkdigWorkarounds;

public class PipeTableExtension : IMarkdownExtension
{
    private readonly PipeTableOptions _options;

    public PipeTableExtension(PipeTableOptions options = null)
    {
        _options = options ?? new PipeTableOptions();
    }

    public PipeTableOptions Options => _options;

    public void Setup(MarkdownPipelineBuilder pipeline)
    {
        // Must have precise sourcdelocation for the table parsing
        pipeline.PreciseSourceLocation = true;
        if (!pipeline.BlockParsers.Contains<PipeTableBlockParser>())
        {
            // Inserted at index 0 so it runs before the other block parsers.
            pipeline.BlockParsers.Insert(0, new PipeTableBlockParser());
        }
        var lineBreakParser = pipeline.InlineParsers.FindExact<Markdig.Parsers.Inlines.LineBreakInlineParser>();
        if (!pipeline.InlineParsers.Contains<PipeTableParser>())
        {
            // Placed before EmphasisInlineParser so pipe characters are examined before emphasis
            // parsing, and given the pipeline's line-break parser.
            pipeline.InlineParsers.InsertBefore<Markdig.Parsers.Inlines.EmphasisInlineParser>(new PipeTableParser(lineBreakParser, Options));
        }
    }

    public void Setup(MarkdownPipeline pipeline, IMarkdownRenderer renderer)
    {
        // Only an HtmlRenderer gets the table renderer; other renderers are left as they are.
        if (renderer is HtmlRenderer htmlRenderer)
        {
            if (!htmlRenderer.ObjectRenderers.Contains<HtmlTableRenderer>())
            {
                htmlRenderer.ObjectRenderers.Add(new HtmlTableRenderer());
            }
        }
    }
}

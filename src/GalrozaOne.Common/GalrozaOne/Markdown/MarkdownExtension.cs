/*
 * Generic Markdig extensions that add one inline parser of type TParser to a pipeline unless one
 * of that type is already present. The two-parameter form also adds a TRenderer object renderer to
 * whichever renderer is set up.
 */
using Markdig;
using Markdig.Parsers;
using Markdig.Renderers;

namespace GalrozaOne.Markdown;

public class MarkdownExtension<TParser> : IMarkdownExtension where TParser : InlineParser, new()
{
    public void Setup(MarkdownPipelineBuilder pipeline)
    {
        pipeline.InlineParsers.AddIfNotAlready<TParser>();
    }

    public void Setup(MarkdownPipeline pipeline, IMarkdownRenderer renderer)
    {
    }
}

public class MarkdownExtension<TParser, TRenderer> : IMarkdownExtension where TParser : InlineParser, new()
    where TRenderer : class, IMarkdownObjectRenderer, new()
{
    public void Setup(MarkdownPipelineBuilder pipeline)
    {
        pipeline.InlineParsers.AddIfNotAlready<TParser>();
    }

    public void Setup(MarkdownPipeline pipeline, IMarkdownRenderer renderer)
    {
        renderer.ObjectRenderers.AddIfNotAlready<TRenderer>();
    }
}

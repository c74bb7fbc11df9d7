using System.IO;
using System.Linq;
using Markdig;
using Markdig.Renderers;
using Markdig.Syntax;

namespace GalrozaOne.Markdown;

/// <summary>
/// Markdown utilities
/// </summary>
public static class MarkdownUtility
{
    /// <summary>
    /// Renders as if inline.
    /// We replace single <c>p</c> with none
    /// </summary>
    /// <param name="markdown">The markdown.</param>
    /// <param name="pipeline">The pipeline.</param>
    public static string ToHtmlInline(this string markdown, MarkdownPipeline pipeline = null)
    {
        if (string.IsNullOrWhiteSpace(markdown))
        {
            return string.Empty;
        }

        pipeline ??= new MarkdownPipelineBuilder().Build();

        // Only a single leaf block is rendered inline. Anything else, such as a list or several
        // blocks, falls back to full HTML with its wrappers.
        var document = Markdig.Markdown.Parse(markdown, pipeline);
        if (document.Count != 1 || document[0] is not LeafBlock leafBlock)
        {
            return Markdig.Markdown.ToHtml(markdown, pipeline);
        }

        if (leafBlock.Inline == null)
        {
            return Markdig.Markdown.ToHtml(markdown, pipeline);
        }

        var writer = new StringWriter();
        var renderer = new HtmlRenderer(writer);
        // Without this, renderers added by pipeline extensions are not attached.
        pipeline.Setup(renderer);
        renderer.Write(leafBlock.Inline);
        writer.Flush();
        return writer.ToString();
    }
}

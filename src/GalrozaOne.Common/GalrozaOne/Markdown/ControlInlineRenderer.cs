using Markdig.Renderers;
using Markdig.Syntax;
using System;

namespace GalrozaOne.Markdown;

// Markdown
/// <summary>
/// Render for the <see cref="SelectionInline"/>
/// </summary>
public class ControlInlineRenderer : IMarkdownObjectRenderer
{
    /// <summary>
    /// Determine if the renderer can render a particular InlineElement.
    /// </summary>
    /// <param name="renderer">The renderer instance to be used to find other extensions.</param>
    /// <param name="objectType">The type of the element.</param>
    /// <returns><c>True</c> if the specific renderer can render this element, <c>false</c> otherwise.</returns>
    public bool Accept(RendererBase renderer, Type objectType) => typeof(SelectionInline).IsAssignableFrom(objectType);

    /// <summary>
    /// Renders the specified object.
    /// </summary>
    /// <param name="renderer"></param>
    /// <param name="objectToRender"></param>
    public void Write(RendererBase renderer, MarkdownObject objectToRender) => ((SelectionInline)objectToRender).Write(renderer);
}

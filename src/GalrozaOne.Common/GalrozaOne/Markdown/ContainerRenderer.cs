using Markdig.Renderers;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using System;

namespace GalrozaOne.Markdown;

// Markdown
/// <summary>
/// Renders a container element.
/// </summary>
public class ContainerRenderer<TMarkdownObject> : IMarkdownObjectRenderer
    where TMarkdownObject : ContainerInline
{
    /// <summary>
    /// Determine if the renderer can render a particular InlineElement.
    /// </summary>
    /// <param name="renderer">The renderer instance to be used to find other extensions.</param>
    /// <param name="objectType">The type of the element.</param>
    /// <returns><c>True</c> if the specific renderer can render this element, <c>false</c> otherwise.</returns>
    public bool Accept(RendererBase renderer, Type objectType) => typeof(TMarkdownObject).IsAssignableFrom(objectType);

    /// <summary>
    /// Renders the specified object.
    /// </summary>
    /// <param name="renderer"></param>
    /// <param name="objectToRender"></param>
    public void Write(RendererBase renderer, MarkdownObject objectToRender) => renderer.WriteChildren((TMarkdownObject)objectToRender);
}

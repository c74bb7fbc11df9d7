/*
 * A Markdig inline for a named selection with an optional color, parsed from text and rendered in
 * HTML as a colored dot followed by the escaped name.
 */
using GalrozaOne.Drawing;
using GalrozaOne.Utility;
using Markdig.Renderers;

sealed class ColoredSelectionInline :SelectionInline
{
    readonly System.Nullable<RgbColor>color;
    readonly string name;
    /// <summary>
    /// The first split part becomes the name, a second part is parsed into the color, and any
    /// further parts are ignored.
    /// </summary>
    public ColoredSelectionInline(string text){string [] parts=System.Linq.Enumerable.ToArray<string>(StringExtensions.SplitQuotes(text," ","\"",System.StringSplitOptions.None,default(System.Nullable<int>),true,System.Array.Empty<string>()));name=parts[0];if(parts.Length>1){color=RgbColor.FromString(parts[1]);}}
    public System.Nullable<RgbColor> GetColor(){return color;}
    public string GetName(){return name;}
    /// <summary>
    /// Only an HtmlRenderer gets output; other renderers write nothing.
    /// </summary>
    public override void Write(Markdig.Renderers.RendererBase renderer){HtmlRenderer htmlRenderer=renderer as HtmlRenderer;if(htmlRenderer is not null){htmlRenderer.Write("<span class=\"selection-set\">");System.Nullable<RgbColor> selectionColor=GetColor();string hexColor=null;if(selectionColor.HasValue){hexColor=selectionColor.Value.ToHexString(false);}htmlRenderer.Write("<span class=\"outline\" style=\"color: ");htmlRenderer.WriteEscape(hexColor);htmlRenderer.Write("\">●</span>&nbsp;");htmlRenderer.WriteEscape(GetName());htmlRenderer.Write("</span>");}}
}

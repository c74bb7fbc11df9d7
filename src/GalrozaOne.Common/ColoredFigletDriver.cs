using System.Collections.Generic;
using System.Text;
using GalrozaOne.Dimensional;
using GalrozaOne.Drawing;
using GalrozaOne.Log;
using GalrozaOne.Log.Parameters;
using FIGlet;
using FIGlet.Drawing;
using JetBrains.Annotations;

/// <summary>
/// FIGlet driver whose cells carry the color set at draw time, so text drawn after SetColor gets
/// the new color.
/// </summary>
sealed class ColoredFigletDriver :FIGdriver
{
    System.Nullable<RgbColor>color;
    public ColoredFigletDriver(FIGfont font) : base(font) {}
    public System.Nullable<RgbColor> GetColor() {return color;}
    public void SetColor(System.Nullable<RgbColor> value){color=value;}
    protected override DrawingElement CreateDrawingElement(char glyph,FIGcharacter character)
    {
        return new ColoredDrawingElement(glyph,GetColor());
    }

    /// <summary>
    /// Builds the log entry.
    /// </summary>
    /// <param name="level">The level.</param>
    /// <param name="message">The message.</param>
    /// <returns>the log entry</returns>
    public Log9Entry BuildLogEntry(Log9Level level,[CanBeNull] string message)
    {
        var formattedText=new StringBuilder();
        int y,x;
        var parameters=new List<object>();
        ColoredDrawingElement drawingElement;
        System.Nullable<RgbColor>lastKnownColor=null;
        // Scans row by row, left to right; a color marker is emitted only where the color changes,
        // not per cell.
        for(y=0;y<DrawingBoard.Height;y++)
        {
            for(x=0;x<DrawingBoard.Width;x++)
            {
                drawingElement=(ColoredDrawingElement)DrawingBoard[x,y];
                // Starts from null, so the first cell with a color always emits a marker.
                if(drawingElement.GetColor()!=lastKnownColor)
                {
                    lastKnownColor=drawingElement.GetColor();
                    // Each marker is a format placeholder whose number is the index of the
                    // parameter added next, e.g. "{0}" then "{1}".
                    // A cell whose color turns null after a colored cell emits no marker.
                    if(lastKnownColor.HasValue)
                    {
                        formattedText.Append("{"+parameters.Count+"}");
                        parameters.Add(new ColorMetaParameter(lastKnownColor.Value));
                    }
                }
                formattedText.Append(drawingElement.Glyph);
            }
            formattedText.AppendLine();
        }
        // A null message adds nothing after the art; the art is still logged.
        if(message!=null)
        {
            formattedText.AppendLine(message.Replace("{","{{").Replace("}","}}"));
        }
        return new Log9Entry(Event9.Log,level,default(Log9Kind),Log9Group.Current,new FormattedLiteralValue(formattedText.ToString(),parameters.ToArray()));
    }
}

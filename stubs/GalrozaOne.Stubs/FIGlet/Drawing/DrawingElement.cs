// Stand-in for the FIGlet library's FIGlet.Drawing.DrawingElement (FIGlet banner text, not served by a
// package registry): one cell of the drawing board.
namespace FIGlet.Drawing;

public class DrawingElement
{
    public DrawingElement(char glyph) => Glyph = glyph;

    public char Glyph { get; }

    /// <summary>The same cell with another glyph (used where two characters smush into one).</summary>
    public virtual DrawingElement ReplaceGlyph(char newGlyph) => new(newGlyph);

    public override string ToString() => Glyph.ToString();
}

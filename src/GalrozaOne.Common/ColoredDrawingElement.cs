/*
 * Drawing element that carries an optional RGB color alongside its glyph, and keeps that color
 * when the glyph is replaced.
 */
using GalrozaOne.Drawing;
using FIGlet.Drawing;

/// <summary>
/// Colored drawing element
/// </summary>
sealed class ColoredDrawingElement : DrawingElement
{
    /// <summary>
    /// Null means no color.
    /// </summary>
    private readonly RgbColor? _color;

    public ColoredDrawingElement(char glyph, RgbColor? color) : base(glyph) => _color = color;

    public RgbColor? GetColor() => _color;

    public override DrawingElement ReplaceGlyph(char newGlyph)
        => new ColoredDrawingElement(newGlyph, GetColor());
}

// Stand-in for the FIGlet library's FIGlet.Drawing.DrawingBoard (FIGlet banner text, not served by a
// package registry): the rows of cells drawn so far; hardblanks read as spaces.
namespace FIGlet.Drawing;

public sealed class DrawingBoard
{
    private readonly List<DrawingElement>[] _rows;
    private readonly char _hardBlank;

    public DrawingBoard(int height, char hardBlank)
    {
        _rows = Enumerable.Range(0, height).Select(_ => new List<DrawingElement>()).ToArray();
        _hardBlank = hardBlank;
    }

    public int Height => _rows.Length;
    public int Width => _rows.Length == 0 ? 0 : _rows.Max(r => r.Count);

    /// <summary>Cell at column x, row y; a hardblank reads as a space, a cell never drawn as a space.</summary>
    public DrawingElement this[int x, int y]
    {
        get
        {
            var row = _rows[y];
            if (x >= row.Count)
                return new DrawingElement(' ');
            var element = row[x];
            return element.Glyph == _hardBlank ? element.ReplaceGlyph(' ') : element;
        }
    }

    internal List<DrawingElement> Row(int y) => _rows[y];

    public override string ToString()
        => string.Join(Environment.NewLine, Enumerable.Range(0, Height).Select(y => new string(Enumerable.Range(0, Width).Select(x => this[x, y].Glyph).ToArray())));
}

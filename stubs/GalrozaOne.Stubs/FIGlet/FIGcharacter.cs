// Stand-in for the FIGlet library's FIGcharacter (FIGlet banner text, not served by a package registry):
// one character of a FIGfont, its rows as the font draws them (hardblanks kept).
namespace FIGlet;

public sealed class FIGcharacter
{
    public FIGcharacter(int code, IReadOnlyList<string> lines)
    {
        Code = code;
        // Rows are padded to the widest one, so that every row of a character has the same width.
        var width = lines.Count == 0 ? 0 : lines.Max(l => l.Length);
        Lines = lines.Select(l => l.PadRight(width)).ToArray();
    }

    /// <summary>Character code.</summary>
    public int Code { get; }

    /// <summary>Rows, top to bottom.</summary>
    public IReadOnlyList<string> Lines { get; }

    public int Width => Lines.Count == 0 ? 0 : Lines[0].Length;
    public int Height => Lines.Count;
}

// Stand-in for the FIGlet library's FIGdriver (FIGlet banner text, not served by a package registry):
// draws text with a FIGfont onto a drawing board, with the horizontal layouts of figfont.txt
// (full width, fitting, and smushing with universal or controlled rules 1 to 6).
using FIGlet.Drawing;

namespace FIGlet;

public class FIGdriver
{
    private const int EqualCharacter = 1, Underscore = 2, Hierarchy = 4, OppositePair = 8, BigX = 16, HardBlankRule = 32;
    private const int Fitting = 64, Smushing = 128;
    private int _lastCharacterWidth;

    public FIGdriver(FIGfont font)
    {
        Font = font ?? throw new ArgumentNullException(nameof(font));
        DrawingBoard = new DrawingBoard(font.Height, font.HardBlank);
    }

    public FIGfont Font { get; }

    /// <summary>What has been drawn so far.</summary>
    public DrawingBoard DrawingBoard { get; }

    /// <summary>Creates the cell for one glyph of a character; subclasses may carry more in it.</summary>
    protected virtual DrawingElement CreateDrawingElement(char glyph, FIGcharacter character) => new(glyph);

    /// <summary>Draws the text after what is already drawn (characters the font lacks are skipped).</summary>
    public void Write(string text)
    {
        foreach (var c in text)
        {
            var character = Font.GetCharacter(c) ?? Font.GetCharacter(0);
            if (character != null)
                Add(character);
        }
    }

    private void Add(FIGcharacter character)
    {
        var overlap = GetOverlap(character);
        for (var y = 0; y < DrawingBoard.Height; y++)
        {
            var row = DrawingBoard.Row(y);
            var line = y < character.Height ? character.Lines[y] : "";
            var start = row.Count - overlap;
            for (var x = 0; x < character.Width; x++)
            {
                var glyph = x < line.Length ? line[x] : ' ';
                var position = start + x;
                if (position < row.Count)
                {
                    var existing = row[position];
                    if (glyph == ' ')
                        continue;
                    row[position] = existing.Glyph == ' '
                        ? CreateDrawingElement(glyph, character)
                        : existing.ReplaceGlyph(Smush(existing.Glyph, glyph) ?? glyph);
                }
                else
                    row.Add(CreateDrawingElement(glyph, character));
            }
        }
        _lastCharacterWidth = character.Width;
    }

    /// <summary>Columns by which the character may slide over what is drawn.</summary>
    private int GetOverlap(FIGcharacter character)
    {
        var layout = Font.Layout;
        if ((layout & (Fitting | Smushing)) == 0 || DrawingBoard.Width == 0)
            return 0;
        var overlap = character.Width;
        for (var y = 0; y < DrawingBoard.Height; y++)
        {
            var row = DrawingBoard.Row(y);
            var line = y < character.Height ? character.Lines[y] : "";
            var trailing = 0;
            while (trailing < row.Count && row[row.Count - 1 - trailing].Glyph == ' ')
                trailing++;
            var leading = 0;
            while (leading < line.Length && line[leading] == ' ')
                leading++;
            var amount = trailing + leading;
            // With smushing, the two boundary characters may also merge into one column.
            if ((layout & Smushing) != 0 && trailing < row.Count && leading < line.Length
                && Smush(row[row.Count - 1 - trailing].Glyph, line[leading]) != null)
                amount++;
            overlap = Math.Min(overlap, amount);
        }
        return Math.Min(overlap, DrawingBoard.Width);
    }

    /// <summary>Glyph that two touching glyphs smush into, or null when they don't.</summary>
    private char? Smush(char left, char right)
    {
        var layout = Font.Layout;
        var hardBlank = Font.HardBlank;
        if (left == ' ')
            return right;
        if (right == ' ')
            return left;
        if ((layout & Smushing) == 0 || _lastCharacterWidth < 2)
            return null;
        if ((layout & 63) == 0)
        {
            // Universal smushing: the later glyph wins, but a hardblank never overrides a visible glyph.
            if (left == hardBlank)
                return right;
            if (right == hardBlank)
                return left;
            return right;
        }
        if (left == hardBlank || right == hardBlank)
            return (layout & HardBlankRule) != 0 && left == hardBlank && right == hardBlank ? hardBlank : null;
        if ((layout & EqualCharacter) != 0 && left == right)
            return left;
        if ((layout & Underscore) != 0)
        {
            const string borders = "|/\\[]{}()<>";
            if (left == '_' && borders.Contains(right))
                return right;
            if (right == '_' && borders.Contains(left))
                return left;
        }
        if ((layout & Hierarchy) != 0)
        {
            var leftClass = HierarchyClass(left);
            var rightClass = HierarchyClass(right);
            if (leftClass > 0 && rightClass > 0 && leftClass != rightClass)
                return leftClass > rightClass ? left : right;
        }
        if ((layout & OppositePair) != 0)
        {
            var pair = $"{left}{right}";
            if (pair is "[]" or "][" or "{}" or "}{" or "()" or ")(")
                return '|';
        }
        if ((layout & BigX) != 0)
        {
            switch ($"{left}{right}")
            {
                case "/\\": return '|';
                case "\\/": return 'Y';
                case "><": return 'X';
            }
        }
        return null;
    }

    private static int HierarchyClass(char c) => c switch
    {
        '|' => 1,
        '/' or '\\' => 2,
        '[' or ']' => 3,
        '{' or '}' => 4,
        '(' or ')' => 5,
        '<' or '>' => 6,
        _ => 0
    };
}

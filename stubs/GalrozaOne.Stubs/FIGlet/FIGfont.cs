// Stand-in for the FIGlet library's FIGfont (FIGlet banner text, not served by a package registry):
// reads a FIGfont version 2 file (figfont.txt: "flf2a" header, comment lines, the ASCII and required
// Deutsch characters, then code-tagged characters), plain or zipped.
using System.Globalization;
using System.IO.Compression;
using System.Text;

namespace FIGlet;

public sealed class FIGfont
{
    private static readonly int[] DeutschCodes = { 196, 214, 220, 228, 246, 252, 223 };
    private readonly Dictionary<int, FIGcharacter> _characters = new();

    private FIGfont()
    {
    }

    /// <summary>Character that draws as a blank but is never smushed or fitted away.</summary>
    public char HardBlank { get; private set; }
    public int Height { get; private set; }
    public int Baseline { get; private set; }

    /// <summary>Horizontal layout, as "full_layout" bits: 1..32 smushing rules, 64 fitting, 128 smushing; 0 is full width.</summary>
    public int Layout { get; private set; }

    /// <summary>Character of the font, or null when it has none.</summary>
    public FIGcharacter? GetCharacter(int code) => _characters.GetValueOrDefault(code);

    /// <summary>Reads a font embedded next to a type (resource "namespace.name"); a ".zip" holds the font file.</summary>
    public static FIGfont FromEmbeddedResource(string name, Type type)
    {
        var resourceName = type.Namespace is { Length: > 0 } ns ? ns + "." + name : name;
        using var stream = type.Assembly.GetManifestResourceStream(resourceName)
            ?? throw new FileNotFoundException($"No embedded font '{resourceName}' in {type.Assembly.GetName().Name}");
        return name.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) ? FromZip(stream) : FromStream(stream);
    }

    /// <summary>Reads a font file.</summary>
    public static FIGfont FromFile(string path)
    {
        using var stream = File.OpenRead(path);
        return path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) ? FromZip(stream) : FromStream(stream);
    }

    private static FIGfont FromZip(Stream stream)
    {
        using var zip = new ZipArchive(stream, ZipArchiveMode.Read);
        var entry = zip.Entries.FirstOrDefault(e => e.Length > 0) ?? throw new InvalidDataException("Empty font archive");
        using var entryStream = entry.Open();
        return FromStream(entryStream);
    }

    /// <summary>Reads a font from FIGfont text.</summary>
    public static FIGfont FromStream(Stream stream)
    {
        using var reader = new StreamReader(stream, Encoding.UTF8);
        var header = reader.ReadLine() ?? throw new InvalidDataException("Empty font");
        if (!header.StartsWith("flf2a", StringComparison.Ordinal) || header.Length < 6)
            throw new InvalidDataException("Not a FIGfont (no flf2a signature)");
        var font = new FIGfont { HardBlank = header[5] };
        var fields = header[6..].Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(f => int.Parse(f, CultureInfo.InvariantCulture)).ToArray();
        if (fields.Length < 5)
            throw new InvalidDataException("Incomplete FIGfont header");
        font.Height = fields[0];
        font.Baseline = fields[1];
        var oldLayout = fields[3];
        var commentLines = fields[4];
        // full_layout (field 7) wins; else old_layout: -1 full width, 0 fitting, 1..63 smushing rules.
        font.Layout = fields.Length > 6 ? fields[6] & 0xff : oldLayout switch
        {
            < 0 => 0,
            0 => 64,
            _ => 128 | (oldLayout & 63)
        };
        for (var i = 0; i < commentLines; i++)
            reader.ReadLine();

        for (var code = 32; code <= 126; code++)
            if (ReadCharacter(reader, font.Height, code) is { } character)
                font._characters[code] = character;
            else
                return font;
        foreach (var code in DeutschCodes)
            if (ReadCharacter(reader, font.Height, code) is { } character)
                font._characters[code] = character;
            else
                return font;
        // Code-tagged characters: a line with the code (decimal, 0x hex or 0 octal), then the rows.
        while (reader.ReadLine() is { } tag)
        {
            var codeText = tag.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            if (codeText == null)
                continue;
            var code = ParseCode(codeText);
            var character = ReadCharacter(reader, font.Height, code ?? -1);
            if (character == null)
                break;
            if (code is >= 0)
                font._characters[code.Value] = character;
        }
        return font;
    }

    private static int? ParseCode(string text)
    {
        var negative = text.StartsWith('-');
        if (negative)
            text = text[1..];
        int value;
        if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            if (!int.TryParse(text[2..], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                return null;
        }
        else if (text.Length > 1 && text.StartsWith('0'))
        {
            try { value = Convert.ToInt32(text, 8); }
            catch (FormatException) { return null; }
        }
        else if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value))
            return null;
        return negative ? -value : value;
    }

    private static FIGcharacter? ReadCharacter(TextReader reader, int height, int code)
    {
        var lines = new string[height];
        for (var row = 0; row < height; row++)
        {
            var line = reader.ReadLine();
            if (line == null)
                return null;
            line = line.TrimEnd('\r', ' ');
            // The last character of the row is its endmark; every endmark at the end is removed.
            if (line.Length > 0)
            {
                var endmark = line[^1];
                line = line.TrimEnd(endmark);
            }
            lines[row] = line;
        }
        return new FIGcharacter(code, lines);
    }
}

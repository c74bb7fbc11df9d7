/*
 * Holds fixed colors as shared static instances, including status colors from OK through Failure.
 */
namespace GalrozaOne.Drawing;

public static class KnownColors
{
    public static readonly RgbColor White = RgbColor.FromRgb(0xff, 0xff, 0xff);
    public static readonly RgbColor Black = RgbColor.FromRgb(0x00, 0x00, 0x00);
    public static readonly RgbColor Gray = RgbColor.FromRgb(0x80, 0x80, 0x80);
    public static readonly RgbColor OK = RgbColor.FromRgb(0x00, 0xC0, 0x00);
    public static readonly RgbColor Warning = RgbColor.FromRgb(0xF8, 0xA0, 0x49);
    public static readonly RgbColor Error = RgbColor.FromRgb(0xED, 0x40, 0x39);
    public static readonly RgbColor Failure = RgbColor.FromRgb(0xC3, 0x19, 0x26);
    /// <summary>
    /// This is the only entry built through FromArgb with four components; the others use FromRgb
    /// with three.
    /// </summary>
    public static readonly RgbColor Transparent = RgbColor.FromArgb(0x00, 0x00, 0x00, 0x00);
}

/*
 * Gives a VT terminal 24-bit color by overriding the base class's color methods to return direct
 * RGB SGR parameters.
 */
using GalrozaOne.Drawing;

namespace GalrozaOne.IO.Terminal.Graphics;

public class VTRgbTerminalGraphics : VTTerminalGraphics
{
    public VTRgbTerminalGraphics(Action<string> write, bool darkMode)
        : base(write, darkMode)
    {
    }

    public override bool FullRgb => true;

    /// <summary>
    /// Returns only the parameter text, without escape prefix or final m; red 255,0,0 gives
    /// 38;2;255;0;0.
    /// </summary>
    protected override string GetForegroundColor(RgbColor foregroundColor) => $"38;2;{foregroundColor.R};{foregroundColor.G};{foregroundColor.B}";

    protected override string GetBackgroundColor(RgbColor backgroundColor) => $"48;2;{backgroundColor.R};{backgroundColor.G};{backgroundColor.B}";
}

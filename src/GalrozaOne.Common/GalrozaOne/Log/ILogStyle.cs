using GalrozaOne.Drawing;

namespace GalrozaOne.Log;

/// <summary>
/// Style (colors)
/// </summary>
public interface ILogStyle
{
    /// <summary>
    /// Background color.
    /// </summary>
    /// <value>The color of the background.</value>
    public RgbColor BackgroundColor => KnownColors.Transparent;

    /// <summary>
    /// Foreground color (text color).
    /// </summary>
    /// <value>The color of the foreground.</value>
    public RgbColor ForegroundColor => KnownColors.Transparent;
}

using GalrozaOne.Drawing;

namespace GalrozaOne.IO.Terminal.Graphics;

/// <summary>
///     Provides basic graphics capabilities
/// </summary>
public interface ITerminalGraphics
{
    /// <summary>
    /// Foreground color can only be white or black.
    /// Gets or sets a value indicating whether the terminal supports full RGB.
    /// </summary>
    /// <value><c>true</c> if full RGB is supported; otherwise, <c>false</c>.</value>
    bool FullRgb { get; }

    /// <summary>
    /// Gets or sets the foreground color.
    /// </summary>
    /// <value>The color of the foreground.</value>
    RgbColor ForegroundColor { get; set; }

    /// <summary>
    /// Gets or sets the background color.
    /// </summary>
    /// <value>The color of the background.</value>
    RgbColor BackgroundColor { get; set; }

    /// <summary>
    ///     Resets this instance, using <see cref="ForegroundColor" /> and <see cref="BackgroundColor" /> as defaults
    /// </summary>
    void Reset();
}

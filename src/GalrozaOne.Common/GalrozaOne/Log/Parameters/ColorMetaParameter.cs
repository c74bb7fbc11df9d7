using GalrozaOne.Drawing;

namespace GalrozaOne.Log.Parameters;

/// <summary>
/// Carries optional colour hints for how a value is written, with null meaning no preference.
/// </summary>
public class ColorMetaParameter : MetaParameter
{
    private readonly RgbColor? foregroundColor;
    private readonly RgbColor? backgroundColor;

    /// <summary>
    /// Initializes a new instance of the <see cref="ColorMetaParameter"/> class.
    /// </summary>
    /// <param name="foregroundColor">Color of the foreground.</param>
    /// <param name="backgroundColor">Color of the background.</param>
    public ColorMetaParameter(RgbColor? foregroundColor = default, RgbColor? backgroundColor = default)
    {
        this.foregroundColor = foregroundColor;
        this.backgroundColor = backgroundColor;
    }

    public RgbColor? ForegroundColor => foregroundColor;

    public RgbColor? BackgroundColor => backgroundColor;
}

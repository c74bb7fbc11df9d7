/*
 * Writes text straight to the process console. The title and the colors are only kept in fields
 * and are never sent to the console. FullRgb is always false, and black and white come from fixed
 * known colors.
 */
using GalrozaOne.IO.Console;
using System;

internal sealed class ConsoleTerminal : ITerminal
{
    private string _title;
    private GalrozaOne.Drawing.RgbColor _foregroundColor;
    private GalrozaOne.Drawing.RgbColor _backgroundColor;

    public string Title { get => _title; set => _title = value; }
    public bool FullRgb => false;

    public GalrozaOne.Drawing.RgbColor GetBlackColor()
    {
        return GalrozaOne.Drawing.KnownColors.Black;
    }

    public GalrozaOne.Drawing.RgbColor GetWhiteColor()
    {
        return GalrozaOne.Drawing.KnownColors.White;
    }

    public GalrozaOne.Drawing.RgbColor ForegroundColor { get => _foregroundColor; set => _foregroundColor = value; }
    public GalrozaOne.Drawing.RgbColor BackgroundColor { get => _backgroundColor; set => _backgroundColor = value; }

    /// <summary>
    /// Nothing in this class raises this event.
    /// </summary>
    public event EventHandler<GalrozaOne.IO.Terminal.TerminalEventArgs> Control;

    public void Write(string text)
    {
        System.Console.Write(text);
    }

    /// <summary>
    /// Accepts any id and has no effect.
    /// </summary>
    public void Attach(Int32 id)
    {
    }
}

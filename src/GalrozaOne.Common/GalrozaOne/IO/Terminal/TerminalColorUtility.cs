using System;
using GalrozaOne.Drawing;

namespace GalrozaOne.IO.Terminal
{
    /// <summary>
    /// Provides color handling for terminal.
    /// </summary>
    public static class TerminalColorUtility
    {
        /// <summary>
        /// The ANSI colors
        /// </summary>
        private static readonly ConsoleColor[] ansiColors =
        {
            ConsoleColor.Black, ConsoleColor.DarkBlue, ConsoleColor.DarkGreen, ConsoleColor.DarkCyan,
            ConsoleColor.DarkRed, ConsoleColor.DarkMagenta, ConsoleColor.DarkYellow, ConsoleColor.Gray,
            ConsoleColor.DarkGray, ConsoleColor.Blue, ConsoleColor.Green, ConsoleColor.Cyan,
            ConsoleColor.Red, ConsoleColor.Magenta, ConsoleColor.Yellow, ConsoleColor.White
        };

        /// <summary>
        /// The rgb black
        /// </summary>
        private static readonly RgbColor rgbBlack = new RgbColor(0, 0, 0);

        /// <summary>
        /// The rgb dark blue
        /// </summary>
        private static readonly RgbColor rgbDarkBlue = new RgbColor(0, 0, 170);

        /// <summary>
        /// The rgb dark green
        /// </summary>
        private static readonly RgbColor rgbDarkGreen = new RgbColor(0, 170, 0);

        /// <summary>
        /// The rgb dark cyan
        /// </summary>
        private static readonly RgbColor rgbDarkCyan = new RgbColor(0, 170, 170);

        /// <summary>
        /// The rgb dark red
        /// </summary>
        private static readonly RgbColor rgbDarkRed = new RgbColor(170, 0, 0);

        /// <summary>
        /// The rgb dark magenta
        /// </summary>
        private static readonly RgbColor rgbDarkMagenta = new RgbColor(170, 0, 170);

        /// <summary>
        /// The rgb dark yellow
        /// </summary>
        private static readonly RgbColor rgbDarkYellow = new RgbColor(170, 170, 0);

        /// <summary>
        /// The rgb gray
        /// </summary>
        private static readonly RgbColor rgbGray = new RgbColor(170, 170, 170);

        /// <summary>
        /// The rgb dark gray
        /// </summary>
        private static readonly RgbColor rgbDarkGray = new RgbColor(85, 85, 85);

        /// <summary>
        /// The rgb blue
        /// </summary>
        private static readonly RgbColor rgbBlue = new RgbColor(85, 85, 255);

        /// <summary>
        /// The rgb green
        /// </summary>
        private static readonly RgbColor rgbGreen = new RgbColor(85, 255, 85);

        /// <summary>
        /// The rgb cyan
        /// </summary>
        private static readonly RgbColor rgbCyan = new RgbColor(85, 255, 255);

        /// <summary>
        /// The rgb red
        /// </summary>
        private static readonly RgbColor rgbRed = new RgbColor(255, 85, 85);

        /// <summary>
        /// The rgb magenta
        /// </summary>
        private static readonly RgbColor rgbMagenta = new RgbColor(255, 85, 255);

        /// <summary>
        /// The rgb yellow
        /// </summary>
        private static readonly RgbColor rgbYellow = new RgbColor(255, 255, 85);

        /// <summary>
        /// The rgb white
        /// </summary>
        private static readonly RgbColor rgbWhite = new RgbColor(255, 255, 255);

        /// <summary>
        /// Converts any <see cref="RgbColor"/> to a <see cref="ConsoleColor"/> (4-bit)
        /// </summary>
        /// <param name="rgb">The RGB.</param>
        /// <returns></returns>
        public static ConsoleColor AnsiToConsoleColor(this RgbColor rgb)
        {
            // A channel above 85 sets its bit (R 4, G 2, B 1), and any channel above 170 adds
            // intensity 8. The index selects from ansiColors, which is ordered to match. For
            // example, (200, 100, 0) gives 4|2|8 = 14, which is Yellow, while (170, 170, 170)
            // gives 7, which is Gray, because 170 is not above 170. A channel above 170 is also
            // above 85, so index 8 (DarkGray) is never produced.
            var ansiColor = 0;
            if (rgb.R > 85) ansiColor |= 4;
            if (rgb.G > 85) ansiColor |= 2;
            if (rgb.B > 85) ansiColor |= 1;
            if (rgb.R > 170 || rgb.G > 170 || rgb.B > 170) ansiColor |= 8;
            return ansiColors[ansiColor];
        }

        /// <summary>
        /// Converts to ANSI color.
        /// </summary>
        /// <param name="hasRed">if set to <c>true</c> [has red].</param>
        /// <param name="hasGreen">if set to <c>true</c> [has green].</param>
        /// <param name="hasBlue">if set to <c>true</c> [has blue].</param>
        /// <param name="hasIntensity">if set to <c>true</c> [has intensity].</param>
        /// <returns></returns>
        public static RgbColor ToAnsiColor(bool hasRed, bool hasGreen, bool hasBlue, bool hasIntensity)
        {
            // The flags follow the same bits as ansiColors (red 4, green 2, blue 1, intensity 8).
            // Intensity alone gives DarkGray, and all three colors without intensity give Gray.
            // Every else binds to the nearest if, whatever the indentation shows.
            if (!hasRed)
                if (!hasGreen)
                    if (!hasBlue)
                        if (!hasIntensity)
                            return rgbBlack;
                        else
                            return rgbDarkGray;
                    else
                        if (!hasIntensity)
                            return rgbDarkBlue;
                        else
                            return rgbBlue;
                else
                    if (!hasBlue)
                    if (!hasIntensity)
                        return rgbDarkGreen;
                    else
                        return rgbGreen;
                else
                    if (!hasIntensity)
                    return rgbDarkCyan;
                else
                    return rgbCyan;
            else
                if (!hasGreen)
            {
                // Red without green: blue chooses magenta over red, and intensity chooses the
                // bright variant.
                if (!hasBlue)
                    if (!hasIntensity)
                        return rgbDarkRed;
                    else
                        return rgbRed;
                else
                    if (!hasIntensity)
                    return rgbDarkMagenta;
                else
                    return rgbMagenta;
            }
            else
                    if (!hasBlue)
                if (!hasIntensity)
                    return rgbDarkYellow;
                else
                    return rgbYellow;
            else
                if (!hasIntensity)
                return rgbGray;
            else
                return rgbWhite;
        }

        /// <summary>
        /// Converts <see cref="ConsoleColor"/> to ANSI (24-bit).
        /// </summary>
        /// <param name="consoleColor">Color of the console.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentOutOfRangeException">consoleColor</exception>
        public static RgbColor? ToAnsiColor(this ConsoleColor consoleColor)
        {
            // (ConsoleColor)(-1) is not a defined member. It maps to null so callers can supply
            // their own default, as the VTTerminalGraphics constructor does.
            switch (consoleColor)
            {
                case (ConsoleColor)(-1):
                    return null;
                // Dark colors use channel levels 0 and 170, bright ones 85 and 255; for example
                // Blue is (85, 85, 255) and DarkBlue is (0, 0, 170).
                case ConsoleColor.Black:
                    return rgbBlack;
                case ConsoleColor.DarkBlue:
                    return rgbDarkBlue;
                case ConsoleColor.DarkGreen:
                    return rgbDarkGreen;
                case ConsoleColor.DarkCyan:
                    return rgbDarkCyan;
                case ConsoleColor.DarkRed:
                    return rgbDarkRed;
                case ConsoleColor.DarkMagenta:
                    return rgbDarkMagenta;
                case ConsoleColor.DarkYellow:
                    return rgbDarkYellow;
                case ConsoleColor.Gray:
                    return rgbGray;
                case ConsoleColor.DarkGray:
                    return rgbDarkGray;
                case ConsoleColor.Blue:
                    return rgbBlue;
                case ConsoleColor.Green:
                    return rgbGreen;
                case ConsoleColor.Cyan:
                    return rgbCyan;
                case ConsoleColor.Red:
                    return rgbRed;
                case ConsoleColor.Magenta:
                    return rgbMagenta;
                case ConsoleColor.Yellow:
                    return rgbYellow;
                case ConsoleColor.White:
                    return rgbWhite;
                default:
                    // Any other value outside the enum throws.
                    throw new ArgumentOutOfRangeException(nameof(consoleColor), consoleColor, null);
            }
        }

        /// <summary>
        /// Toggles the highlight of ConsoleColor.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentOutOfRangeException">color</exception>
        public static ConsoleColor ToggleHighlight(this ConsoleColor color)
        {
            // Flips intensity in both directions, so applying it twice returns the input. For
            // example, Black and DarkGray swap, and Gray and White swap.
            switch (color)
            {
                case ConsoleColor.Black:
                    return ConsoleColor.DarkGray;
                case ConsoleColor.DarkBlue:
                    return ConsoleColor.Blue;
                case ConsoleColor.DarkGreen:
                    return ConsoleColor.Green;
                case ConsoleColor.DarkCyan:
                    return ConsoleColor.Cyan;
                case ConsoleColor.DarkRed:
                    return ConsoleColor.Red;
                case ConsoleColor.DarkMagenta:
                    return ConsoleColor.Magenta;
                case ConsoleColor.DarkYellow:
                    return ConsoleColor.Yellow;
                case ConsoleColor.Gray:
                    return ConsoleColor.White;
                case ConsoleColor.DarkGray:
                    return ConsoleColor.Black;
                case ConsoleColor.Blue:
                    return ConsoleColor.DarkBlue;
                case ConsoleColor.Green:
                    return ConsoleColor.DarkGreen;
                case ConsoleColor.Cyan:
                    return ConsoleColor.DarkCyan;
                case ConsoleColor.Red:
                    return ConsoleColor.DarkRed;
                case ConsoleColor.Magenta:
                    return ConsoleColor.DarkMagenta;
                case ConsoleColor.Yellow:
                    return ConsoleColor.DarkYellow;
                case ConsoleColor.White:
                    return ConsoleColor.Gray;
                default:
                    // (ConsoleColor)(-1) and other undefined values throw here; no null-like
                    // result exists for this method.
                    throw new ArgumentOutOfRangeException(nameof(color));
            }
        }
    }
}

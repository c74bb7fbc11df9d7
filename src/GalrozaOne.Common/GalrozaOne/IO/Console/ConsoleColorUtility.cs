/*
 * Converts between the sixteen ConsoleColor values and RgbColor values on the classic console
 * palette, where a dark color sets each of its channels to 0x80 and a bright one to 0xff.
 * ToAnsiColor maps either a ConsoleColor or a set of red, green, blue and intensity flags to one
 * of the shared read-only palette fields. AnsiToConsoleColor goes the other way: it thresholds
 * each channel and looks the result up in a table ordered by ANSI color number. ToggleHighlight
 * swaps each color with its dark or bright partner. Every member is static, and the only state is
 * the read-only palette and table.
 */
using System;
using GalrozaOne.Drawing;

namespace GalrozaOne.IO.Console
{
    // http://en.wikipedia.org/wiki/ANSI_escape_code#Colors
    // http://ascii-table.com/ansi-escape-sequences.php
    // http://colormine.org/

    /// <summary>
    /// Console color extensions methods
    /// </summary>
    public static class ConsoleColorUtility
    {
        /// <summary>
        /// Console to ANSI colors table
        /// </summary>
        private static readonly ConsoleColor[] _ansiToConsoleColor = new[]
        {
            // manual for the first three
            ConsoleColor.Black, ConsoleColor.DarkRed, ConsoleColor.DarkGreen, // 0,4,2
            // .NET says Cyan/Blue are inverted (!)
            ConsoleColor.DarkYellow, ConsoleColor.DarkBlue, ConsoleColor.DarkMagenta, // 6,1,5
            ConsoleColor.DarkCyan, ConsoleColor.Gray, ConsoleColor.DarkGray, // 3,7,8
            ConsoleColor.Red, ConsoleColor.Green, ConsoleColor.Yellow, // 9,10,11
            ConsoleColor.Blue, ConsoleColor.Magenta, ConsoleColor.Cyan,  // 12,13,14
            ConsoleColor.White // 15
        };

        // blacks
        private static readonly RgbColor ConsoleBlack = RgbColor.FromRgb(0x00, 0x00, 0x00);
        /// <summary>
        /// Each dark color sets its present channels to 0x80. Gray is 0xc0 on all three channels,
        /// while DarkGray uses 0x80 on all three, the same level a dark color uses.
        /// </summary>
        private static readonly RgbColor ConsoleDarkBlue = RgbColor.FromRgb(0x00, 0x00, 0x80);
        private static readonly RgbColor ConsoleDarkGreen = RgbColor.FromRgb(0x00, 0x80, 0x00);
        private static readonly RgbColor ConsoleDarkCyan = RgbColor.FromRgb(0x00, 0x80, 0x80);
        private static readonly RgbColor ConsoleDarkRed = RgbColor.FromRgb(0x80, 0x00, 0x00);
        private static readonly RgbColor ConsoleDarkMagenta = RgbColor.FromRgb(0x80, 0x00, 0x80);
        private static readonly RgbColor ConsoleDarkYellow = RgbColor.FromRgb(0x80, 0x80, 0x00);
        private static readonly RgbColor ConsoleGray = RgbColor.FromRgb(0xc0, 0xc0, 0xc0);
        private static readonly RgbColor ConsoleDarkGray = RgbColor.FromRgb(0x80, 0x80, 0x80);
        // whites
        private static readonly RgbColor ConsoleBlue = RgbColor.FromRgb(0x00, 0x00, 0xff);
        /// <summary>
        /// Each bright color sets its present channels to 0xff; these are the values returned for
        /// the intensity variants.
        /// </summary>
        private static readonly RgbColor ConsoleGreen = RgbColor.FromRgb(0x00, 0xff, 0x00);
        private static readonly RgbColor ConsoleCyan = RgbColor.FromRgb(0x00, 0xff, 0xff);
        private static readonly RgbColor ConsoleRed = RgbColor.FromRgb(0xff, 0x00, 0x00);
        private static readonly RgbColor ConsoleMagenta = RgbColor.FromRgb(0xff, 0x00, 0xff);
        private static readonly RgbColor ConsoleYellow = RgbColor.FromRgb(0xff, 0xff, 0x00);
        private static readonly RgbColor ConsoleWhite = RgbColor.FromRgb(0xff, 0xff, 0xff);

        /// <summary>
        /// Converts the console color to ANSI color (otherwise known as RGB color)
        /// </summary>
        /// <param name="consoleColor">Color of the console.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentOutOfRangeException">consoleColor</exception>
        public static RgbColor? ToAnsiColor(this ConsoleColor consoleColor)
        {
            // Each of the sixteen named ConsoleColor values maps to one shared palette field, so
            // repeated calls return equal values.
            switch (consoleColor)
            {
                // The value -1 is not a named ConsoleColor member. It returns null instead of
                // throwing, so callers must handle a missing color. Any other unnamed value
                // reaches the default branch and throws.
                case (ConsoleColor)(-1):
                    return null;
                case ConsoleColor.Black:
                    return ConsoleBlack;
                case ConsoleColor.DarkBlue:
                    return ConsoleDarkBlue;
                case ConsoleColor.DarkGreen:
                    return ConsoleDarkGreen;
                case ConsoleColor.DarkCyan:
                    return ConsoleDarkCyan;
                case ConsoleColor.DarkRed:
                    return ConsoleDarkRed;
                case ConsoleColor.DarkMagenta:
                    return ConsoleDarkMagenta;
                case ConsoleColor.DarkYellow:
                    return ConsoleDarkYellow;
                case ConsoleColor.Gray:
                    return ConsoleGray;
                case ConsoleColor.DarkGray:
                    return ConsoleDarkGray;
                case ConsoleColor.Blue:
                    return ConsoleBlue;
                case ConsoleColor.Green:
                    return ConsoleGreen;
                case ConsoleColor.Cyan:
                    return ConsoleCyan;
                case ConsoleColor.Red:
                    return ConsoleRed;
                case ConsoleColor.Magenta:
                    return ConsoleMagenta;
                case ConsoleColor.Yellow:
                    return ConsoleYellow;
                case ConsoleColor.White:
                    return ConsoleWhite;
                default:
                    throw new ArgumentOutOfRangeException(nameof(consoleColor), consoleColor, null);
            }
        }

        /// <summary>
        /// The thresholds 85 and 170 split each 0–255 channel into thirds. A channel counts as
        /// present above 85, and the color counts as bright if any channel is above 170. The
        /// resulting index is always within 0 to 15, the length of the lookup table.
        /// </summary>
        public static ConsoleColor AnsiToConsoleColor(this RgbColor rgb)
        {
            int index = 0;
            // Red sets bit 1, green bit 2 and blue bit 4, so the index follows ANSI ordering
            // (red-green-blue), not ConsoleColor's own ordering; the lookup table translates
            // between them.
            if (rgb.R > 85) index |= 1;
            if (rgb.G > 85) index |= 2;
            if (rgb.B > 85) index |= 4;
            // Any channel above 170 selects the bright half of the table. For example (200, 0, 0)
            // gives index 1 + 8 = 9, and (100, 100, 100) gives 7 with no intensity.
            if (rgb.R > 170 || rgb.G > 170 || rgb.B > 170) index += 8;
            // For example, (0x00, 0x80, 0x80) gives 2 + 4 = 6 with no intensity, and table entry 6
            // is DarkCyan.
            return _ansiToConsoleColor[index];
        }

        /// <summary>
        /// Each of the sixteen flag combinations selects exactly one palette field. The checks are
        /// mutually exclusive, so their order does not matter, and the fall-through with all four
        /// flags set returns White. For example, red and blue without intensity give DarkMagenta
        /// (0x80, 0x00, 0x80), and with intensity they give Magenta (0xff, 0x00, 0xff). Intensity
        /// alone gives DarkGray.
        /// </summary>
        public static RgbColor ToAnsiColor(bool hasRed, bool hasGreen, bool hasBlue, bool hasIntensity)
        {
            if (!hasRed && !hasGreen && !hasBlue && !hasIntensity) return ConsoleBlack;
            if (!hasRed && !hasGreen && !hasBlue && hasIntensity) return ConsoleDarkGray;
            if (hasRed && !hasGreen && !hasBlue && !hasIntensity) return ConsoleDarkRed;
            if (hasRed && !hasGreen && !hasBlue && hasIntensity) return ConsoleRed;
            if (!hasRed && hasGreen && !hasBlue && !hasIntensity) return ConsoleDarkGreen;
            if (!hasRed && hasGreen && !hasBlue && hasIntensity) return ConsoleGreen;
            if (hasRed && hasGreen && !hasBlue && !hasIntensity) return ConsoleDarkYellow;
            if (hasRed && hasGreen && !hasBlue && hasIntensity) return ConsoleYellow;
            if (!hasRed && !hasGreen && hasBlue && !hasIntensity) return ConsoleDarkBlue;
            if (!hasRed && !hasGreen && hasBlue && hasIntensity) return ConsoleBlue;
            if (hasRed && !hasGreen && hasBlue && !hasIntensity) return ConsoleDarkMagenta;
            if (hasRed && !hasGreen && hasBlue && hasIntensity) return ConsoleMagenta;
            if (!hasRed && hasGreen && hasBlue && !hasIntensity) return ConsoleDarkCyan;
            if (!hasRed && hasGreen && hasBlue && hasIntensity) return ConsoleCyan;
            if (hasRed && hasGreen && hasBlue && !hasIntensity) return ConsoleGray;
            return ConsoleWhite;
        }

        /// <summary>
        /// Toggle a color of its "highlight" state. White becomes Gray, etc.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns>the "opposite" of this "state of mind"</returns>
        public static ConsoleColor ToggleHighlight(this ConsoleColor color)
        {
            // Each color maps to its dark or bright partner, and the pairs are symmetric, so
            // calling this twice returns the original color. Black pairs with DarkGray, and Gray
            // pairs with White.
            switch (color)
            {
                case ConsoleColor.Black: return ConsoleColor.DarkGray;
                case ConsoleColor.DarkBlue: return ConsoleColor.Blue;
                case ConsoleColor.DarkGreen: return ConsoleColor.Green;
                case ConsoleColor.DarkCyan: return ConsoleColor.Cyan;
                case ConsoleColor.DarkRed: return ConsoleColor.Red;
                case ConsoleColor.DarkMagenta: return ConsoleColor.Magenta;
                case ConsoleColor.DarkYellow: return ConsoleColor.Yellow;
                case ConsoleColor.Gray: return ConsoleColor.White;
                case ConsoleColor.DarkGray: return ConsoleColor.Black;
                case ConsoleColor.Blue: return ConsoleColor.DarkBlue;
                case ConsoleColor.Green: return ConsoleColor.DarkGreen;
                case ConsoleColor.Cyan: return ConsoleColor.DarkCyan;
                case ConsoleColor.Red: return ConsoleColor.DarkRed;
                case ConsoleColor.Magenta: return ConsoleColor.DarkMagenta;
                case ConsoleColor.Yellow: return ConsoleColor.DarkYellow;
                case ConsoleColor.White: return ConsoleColor.Gray;
                // Unnamed values throw here, including the -1 that ToAnsiColor accepts.
                default: throw new ArgumentOutOfRangeException(nameof(color));
            }
        }
    }
}

using System;
using GalrozaOne.Drawing;
using GalrozaOne.IO.Console;

namespace GalrozaOne.IO.Terminal.Graphics
{
    /// <summary>
    /// Virtual Terminal based graphics wrapper.
    /// </summary>
    /// <seealso cref="GalrozaOne.IO.Console.ITerminalGraphics" />
    public abstract class VTTerminalGraphics : ITerminalGraphics
    {
        /// <summary>
        /// The write
        /// </summary>
        private readonly Action<string> write;

        /// <summary>
        /// The default foreground color RGB
        /// </summary>
        private readonly RgbColor defaultForegroundColor;

        /// <summary>
        /// The default background color RGB
        /// </summary>
        private readonly RgbColor defaultBackgroundColor;
        /// <summary>
        /// The foreground color
        /// </summary>
        private RgbColor foregroundColor;

        /// <summary>
        /// The background color
        /// </summary>
        private RgbColor backgroundColor;

        /// <summary>
        /// Gets a value indicating whether [full RGB foreground color].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [support full color]; otherwise, <c>false</c>.
        /// </value>
        public abstract bool FullRgb { get; }

        /// <summary>
        /// Gets the foreground color.
        /// </summary>
        /// <param name="foregroundColor">Color of the foreground.</param>
        /// <returns></returns>
        protected abstract string GetForegroundColor(RgbColor foregroundColor);

        /// <summary>
        /// Gets the background color.
        /// </summary>
        /// <param name="backgroundColor">Color of the background.</param>
        /// <returns></returns>
        protected abstract string GetBackgroundColor(RgbColor backgroundColor);

        /// <summary>
        /// Initializes a new instance of the <see cref="VTTerminalGraphics"/> class.
        /// </summary>
        /// <param name="write">The write.</param>
        /// <param name="darkMode">if set to <c>true</c>, use <see cref="ConsoleColor.White"/> for colors when <see cref="System.Console"/> calls for <see cref="ConsoleColor.Black"/>, and vice-versa.</param>
        protected VTTerminalGraphics(Action<string> write, bool darkMode)
        {
            var defaultForegroundColor = darkMode ? KnownColors.White : KnownColors.Black;
            var defaultBackgroundColor = darkMode ? KnownColors.Black : KnownColors.White;
            // Reading the console color may throw, and ToAnsiColor gives null for
            // (ConsoleColor)(-1); both cases fall back to the mode default chosen above.
            try { this.defaultForegroundColor = System.Console.ForegroundColor.ToAnsiColor() ?? defaultForegroundColor; } catch { this.defaultForegroundColor = defaultForegroundColor; }
            try { this.defaultBackgroundColor = System.Console.BackgroundColor.ToAnsiColor() ?? defaultBackgroundColor; } catch { this.defaultBackgroundColor = defaultBackgroundColor; }
            // if bg is too bright, invert it, or too dark if dark mode
            if (!darkMode && this.defaultBackgroundColor.Brightness < this.defaultForegroundColor.Brightness ||
                darkMode && this.defaultBackgroundColor.Brightness > this.defaultForegroundColor.Brightness)
            {
                // Both defaults are reset together so they stay a matching pair. For example, in
                // light mode a console reporting White text on a Black background has a background
                // darker than its text, so the pair becomes Black on White.
                this.defaultForegroundColor = defaultForegroundColor;
                this.defaultBackgroundColor = defaultBackgroundColor;
            }
            // Nothing is written here, so the current colors equal the defaults until a setter
            // runs.
            this.write = write;
            this.backgroundColor = this.defaultBackgroundColor;
            this.foregroundColor = this.defaultForegroundColor;
        }

        /// <summary>
        /// Current foreground color
        /// </summary>
        /// <value>
        /// The foreground color.
        /// </value>
        public RgbColor ForegroundColor
        {
            get => foregroundColor;
            set
            {
                // The field is stored before the sequence is written, so the getter returns the
                // requested color even if the write delegate throws.
                foregroundColor = value;
                SetForeground(foregroundColor);
            }
        }

        /// <summary>
        /// Current background color
        /// </summary>
        /// <value>
        /// The background color.
        /// </value>
        public RgbColor BackgroundColor
        {
            get => backgroundColor;
            set
            {
                backgroundColor = value;
                SetBackground(backgroundColor);
            }
        }

        /// <summary>
        /// Sets the specified foreground color.
        /// </summary>
        /// <param name="color">The color.</param>
        private void SetForeground(RgbColor color)
        {
            // A color equal to the default sends SGR 39 (terminal default foreground) instead of
            // an explicit color, so the terminal keeps its own default rendering.
            if (color == defaultForegroundColor)
            {
                SetDefaultForeground();
                return;
            }
            Set(GetForegroundColor(color));
        }

        /// <summary>
        /// Sets the default foreground color.
        /// </summary>
        private void SetDefaultForeground()
        {
            Set("39");
        }

        /// <summary>
        /// Sets the specified background color.
        /// </summary>
        /// <param name="color">The color.</param>
        private void SetBackground(RgbColor color)
        {
            // A color equal to the default sends SGR 49 (terminal default background) instead of
            // an explicit color.
            if (color == defaultBackgroundColor)
            {
                SetDefaultBackground();
                return;
            }
            Set(GetBackgroundColor(color));
        }

        /// <summary>
        /// Sets the default background color.
        /// </summary>
        private void SetDefaultBackground()
        {
            Set("49");
        }

        /// <summary>
        /// Writes the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        private void Write(string s) => write(s);

        /// <summary>
        /// Sets the specified graphics mode.
        /// </summary>
        /// <param name="graphicsMode">The graphics mode.</param>
        private void Set(string graphicsMode)
        {
            Write("\u001B[" + graphicsMode + "m");
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public virtual void Reset()
        {
            // SGR 0 resets every attribute on the terminal; the stored foreground and background
            // fields are left unchanged.
            Set("0");
        }
    }
}

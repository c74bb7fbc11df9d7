using System;
using GalrozaOne.Drawing;

namespace GalrozaOne.IO.Console
{
    /// <summary>
    /// Console interface, with a bit more extended possibilities
    /// </summary>
    /// <remarks>
    /// Basically, this full console implementation, rather than use .Net Console implementation
    /// works directly with the console. The reason is huge slowness o platform Console.
    /// </remarks>
    [Information.Platform.PlatformImplementation]
    public interface IConsole
    {
        /// <summary>
        /// Gets or sets the title of the console
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Get value indicationg if console supports full RGB color, otherwise it's limited to standard ANSI colors.
        /// </summary>
        /// <value>
        ///   <c>true</c> if supports full RGB; otherwise, <c>false</c>.
        /// </value>
        bool FullRgb { get; }

        /// <summary>
        /// Occurs when console control event are captured.
        /// </summary>
        event EventHandler<ConsoleEventArgs> Control;

        /// <summary>
        /// Gets the console color that Write will use when it's invoked.
        /// </summary>
        RgbColor DefaultForegroundColor { get; }

        /// <summary>
        /// Gets the background color that Write will use when it's invoked.
        /// </summary>
        RgbColor DefaultBackgroundColor { get; }

        /// <summary>
        /// Gets or sets the foreground color of the next console Write output.
        /// </summary>
        RgbColor ForegroundColor { get; set; }

        /// <summary>
        /// Gets or sets the background color of the next console Write output.
        /// </summary>
        RgbColor BackgroundColor { get; set; }

        /// <summary>
        /// Writes the text to console. Console attributes are reset at the end of output.
        /// </summary>
        /// <param name="text">The text.</param>
        void Write(string text);

        /// <summary>
        /// Writes the text to console, highlighting the parameters of a <see cref="Log.ILog9Writer"/> format string.
        /// </summary>
        /// <param name="format">text</param>
        /// <param name="parameters">Parameters are highlighted only if inside {} brackets.</param>
        void Write(string format, params object[] parameters);

        /// <summary>
        /// Writes the text to console, with highlighted parameters. Console attributes are reset at the end of output.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="parameters">The parameters.</param>
        void WriteHighlightParameters(string format, params object[] parameters);

        /// <summary>
        /// Attaches this console to another PID.
        /// </summary>
        void Attach(int pid);

        /// <summary>
        /// Gets the cursor position.
        /// </summary>
        /// <returns></returns>
        int[] GetCursorPosition();

        /// <summary>
        /// Sets the cursor position.
        /// </summary>
        /// <param name="xy"></param>
        void SetCursorPosition(int[] xy);

        /// <summary>
        /// Hides the details of the console if applicable (Windows).
        /// </summary>
        public void Hide() { }
    }
}

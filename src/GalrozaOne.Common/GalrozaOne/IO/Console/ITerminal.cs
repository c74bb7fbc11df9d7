using GalrozaOne.Drawing;
using GalrozaOne.IO.Terminal;
using GalrozaOne.Information.Platform;

namespace GalrozaOne.IO.Console
{
    /// <summary>
    /// An implementation of this interface is supplied per platform.
    /// </summary>
    [PlatformImplementation]
    public interface ITerminal
    {
        /// <summary>
        /// Gets or sets the title of terminal
        /// </summary>
        string Title { get; set; }

        bool FullRgb { get; }

        event EventHandler<TerminalEventArgs> Control;

        RgbColor ForegroundColor { get; set; }
        RgbColor BackgroundColor { get; set; }

        /// <summary>
        /// Writes the specified text.
        /// The text shall be consistent, in particular, have proper CR/LF support
        /// </summary>
        /// <param name="text">The text.</param>
        void Write(string text);

        void Attach(int pid);

        /// <summary>
        /// Default implementation does nothing, so platforms without hiding need not implement it.
        /// </summary>
        void Hide()
        {
        }
    }
}

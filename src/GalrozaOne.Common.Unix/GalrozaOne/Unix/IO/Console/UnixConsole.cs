/*
 * Writes text, colors and the window title to a Unix terminal as ANSI escape sequences, and sends
 * those sequences only when standard output is not redirected. The colors and the title are kept
 * in fields, so the getters return the last value set even when nothing was written. A color
 * becomes a 24-bit sequence when COLORTERM announces true color, otherwise the nearest of sixteen
 * table colors. Ctrl+C and Ctrl+Break are passed on through the Control event, whose handlers
 * decide whether the process goes on.
 */
using GalrozaOne.Drawing;
using GalrozaOne.IO.Console;
using JetBrains.Annotations;

namespace GalrozaOne.Unix.IO.Console;

/// <summary>
/// Console of Unix terminals: colors and title through ANSI escape sequences, written only when the
/// output is a terminal; plain text otherwise.
/// </summary>
[UsedImplicitly]
public sealed class UnixConsole : IConsole
{
    /// <summary>
    /// The position in this table is the ANSI color offset: 0-7 are the normal colors and 8-15 the
    /// bright ones, so the order must not change.
    /// </summary>
    private static readonly RgbColor[] AnsiColors =
    [
        RgbColor.From24(0x000000), RgbColor.From24(0x800000), RgbColor.From24(0x008000), RgbColor.From24(0x808000),
        RgbColor.From24(0x000080), RgbColor.From24(0x800080), RgbColor.From24(0x008080), RgbColor.From24(0xC0C0C0),
        RgbColor.From24(0x808080), RgbColor.From24(0xFF0000), RgbColor.From24(0x00FF00), RgbColor.From24(0xFFFF00),
        RgbColor.From24(0x0000FF), RgbColor.From24(0xFF00FF), RgbColor.From24(0x00FFFF), RgbColor.From24(0xFFFFFF),
    ];

    /// <summary>
    /// Read once, when the console is built; a redirection made later is not seen.
    /// </summary>
    private readonly bool _isTerminal = !System.Console.IsOutputRedirected;
    private string _title = "";
    private RgbColor _foregroundColor;
    private RgbColor _backgroundColor;

    public UnixConsole()
    {
        _foregroundColor = DefaultForegroundColor;
        _backgroundColor = DefaultBackgroundColor;
        System.Console.CancelKeyPress += OnCancelKeyPress;
    }

    public event EventHandler<ConsoleEventArgs>? Control;

    public string Title
    {
        get => _title;
        set
        {
            // Null becomes empty, so the getter never returns null.
            _title = value ?? "";
            if (_isTerminal)
                System.Console.Write($"\u001b]0;{_title}\u0007");
        }
    }

    /// <summary>
    /// Terminals that announce 24-bit colors in COLORTERM.
    /// </summary>
    public bool FullRgb => Environment.GetEnvironmentVariable("COLORTERM") is "truecolor" or "24bit";

    public RgbColor DefaultForegroundColor => AnsiColors[7];

    public RgbColor DefaultBackgroundColor => AnsiColors[0];

    public RgbColor ForegroundColor
    {
        get => _foregroundColor;
        set
        {
            _foregroundColor = value;
            if (_isTerminal)
                System.Console.Write(GetColorSequence(value, 38, 30));
        }
    }

    public RgbColor BackgroundColor
    {
        get => _backgroundColor;
        set
        {
            _backgroundColor = value;
            if (_isTerminal)
                System.Console.Write(GetColorSequence(value, 48, 40));
        }
    }

    private string GetColorSequence(RgbColor color, int fullRgbCode, int ansiCode)
    {
        if (FullRgb)
            return $"\u001b[{fullRgbCode};2;{color.R};{color.G};{color.B}m";
        // Picks the table color at the smallest squared RGB distance, the first one on a tie; for
        // example 0xFF0000 matches index 9 exactly, giving 30 + 60 + 9 - 8 = 91, so the foreground
        // sequence is ESC[91m.
        var index = Enumerable.Range(0, AnsiColors.Length).MinBy(i => Distance(AnsiColors[i], color));
        // the bright colors are 90-97 (foreground) and 100-107 (background)
        return index < 8 ? $"\u001b[{ansiCode + index}m" : $"\u001b[{ansiCode + 60 + index - 8}m";
    }

    private static int Distance(RgbColor a, RgbColor b)
        => (a.R - b.R) * (a.R - b.R) + (a.G - b.G) * (a.G - b.G) + (a.B - b.B) * (a.B - b.B);

    public void Write(string text) => System.Console.Write(text);

    public void Write(string format, params object[] parameters) => System.Console.Write(format, parameters);

    /// <summary>
    /// Writes the format with its parameters in bold.
    /// </summary>
    public void WriteHighlightParameters(string format, params object[] parameters)
    {
        if (!_isTerminal)
        {
            Write(format, parameters);
            return;
        }
        // SGR 22 ends bold without resetting the colors that were set before.
        var highlighted = parameters.Select(p => (object)$"\u001b[1m{p}\u001b[22m").ToArray();
        System.Console.Write(format, highlighted);
    }

    /// <summary>
    /// A Unix process writes to the terminal it was given; there is nothing to attach to.
    /// </summary>
    public void Attach(int pid)
    {
    }

    public int[] GetCursorPosition()
    {
        var (left, top) = System.Console.GetCursorPosition();
        // Column first, then row, the order SetCursorPosition reads back.
        return [left, top];
    }

    public void SetCursorPosition(int[] xy) => System.Console.SetCursorPosition(xy[0], xy[1]);

    private void OnCancelKeyPress(object? sender, ConsoleCancelEventArgs e)
    {
        var args = new ConsoleEventArgs { Type = e.SpecialKey == ConsoleSpecialKey.ControlBreak ? ConsoleEventType.ControlBreak : ConsoleEventType.ControlC };
        Control?.Invoke(this, args);
        // A handler that sets IgnoreEvent cancels the key press, and the process keeps running.
        e.Cancel = args.IgnoreEvent;
    }
}

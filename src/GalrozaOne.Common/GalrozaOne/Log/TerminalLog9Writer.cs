/*
 * Filters log entries against a minimum level that the constructor picks from the environment,
 * then writes each remaining entry as one colored line on a terminal that is created on first use.
 * Write turns each entry into text and, when the event has an ID, prefixes a padded ID, short name
 * and group ID. It wraps the values in U+FEFF marks. WriteLine holds the terminal lock for the
 * whole line and prints a level badge for errors, failures and warnings. It then either expands a
 * stored format string with colors for each parameter, or splits the text on the U+FEFF marks,
 * alternating normal and highlighted colors. It restores the terminal's previous colors at the
 * end.
 */
using GalrozaOne.Dimensional;
using GalrozaOne.Drawing;
using GalrozaOne.IO.Console;
using GalrozaOne.Log.Parameters;
using GalrozaOne.Net.Utility;
using GalrozaOne.SystemService;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using static GalrozaOne.Dimensional.Values;
using static GalrozaOne.Information.Platform.PlatformProvider;

namespace GalrozaOne.Log;

// Log9
/// <summary>
/// Terminal log writer.
/// </summary>
/// <seealso cref="ILog9Writer" />
public class TerminalLog9Writer : ILog9Writer
{
    /// <summary>
    /// Backing field for MinimumLevel; Write skips any entry whose level compares below it.
    /// </summary>
    private Log9Level minimumLevel;

    /// <summary>
    /// Null until the Terminal property first creates it.
    /// </summary>
    private ITerminal terminal;

    /// <summary>
    /// Read once in the constructor and given to the terminal as its Title when the terminal is
    /// created.
    /// </summary>
    private readonly string title;


    /// <summary>
    /// Initializes a new instance of the <see cref="TerminalLog9Writer"/> class.
    /// </summary>
    public TerminalLog9Writer()
    {
        // title is set here (not Terminal property)
        title = AssemblyUtility.GetEntryAssemblyTitle();
        // Sets the starting level; a later assignment to MinimumLevel replaces it.
        ApplyEnvironment();
    }

    /// <summary>
    /// Gets or sets the minimum level.
    /// </summary>
    /// <value>
    /// The minimum level.
    /// </value>
    public Log9Level MinimumLevel
    {
        get => minimumLevel;
        set { minimumLevel = value; }
    }

    /// <summary>
    /// Guards both the lazy creation of the terminal and each whole line in WriteLine, so
    /// concurrent lines can't interleave their text or colors.
    /// </summary>
    private readonly object terminalSyncRoot = new object();

    /// <summary>
    /// Gets the terminal.
    /// </summary>
    /// <value>
    /// The terminal.
    /// </value>
    protected virtual ITerminal Terminal
    {
        // Double-checked lazy creation: the unlocked read is the fast path once a terminal exists,
        // and the second check inside the lock stops two threads from each creating one. C# locks
        // are reentrant, so WriteLine can read this property while it already holds the same lock.
        get
        {
            // first, no lock test
            var terminal = this.terminal;
            if (terminal != null) return terminal;
            lock (terminalSyncRoot)
            {
                if (this.terminal != null) return this.terminal;
                this.terminal = GetImplementation<ITerminal>();
                this.terminal.Title = title;
                return this.terminal;
            }
        }
    }

    /// <summary>
    /// Any non-empty value of LOG9DEBUG turns debug logging on.
    /// </summary>
    private bool isDebug()
        => !(Environment.GetEnvironmentVariable("LOG9DEBUG").IsNullOrEmpty());

    /// <summary>
    /// Order of precedence: LOG9DEBUG gives Debug, otherwise running as a service gives Warning,
    /// otherwise Default.
    /// </summary>
    private void ApplyEnvironment()
    {
        if (isDebug())
        {
            MinimumLevel = Log9Level.Debug;
            return;
        }

        if (ServiceRunner.Instance.IsService)
        {
            MinimumLevel = Log9Level.Warning;
            return;
        }

        MinimumLevel = Log9Level.Default;
    }


    /// <inheritdoc />
    public virtual void Dispose()
    {
        // Uses the field rather than the Terminal property, so disposing never creates a terminal.
        terminal.TryDispose();
    }

    /// <summary>
    /// Writes the specified entries.
    /// </summary>
    /// <param name="entries">The entries.</param>
    public void Write(IEnumerable<Log9Entry> entries)
    {
        foreach (var entry in entries)
        {
            // The level filter runs before any text is built for the entry.
            if (entry.Level < MinimumLevel) continue;
            // The parts from ToLiteral3 for each value are joined with "=", and the values with ",
            // ".
            var text = string.Join(", ", entry.Values.Select(kvp => string.Join("=", kvp.ToLiteral3())));
            // An event with no ID elements, or whose first element is the default value, is
            // written as the bare value text, and any exception from that write is swallowed;
            // entries with an ID take the path below without that guard.
            if (entry.Event.ID.FirstOrDefault() == default)
            {
                try
                {
                    WriteLine(text, entry);
                }
                catch
                {
                    // ignored
                }

                continue;
            }

            // ID parts are joined with dots and padded to 10 columns, e.g. {3, 12} gives "3.12"
            // plus six spaces; longer IDs are not cut.
            var id = string.Join(".", entry.Event.ID).PadRight(10);
            // The name is limited to 50 characters, and the quotes and parentheses add four, so
            // padding to 54 keeps the next columns aligned.
            var shortFriendlyName = ("(\"" + entry.Event.GetShortFriendlyName(50) + "\")").PadRight(54);
            var groupID = entry.Group?.ID ?? "";
            // WriteLine9 splits on the two U+FEFF marks into three segments, so only the middle
            // one, the values, gets the highlight colors.
            WriteLine($"{id} {shortFriendlyName} {groupID} \xFEFF{text}\xFEFF", entry);
        }
    }

    /// <inheritdoc />
    public void Flush()
    {
    }

    /// <summary>
    /// Writes the line.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="entry">The entry.</param>
    protected virtual void WriteLine(string text, Log9Entry entry)
    {
        // if the message is format ("{0}", *), then use it
        lock (terminalSyncRoot)
        {
            // Saved here and restored after the line, so the badge and segment colors don't leak
            // into later output.
            var foregroundColor = Terminal.ForegroundColor;
            var backgroundColor = Terminal.BackgroundColor;
            WriteLevel(entry.Level);
            // A FormattedLiteralValue stored under the empty key selects the format path, and the
            // text built in Write is not used.
            if (entry.Values.TryGetValue("", out var formatted)
                && formatted is FormattedLiteralValue formattedLiteralValue)
                WriteLine9(formattedLiteralValue.Format!, formattedLiteralValue.Arguments!, entry);
            else
                WriteLine9(text, entry);
            Terminal.ForegroundColor = foregroundColor;
            Terminal.BackgroundColor = backgroundColor;
        }
    }

    /// <summary>
    /// Foreground and Background are for plain text; the Alt pair is for highlighted segments and
    /// parameter values.
    /// </summary>
    private sealed class ColorScheme
    {
        public RgbColor Foreground;
        public RgbColor Background;
        public RgbColor AltForeground;
        public RgbColor AltBackground;
    }

    private ColorScheme getColors(Log9Entry entry)
    {
        ColorScheme result;

        // Diagnostic blends the event color with a fixed blue at 0.5 and Debug at 0.9; every other
        // level blends it with the terminal's current foreground.
        switch (entry.Level)
        {
            case Log9Level.Diagnostic:
                result = getColors(entry.Event.Color.Blend(RgbColor.FromRgb(0, 64, 255), 0.5), Terminal.BackgroundColor);
                break;
            case Log9Level.Debug:
                result = getColors(entry.Event.Color.Blend(RgbColor.FromRgb(0, 64, 255), 0.9), Terminal.BackgroundColor);
                break;
            default:
                result = getColors(entry.Event.Color.Blend(Terminal.ForegroundColor), Terminal.BackgroundColor);
                break;
        }

        return result;
    }

    /// <summary>
    /// The normal foreground is the given color blended with the background at 0.2, while the
    /// alternate foreground is the unblended color; both use the same background.
    /// </summary>
    private static ColorScheme getColors(RgbColor foregroundColor, RgbColor backgroundColor)
        => new()
        {
            Foreground = foregroundColor.Blend(backgroundColor, 0.2),
            Background = backgroundColor,
            AltForeground = foregroundColor,
            AltBackground = backgroundColor
        };

    /// <summary>
    /// Writes the level.
    /// </summary>
    /// <param name="level">The level.</param>
    protected virtual void WriteLevel(Log9Level level)
    {
        // Only Error, Failure and Warning get a badge; other levels go straight to the text.
        switch (level)
        {
            case Log9Level.Error:
                writeLevel("  Error  ", KnownColors.Error, RgbColor.FromRgb(255, 0, 0));
                break;
            case Log9Level.Failure:
                writeLevel(" Failure ", KnownColors.Failure, RgbColor.FromRgb(255, 0, 255));
                break;
            case Log9Level.Warning:
                writeLevel(" Warning ", KnownColors.Warning, RgbColor.FromRgb(128, 128, 0));
                break;
                // nothing for others
        }
    }

    /// <summary>
    /// Prints the label in near-white on a colored background, then restores the previous colors
    /// before the trailing space so the space carries no badge color.
    /// </summary>
    private void writeLevel(string level, RgbColor foregroundColor, RgbColor backgroundColor)
    {
        Terminal.Write("");
        var oldForegroundColor = Terminal.ForegroundColor;
        var oldBackgroundColor = Terminal.BackgroundColor;
        // A full-RGB terminal gets the known color as background; otherwise the fixed fallback is
        // used, unless it is default, in which case the known color is used.
        if (Terminal.FullRgb)
            Terminal.BackgroundColor = foregroundColor;
        else
            Terminal.BackgroundColor = backgroundColor == default ? foregroundColor : backgroundColor;
        Terminal.ForegroundColor = RgbColor.FromRgb(0xfe, 0xfe, 0xfe);
        Terminal.Write(level);
        Terminal.ForegroundColor = oldForegroundColor;
        Terminal.BackgroundColor = oldBackgroundColor;
        Terminal.Write(" ");
    }

    /// <summary>
    /// Writes the line9.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="entry">The entry.</param>
    protected virtual void WriteLine9(string text, Log9Entry entry)
    {
        var highlight = false;
        // choose some colors for this event
        var colors = getColors(entry);
        // Segments alternate between normal and highlighted, starting with normal; text with no
        // marks is written as one normal segment.
        foreach (var t in text.Split(separator: '\xFEFF'))
        {
            Terminal.ForegroundColor = highlight ? colors.AltForeground : colors.Foreground;
            Terminal.BackgroundColor = highlight ? colors.AltBackground : colors.Background;
            Terminal.Write(t);
            highlight = !highlight;
        }

        // The newline is written in the last segment's colors; WriteLine restores the saved colors
        // afterwards.
        Terminal.Write(Environment.NewLine);
    }

    /// <summary>
    /// Writes the line9.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="parameters">The parameters.</param>
    /// <param name="entry">The entry.</param>
    protected virtual void WriteLine9(string format, object[] parameters, Log9Entry entry)
    {
        // choose some colors for this event
        var colors = getColors(entry);
        // eventColors can be replaced by a ColorMetaParameter for the rest of the line, while
        // colors keeps the level's base scheme that the overlays start from.
        var eventColors = colors;
        Terminal.ForegroundColor = eventColors.Foreground;
        Terminal.BackgroundColor = eventColors.Background;
        // Splitting on both braces puts literal text at even indexes and placeholder contents at
        // odd ones, e.g. "Got {0:X4} from {1}" gives "Got ", "0:X4", " from ", "1", "".
        var fs = format.Split('{', '}');
        for (var i = 0; i < fs.Length; i++)
        {
            var f = fs[i];
            if (i % 2 == 0)
                // not formatted
                Terminal.Write(f);
            else
                // parameter
                writeParameter(parameters, f, colors, ref eventColors);
        }

        Terminal.Write(Environment.NewLine);
    }

    /// <summary>
    /// A FormatException while parsing the index or formatting the value makes the placeholder
    /// print back with its braces.
    /// </summary>
    private void writeParameter(object[] parameters, string index, ColorScheme colors, ref ColorScheme eventColors)
    {
        try
        {
            var (paramIndex, option) = splitForeground(index);
            // An index past the end of the arguments prints "(?)" in place of a value.
            var parameter = paramIndex < parameters.Length ? parameters[paramIndex] : "(?)";
            var logStyle = default(ILogStyle);
            // Meta parameters print nothing; a color one overlays its colors on the base scheme
            // and keeps that scheme for the text that follows.
            if (parameter is MetaParameter)
            {
                if (parameter is not ColorMetaParameter colorParameter) return;
                eventColors = getColors(
                    colorParameter.ForegroundColor?.Overlay(colors.Foreground) ?? colors.Foreground,
                    colorParameter.BackgroundColor?.Overlay(colors.Background) ?? colors.Background);

                Terminal.ForegroundColor = eventColors.Foreground;
                Terminal.BackgroundColor = eventColors.Background;
                return;
            }

            logStyle = parameter as ILogStyle;
            var text = parameter != null ? getParameterString(parameter, option) : "(null)";

            // Style colors from an ILogStyle value, or transparent for any other value, are
            // overlaid on the alternate colors; the event colors come back right after the value.
            Terminal.ForegroundColor = (logStyle?.ForegroundColor ?? KnownColors.Transparent).Overlay(
                eventColors.AltForeground);
            Terminal.BackgroundColor = (logStyle?.BackgroundColor ?? KnownColors.Transparent).Overlay(
                eventColors.AltBackground);
            Terminal.Write(text ?? "(null)");
            Terminal.ForegroundColor = eventColors.Foreground;
            Terminal.BackgroundColor = eventColors.Background;
        }
        catch (FormatException)
        {
            Terminal.Write("{" + index + "}");
        }
    }

    /// <summary>
    /// "0:X4" gives (0, "X4") and "1" gives (1, null); a colon in first position is not treated as
    /// a separator.
    /// </summary>
    private static (int index, string foreground) splitForeground(string format)
    {
        var iColon = format.IndexOf(':');
        return iColon > 0
            ? (format.Substring(0, iColon).NeutralToInt(), format.Substring(iColon + 1))
            : (format.NeutralToInt(), null);
    }

    /// <summary>
    /// The format option is used only for IFormattable values, with the invariant culture;
    /// exceptions, IP addresses and stack traces go through display helpers that ignore it.
    /// </summary>
    private static string? getParameterString(object parameter, string foreground)
    {
        string result;
        switch (parameter)
        {
            case Exception ex:
                result = ex.ToDisplayString(1);
                break;
            case IPAddress ipAddress:
                result = IPAddressUtility.ToDisplayString(ipAddress);
                break;
            case StackTrace st:
                result = st.ToDisplayString("");
                break;
            case IFormattable k when foreground != null:
                result = k.ToString(foreground, CultureInfo.InvariantCulture);
                break;
            default:
                result = parameter.ToString()!;
                break;
        }

        return result;
    }
}

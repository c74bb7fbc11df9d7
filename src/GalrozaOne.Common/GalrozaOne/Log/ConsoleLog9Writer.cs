using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using GalrozaOne.Dimensional;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.Console;
using GalrozaOne.Log.Parameters;
using GalrozaOne.Net.Utility;
using GalrozaOne.Utility;
using GalrozaOne.Drawing;
using GalrozaOne.SystemService;
using System.Diagnostics;

namespace GalrozaOne.Log
{
    /// <summary>
    /// Simple log writer to console
    /// </summary>
    public class ConsoleLog9Writer : ILog9Writer, IDisposable
    {
        /// <summary>
        /// Guards the lazy creation of _console and every line's sequence of color changes and
        /// writes.
        /// </summary>
        private readonly object _lock = new object();
        private Log9Level _minimumLevel;
        /// <summary>
        /// Stays null until the Console property is first read, so building a writer does not touch
        /// the platform console.
        /// </summary>
        private IConsole? _console;
        /// <summary>
        /// Read once in the constructor and applied only when the console is created.
        /// </summary>
        private readonly string? _title;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConsoleLog9Writer" /> class.
        /// </summary>
        public ConsoleLog9Writer()
        {
            // The LOG9DEBUG check comes first, so a non-empty variable selects Debug even when
            // running as a service. Otherwise a service gets Warning and anything else gets
            // Default.
            _title = ReflectionExtensions.GetEntryAssemblyTitle();
            if (IsDebugMode())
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

        /// <summary>
        /// Gets or sets the minimum log level.
        /// </summary>
        public Log9Level MinimumLevel
        {
            get { return _minimumLevel; }
            set { _minimumLevel = value; }
        }

        /// <summary>
        /// Gets the console.
        /// </summary>
        /// <value>
        /// The console.
        /// </value>
        protected virtual IConsole Console
        {
            get
            {
                // The fast path reads the field without locking. The second check inside the lock
                // keeps two threads from each creating and titling a console.
                var console = _console;
                if (console != null) return console;
                lock (_lock)
                {
                    if (_console != null) return _console;
                    _console = PlatformProvider.GetImplementation<IConsole>();
                    _console.Title = _title;
                    return _console;
                }
            }
        }

        /// <summary>
        /// Reading either default color creates the console if it does not exist yet.
        /// </summary>
        private RgbColor DefaultForegroundColor
        {
            get
            {
                return Console.DefaultForegroundColor;
            }
        }

        private RgbColor DefaultBackgroundColor
        {
            get
            {
                return Console.DefaultBackgroundColor;
            }
        }

        /// <summary>
        /// Determines if debug mode is on.
        /// </summary>
        /// <returns></returns>
        private bool IsDebugMode() => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LOG9DEBUG"));

        /// <summary>
        /// Writes the specified log9 entry
        /// </summary>
        /// <param name="entries">The entries.</param>
        public void Write(IEnumerable<Log9Entry> entries)
        {
            foreach (var logEntry in entries)
            {
                // Entries below MinimumLevel are skipped, which relies on Log9Level values being
                // ordered by severity.
                if (logEntry.Level < MinimumLevel) continue;
                // Each value is rendered through Dimensional.Values.ToLiteral3, its parts are
                // joined with "=", and the results are joined with ", ".
                var literals = string.Join(", ", logEntry.Values.Select(_ => string.Join("=", Dimensional.Values.ToLiteral3(_))));
                // When the event ID starts with 0, or is empty (FirstOrDefault then yields 0),
                // only the literals are written. Exceptions from that write are swallowed; the
                // other branch lets them propagate.
                if (logEntry.Event.ID.FirstOrDefault() == 0)
                    try
                    {
                        WriteLine(literals, logEntry);
                    }
                    catch (Exception)
                    {
                    }
                else
                {
                    // The ID parts are joined with dots and padded to 10 characters, so [3, 12]
                    // becomes "3.12" plus six spaces. The padding width 54 is the 50 passed for
                    // the name plus the four characters of the surrounding parenthesis-and-quote
                    // wrapper.
                    var eventID = string.Join(".", logEntry.Event.ID).PadRight(10);
                    var eventName = "(\"" + logEntry.Event.GetShortFriendlyName(50) + "\")";
                    var paddedEventName = eventName.PadRight(54);
                    var groupID = logEntry.Group?.ID ?? "";
                    WriteLine($"{eventID} {paddedEventName} {groupID} \ufeff{literals}\ufeff", logEntry);
                }
            }
        }

        /// <summary>
        /// Flushes this instance.
        /// </summary>
        public void Flush()
        {
        }

        /// <summary>
        /// Writes specified <see cref="Log9Entry" /> in the console.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="entry">The entry.</param>
        protected virtual void WriteLine(string text, Log9Entry entry)
        {
            lock (_lock)
            {
                WriteLevel(entry.Level);
                // A FormattedLiteralValue under the empty key replaces the prebuilt text entirely,
                // so the event ID, name and group prefix are not written on that path.
                if (entry.Values.TryGetValue("", out var value))
                    if (value is FormattedLiteralValue formattedLiteralValue)
                    {
                        WriteLine9(formattedLiteralValue.Format, formattedLiteralValue.Arguments, entry);
                        return;
                    }
                WriteLine9(text, entry);
            }
        }

        /// <summary>
        /// Gets the color pair of an entry.
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        private ColorPair GetColorPair(Log9Entry entry)
        {
            // Trace and Debug blend the event color with a fixed blue or cyan at weight .9. Other
            // levels use the event color unchanged. The background is always the console default.
            ColorPair result;
            switch (entry.Level)
            {
                case Log9Level.Trace:
                    result = GetColorPair(entry.Event.Color.Blend(RgbColor.FromRgb(0x00, 0x40, 0xff), .9), DefaultBackgroundColor);
                    break;
                case Log9Level.Debug:
                    result = GetColorPair(entry.Event.Color.Blend(RgbColor.FromRgb(0x00, 0xff, 0xff), .9), DefaultBackgroundColor);
                    break;
                default:
                    result = GetColorPair(entry.Event.Color, DefaultBackgroundColor);
                    break;
            }
            return result;
        }

        /// <summary>
        /// The highlighted foreground is the foreground blended halfway with white; the background
        /// stays the same when highlighted.
        /// </summary>
        private static ColorPair GetColorPair(RgbColor foreground, RgbColor background) => new ColorPair
        {
            Foreground = foreground,
            Background = background,
            HighlightedForeground = foreground.Blend(KnownColors.White, .5),
            HighlightedBackground = background
        };

        /// <summary>
        /// Writes the level.
        /// </summary>
        /// <param name="level">The level.</param>
        protected virtual void WriteLevel(Log9Level level)
        {
            // Only Error, Warning and Failure write a badge. Any other level writes nothing before
            // the text.
            switch (level)
            {
                case Log9Level.Error:
                    Badge("  Error  ", KnownColors.Error, RgbColor.FromRgb(255, 0, 0));
                    return;
                case Log9Level.Warning:
                    Badge(" Warning ", KnownColors.Warning, RgbColor.FromRgb(128, 128, 0));
                    return;
                case Log9Level.Failure:
                    Badge(" Failure ", KnownColors.Failure, RgbColor.FromRgb(255, 0, 255));
                    return;
            }
        }

        /// <summary>
        /// On a full-RGB console the KnownColors color is used. Otherwise the third argument is
        /// used, unless it is default, in which case the known color is used. After the label, the
        /// default colors are restored before the trailing space.
        /// </summary>
        private void Badge(string text, RgbColor color, RgbColor fullRgbColor)
        {
            // This character is written before the colors change, so it appears in whatever colors
            // are current.
            Console.Write("\ue0b6");
            if (Console.FullRgb)
            {
                Console.BackgroundColor = color;
            }
            else
            {
                Console.BackgroundColor = fullRgbColor == default ? color : fullRgbColor;
            }
            Console.ForegroundColor = RgbColor.FromRgb(0xfe, 0xfe, 0xfe);
            Console.Write(text);
            Console.BackgroundColor = DefaultBackgroundColor;
            Console.ForegroundColor = DefaultForegroundColor;
            Console.Write(" ");
        }

        /// <summary>
        /// Writes specified <see cref="Log9Entry" /> in the console.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="entry">The entry.</param>
        protected virtual void WriteLine9(string text, Log9Entry entry)
        {
            var colorSet = GetColorPair(entry);
            var values = text.Split('\ufeff');
            var highlighted = false;
            foreach (var value in values)
            {
                Console.ForegroundColor = highlighted ? colorSet.HighlightedForeground : colorSet.Foreground;
                Console.BackgroundColor = highlighted ? colorSet.HighlightedBackground : colorSet.Background;
                Console.Write(value);
                highlighted = !highlighted;
            }
            Console.Write(System.Environment.NewLine);
        }

        /// <summary>
        /// Writes specified <see cref="Log9Entry" /> in the console.
        /// </summary>
        /// <param name="format">The format, like "request {0} from {1}".</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="entry">The entry.</param>
        protected virtual void WriteLine9(string format, object[] parameters, Log9Entry entry)
        {
            var entryColorSet = GetColorPair(entry);
            var colorSet = entryColorSet;
            Console.ForegroundColor = colorSet.Foreground;
            Console.BackgroundColor = colorSet.Background;
            // Splitting on both braces puts placeholder contents at odd indices. For example,
            // "request {0} from {1}" gives "request ", "0", " from ", "1" and "".
            var parts = format.Split('{', '}');
            for (var p = 0; p < parts.Length; p++)
            {
                var part = parts[p];
                if (p % 2 == 0)
                {
                    Console.Write(part);
                    continue;
                }
                try
                {
                    string? formatPart;
                    int colonPos;
                    int index;
                    // A colon after the first character separates the index from the format, so
                    // "0:X4" gives index 0 and format "X4". A leading colon is parsed with the
                    // whole part as the index.
                    if ((colonPos = part.IndexOf(':')) > 0)
                    {
                        formatPart = part.Substring(colonPos + 1, part.Length - (colonPos + 1));
                        index = part.Substring(0, colonPos).NeutralToInt();
                    }
                    else
                    {
                        formatPart = null;
                        index = part.NeutralToInt();
                    }
                    // An index past the end of the parameters prints "(?)" instead of failing.
                    var param = index < parameters.Length ? parameters[index] : "(?)";
                    string? paramText;
                    if (param == null)
                        paramText = "(null)";
                    else
                        switch (param)
                        {
                            // A meta parameter prints nothing. A color meta parameter switches the
                            // colors for the rest of the line, with null components falling back
                            // to the entry's colors and the highlight colors recomputed. The
                            // continue statement skips the parameter write below.
                            case MetaParameter metaParameter:
                                {
                                    if (metaParameter is ColorMetaParameter colorMeta)
                                    {
                                        var metaForeground = colorMeta.ForegroundColor ?? entryColorSet.Foreground;
                                        var metaBackground = colorMeta.BackgroundColor ?? entryColorSet.Background;
                                        colorSet = GetColorPair(metaForeground, metaBackground);
                                        Console.ForegroundColor = colorSet.Foreground;
                                        Console.BackgroundColor = colorSet.Background;
                                    }
                                    continue;
                                }
                            case Exception exception:
                                paramText = exception.ToDisplayString();
                                break;
                            case IPAddress ip:
                                paramText = ip.ToDisplayString();
                                break;
                            case StackTrace stackTrace:
                                {
                                    paramText = stackTrace.ToDisplayString("");
                                    break;
                                }
                            // The format part is applied only to IFormattable values, using the
                            // invariant culture. Exceptions, IP addresses and stack traces are
                            // matched earlier, so they always use their display strings and ignore
                            // any format part.
                            case IFormattable formattable when formatPart != null:
                                paramText = formattable.ToString(formatPart, System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            default:
                                paramText = param.ToString();
                                break;
                        }
                    // The parameter is written in highlighted colors. The current normal colors
                    // are restored afterwards, so the following literal text is not highlighted.
                    Console.ForegroundColor = colorSet.HighlightedForeground;
                    Console.BackgroundColor = colorSet.HighlightedBackground;
                    Console.Write(paramText ?? "(null)");
                    Console.ForegroundColor = colorSet.Foreground;
                    Console.BackgroundColor = colorSet.Background;
                }
                catch (FormatException)
                {
                    // A FormatException raised while handling the placeholder echoes it back with
                    // its braces instead of dropping the text.
                    Console.Write("{" + part + "}");
                }
            }
            Console.Write(System.Environment.NewLine);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public virtual void Dispose()
        {
            // The console may still be null if nothing was ever written.
            _console.TryDispose();
        }

        /// <summary>
        /// Holds the normal and highlighted colors used while writing one line. A color meta
        /// parameter replaces the pair partway through a line.
        /// </summary>
        private struct ColorPair
        {
            public RgbColor Foreground;
            public RgbColor Background;
            public RgbColor HighlightedForeground;
            public RgbColor HighlightedBackground;
        }
    }
}

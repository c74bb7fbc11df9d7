using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using GalrozaOne.CommandLine;
using GalrozaOne.Dimensional;
using GalrozaOne.Drawing;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO;
using GalrozaOne.IO.Console;
using GalrozaOne.Log.Descriptors;
using FIGlet;
using GalrozaOne.Log.Parameters;
using GalrozaOne.Utility;

namespace GalrozaOne.Log
{
    using NS = System;
    using FIgure = FIGlet.FIGfont;

    public static class Log9Utility
    {
        /// <summary>
        /// The performance OK color
        /// </summary>
        public static readonly RgbColor PerformanceOKColor = RgbColor.FromRgb(0, 192, 0);
        /// <summary>
        /// The performance warning color
        /// </summary>
        public static readonly RgbColor PerformanceWarningColor = RgbColor.FromRgb(248, 160, 73);
        /// <summary>
        /// The performance error color
        /// </summary>
        public static readonly RgbColor PerformanceErrorColor = RgbColor.FromRgb(237, 64, 57);
        /// <summary>
        /// The performance critical color
        /// </summary>
        public static readonly RgbColor PerformanceCriticalColor = RgbColor.FromRgb(195, 25, 38);

        /// <summary>
        /// Writes the title.
        /// </summary>
        /// <param name="title">The title.</param>
        public static void WriteTitle(string title)
        {
            // The banner is assembled piece by piece so the separator dot and the title use the
            // accent color while the rest follows the terminal's own foreground color.
            var processTitle = new ColoredFigletDriver(FIgure.FromEmbeddedResource("small.zip", typeof(FIGfonts)));
            var accentColor = RgbColor.FromRgb(255, 140, 0);
            var consoleForeground = PlatformProvider.GetImplementation<ITerminal>().ForegroundColor;
            processTitle.SetColor(consoleForeground);
            processTitle.Write("nord");
            processTitle.SetColor(accentColor);
            processTitle.Write(".");
            processTitle.SetColor(consoleForeground);
            processTitle.Write("lab");
            processTitle.SetColor(accentColor);
            processTitle.Write(" " + title);

            var productInformation = ProductInformation.Get();
            // A release build adds nothing; unknown branch types throw rather than printing a
            // misleading label.
            var extra = productInformation.BranchType switch
            {
                ProductBranchType.Release => "",
                ProductBranchType.Trunk => "(trunk)",
                ProductBranchType.Branch => $"(branch {productInformation.BranchName})",
                _ => throw new NS::ArgumentOutOfRangeException($"Unknown branch type {productInformation.BranchType}")
            };
            var jitInformation = PlatformProvider.JitType;
            string text = $"{productInformation.Version} {jitInformation} {PlatformProvider.RuntimeVersion} {productInformation.Configuration} {extra}";

            // The version line travels with the banner in a single debug-level entry.
            Log9.Write(processTitle.BuildLogEntry(Log9Level.Debug, text));
        }

        /// <summary>
        /// Gets the performance color.
        /// </summary>
        /// <remarks>
        /// Default values from 2014 observations
        /// dt: 0.354 s
        /// dt: 4.027 s
        /// dt: 12.332 s
        /// dt: 22.627 s
        /// </remarks>
        /// <param name="dt">The t.</param>
        /// <param name="oks">The ok duration.</param>
        /// <param name="warnings">The warning duration.</param>
        /// <param name="errors">The error duration.</param>
        /// <param name="criticals">The critical duration.</param>
        /// <returns></returns>
        public static RgbColor? GetPerformanceColor(TimeSpan dt, double oks = 0.1, double warnings = 1.0, double errors = 3.0, double criticals = 10.0)
            => GetPerformanceColor(dt.TotalSeconds, oks, warnings, errors, criticals);

        /// <summary>
        /// Gets the performance color.
        /// </summary>
        /// <remarks>
        /// Default values from 2014 observations
        /// dt: 0.354 s
        /// dt: 4.027 s
        /// dt: 12.332 s
        /// dt: 22.627 s
        /// </remarks>
        /// <param name="dt">The t.</param>
        /// <param name="oks">The ok duration.</param>
        /// <param name="warnings">The warning duration.</param>
        /// <param name="errors">The error duration.</param>
        /// <param name="criticals">The critical duration.</param>
        /// <returns></returns>
        public static RgbColor GetPerformanceColor(TimeSpan dt, TimeSpan oks, TimeSpan warnings, TimeSpan errors, TimeSpan criticals)
            => GetPerformanceColor(dt.TotalSeconds, oks.TotalSeconds, warnings.TotalSeconds, errors.TotalSeconds, criticals.TotalSeconds);

        /// <summary>
        /// Gets the performance color.
        /// </summary>
        /// <param name="v">The v.</param>
        /// <param name="ok">The ok.</param>
        /// <param name="warning">The warning.</param>
        /// <param name="error">The error.</param>
        /// <param name="critical">The critical.</param>
        /// <returns></returns>
        public static RgbColor GetPerformanceColor(double v, double ok, double warning, double error, double critical)
        {
            // Bands are checked in order, so the thresholds are expected ascending (ok < warning <
            // error < critical); each band blends linearly between its two colors. With defaults
            // 0.1/1/3/10, a 2 s timing is halfway from warning to error color.
            if (v <= ok)
                return PerformanceOKColor;
            // If two thresholds were equal, the band in between is skipped by the strict
            // comparisons, so its zero-width division is never reached.
            if (v < warning)
                return PerformanceOKColor.Blend(PerformanceWarningColor, (v - ok) / (warning - ok));
            if (v < error)
                return PerformanceWarningColor.Blend(PerformanceErrorColor, (v - warning) / (error - warning));
            if (v < critical)
                return PerformanceErrorColor.Blend(PerformanceCriticalColor, (v - error) / (critical - error));
            // Anything at or beyond critical stays the critical color, so the ratio never exceeds
            // 1.
            return PerformanceCriticalColor;
        }

        /// <summary>
        /// Writes the performance.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <param name="dt">The dt.</param>
        /// <param name="format">The format.</param>
        /// <param name="arguments">The arguments.</param>
        public static void WritePerformance(Log9Level level, TimeSpan dt, object format, params object[] arguments)
        {
            var fargs = arguments.ToList();
            fargs.Add(new ColorMetaParameter(KnownColors.White, GetPerformanceColor(dt)));
            fargs.Add(new ColorMetaParameter());
            // Durations of 10 s or more show seconds with one decimal, shorter ones whole
            // milliseconds truncated; e.g. 12.34 s gives "12.3 s" and 0.354 s gives " 354 ms".
            // Padding to 7 keeps the timing column aligned.
            var val = (dt.TotalSeconds >= 10 ? Math.Round(dt.TotalSeconds, 1).ToString(CultureInfo.InvariantCulture) + " s" : ((int)dt.TotalMilliseconds).ToNeutralString() + " ms").PadLeft(7);
            // The two color parameters are appended after the caller's arguments, so their indices
            // are fargs.Count - 2 and fargs.Count - 1; the caller's format keeps its own indices
            // 0..n-1 untouched. The first switches to white on the performance color, the second
            // (no arguments) resets the color.
            Log9.Write(level, $@"{{{fargs.Count - 2}}} {val} {{{fargs.Count - 1}}} " + format, fargs.ToArray());
        }

        /// <summary>
        /// Writes the performance.
        /// </summary>
        /// <param name="dt">The dt.</param>
        /// <param name="format">The format.</param>
        /// <param name="arguments">The arguments.</param>
        public static void WriteDebugPerformance(this TimeSpan dt, object format, params object[] arguments)
            => WritePerformance(Log9Level.Debug, dt, format, arguments);

        /// <summary>
        /// Writes the performance.
        /// </summary>
        /// <param name="dt">The dt.</param>
        /// <param name="format">The format.</param>
        public static void WriteDebugPerformance(this TimeSpan dt, FormattableString format)
            => WriteDebugPerformance(dt, format.Format, format.GetArguments());

        /// <summary>
        /// Writes the performance.
        /// </summary>
        /// <param name="stopwatch">The stopwatch.</param>
        /// <param name="format">The format.</param>
        public static void WriteDebugPerformance(this Stopwatch stopwatch, FormattableString format)
            => stopwatch.NewLap().WriteDebugPerformance(format);

        /// <summary>
        /// Literal parameters show their bare name, bool parameters are flags with no value, and
        /// all others take "=&lt;value&gt;".
        /// </summary>
        private static string GetSyntax(this Parameter a)
            => a is CommandLine.LiteralParameter ? a.DashedName : a is BoolParameter ? $"--{a.DashedName}" : $"--{a.DashedName}=<value>";

        /// <summary>
        /// Writes the parameters.
        /// </summary>
        /// <param name="parser">The parser.</param>
        public static void Write(IEnumerable<Parameter> parser)
        {
            // Parameters without a description are hidden from the help listing.
            var parameters = parser
                .Where(p => p.Description != null)
                .ToArray();
            // Padding is the longest syntax text, so all descriptions start in the same column.
            var padding = parameters
                .Aggregate(0, (a, b) => Math.Max(a, b.GetSyntax().Length));
            foreach (var param in parameters)
                Log9.Write($"{param.GetSyntax().PadRight(padding)} {param.Description}");
        }

        /// <summary>
        /// Writes the syntax.
        /// </summary>
        /// <param name="description">The format.</param>
        /// <param name="syntax">The syntax.</param>
        /// <param name="parser">The parser.</param>
        /// <param name="writeAssembly">if set to <c>true</c> [write assembly].</param>
        public static void WriteSyntax(string description, string syntax = null, ArgumentsParser parser = null, bool writeAssembly = true)
        {
            if (description != null)
            {
                // The entry assembly's file name is computed even when writeAssembly is false.
                var assemblyName = PathEx.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
                if (writeAssembly)
                    Log9.Write(assemblyName);
                Log9.Write(description);
                Log9.Write("");
            }
            if (syntax != null)
                Log9.Write($"Syntax: {syntax}{Environment.NewLine}");
            Log9.Write("Parameters:");
            // Without an explicit parser, the shared ArgumentsParser instance is listed.
            Write(parser ?? ArgumentsParser.Instance);
        }

        /// <summary>
        /// Logs the format.
        /// </summary>
        /// <param name="event">The event.</param>
        /// <param name="level">The level.</param>
        /// <param name="formattableString">The format.</param>
        public static void WriteFormat(this Log9EventDescriptor @event, Log9Level level, FormattableString formattableString)
            => Log9.Write(new Log9Entry(@event, level, @event.Kind, Log9Group.Current, new FormattedLiteralValue(formattableString.Format, formattableString.GetArguments())));

        /// <summary>
        /// Writes a table. Pads columns with white spaces.
        /// </summary>
        /// <typeparam name="TKey">Type used to identify columns.</typeparam>
        /// <param name="labels">The labels.
        /// Key is used to retrieve values, value is displayed.</param>
        /// <param name="cells">The cells. One per row.
        /// For each row, a Dictionary key is column key, value is content</param>
        public static void WriteTable<TKey>(IEnumerable<(TKey Key, string Label)> labels, IEnumerable<IReadOnlyDictionary<TKey, FormattableString>> cells, bool removeEmptyColumns = true)
        {
            // Both sequences are materialized first because they are enumerated several times
            // below (filtering, widths, rows).
            cells = cells.Read();
            labels = labels.Read();
            // With removeEmptyColumns, a column is kept only if at least one row has a value for
            // its key.
            if (removeEmptyColumns)
                labels = labels.Where(a => cells.Any(c => c.ContainsKey(a.Key))).Read();
            // Column width is the longest of the label and every cell rendered in that column;
            // missing cells count as zero width.
            var padding = labels.ToSafeImmutableDictionary(a => a.Key, a => cells.Aggregate(a.Label.Length, (b, c) => Math.Max(b, c.GetValueOrDefault(a.Key)?.ToString().Length ?? 0)));
            const string separator = " ";
            // Each header label is padded with its own last character, so a label ending in a
            // marker such as '-' or ':' extends to the column width. An empty label would fail
            // here, since Last() throws on an empty string.
            Log9.Write(string.Join(separator, labels.Select(a => a.Label.PadRight(padding[a.Key], a.Label.Last()))));
            // Each row is built as one FormattableString by concatenating padded cells, each
            // widened by the separator length so cells line up under the space-joined header.
            foreach (var row in cells)
                Log9.Write(Log9Level.None, labels.Aggregate<(TKey Key, string Label), FormattableString>(null, (a, b) => a.Concat(row.GetValueOrDefault(b.Key).PadRight(padding[b.Key] + separator.Length))));
        }

        /// <summary>
        /// Writes a table.
        /// </summary>
        /// <typeparam name="TRow">The type of the row.</typeparam>
        /// <param name="rows">The rows.</param>
        /// <param name="removeEmptyColumns">if set to <c>true</c> [remove empty columns].</param>
        public static void WriteTable<TRow>(IEnumerable<TRow> rows, bool removeEmptyColumns = true)
        {
            // Only public instance members carrying Log9TableCellAttribute become columns, keyed
            // by ColumnName.
            var members = MemberAccessor.CollectMembers<string, MemberAccessor>(typeof(TRow),
                    (a) => a.GetCustomAttribute<Log9TableCellAttribute>() is { } attribute ? Tuple.Create(attribute.ColumnName, new MemberAccessor(a, false)) : null,
                    BindingFlags.Instance | BindingFlags.Public);
            // Higher ColumnPriority comes first, ties ordered by name. Single() requires exactly
            // one table cell attribute per member.
            var columns = members
                .Select(a => new MemberAttributePair<KeyValuePair<string, MemberAccessor>, Log9TableCellAttribute>(a, a.Value.GetterAttributes.OfType<Log9TableCellAttribute>().Single()))
                .OrderByDescending(a => a.GetAttribute().ColumnPriority)
                .ThenBy(a => a.GetAttribute().ColumnName)
                .Select(a => (a.GetAttribute().ColumnName, (a.GetAttribute().ColumnName + a.GetAttribute().ColumnMarker).PadRight(a.GetAttribute().ColumnMinimumWidth, a.GetAttribute().ColumnMarker.Last())));
            var contents = rows
                .Select(row => Dictionary(row, members));
            WriteTable(columns, contents, removeEmptyColumns);
        }

        /// <summary>
        /// Members whose value is null are left out of the row dictionary, so they count as empty
        /// for column removal and width.
        /// </summary>
        private static ImmutableDictionary<TKey, FormattableString> Dictionary<TKey, TRow>(TRow row, IReadOnlyDictionary<TKey, MemberAccessor> members) => members
                .Select(a => new { Name = a.Key, Accessor = a.Value })
                .Select(a => new { a.Name, Value = a.Accessor.GetFormattableString(row) })
                .Where(a => a.Value != null)
                .ToImmutableDictionary(a => a.Name, a => a.Value);

        private static FormattableString GetFormattableString(this MemberAccessor member, object row)
        {
            var value = member.GetValue(row);
            // A FormattableString value is used as-is; any other value is wrapped with the
            // attribute's Format string as its single argument.
            return value == null ? null : value as FormattableString ?? FormattableStringFactory.Create(member.GetterAttributes.OfType<Log9TableCellAttribute>().Single().Format, value);
        }
    }
}

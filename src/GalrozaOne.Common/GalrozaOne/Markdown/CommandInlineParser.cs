/*
 * Turns inline "{? command parameter ?}" markers into closed LinkInline nodes, with the command in
 * the label and the parameter in the URL. After inline parsing it walks the whole document and
 * runs the table commands. hide-row-if and show-row-if remove the row that holds the marker,
 * depending on the parameter read as a boolean. style-rows adds even, odd and footer classes. Each
 * link that is not already marked as an image is marked as one afterwards, so a later pass skips
 * it.
 */
using Markdig;
using Markdig.Extensions.Tables;
using Markdig.Helpers;
using Markdig.Parsers;
using Markdig.Renderers;
using Markdig.Renderers.Html;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using GalrozaOne.Text;
using GalrozaOne.Utility;

namespace GalrozaOne.Markdown;

// Markdown
/// <inheritdoc />
/// <seealso cref="InlineParser" />
/// <seealso cref="IPostInlineProcessor" />
public class CommandInlineParser : InlineParser, IPostInlineProcessor
{
    private readonly Regex regex;

    /// <summary>
    /// Initializes a new instance of the <see cref="CommandInlineParser"/> class.
    /// </summary>
    public CommandInlineParser()
    {
        // For example, "{? hide-row-if false ?}" gives command "hide-row-if" and parameter
        // "false"; the parameter is optional and can't contain a space or '}'.
        regex = RegexFactory.Create(@"^\{\?\s*(?<command>[\-\w]+)\s*(?<parameter>[^\} ]+)?\s*\?\}");
        OpeningCharacters = ['{'];
    }

    /// <inheritdoc />
    public override bool Match(InlineProcessor processor, ref StringSlice slice)
    {
        // The regex is anchored with ^, so it only matches at the current position.
        var text = slice.Text[slice.Start..];
        var match = regex.Match(text);

        if (!match.Success) return false;
        var command = match.Groups["command"].Value;
        var parameter = match.Groups["parameter"].Value;
        // create element
        var span = new SourceSpan(processor.GetSourcePosition(slice.Start, out var line, out var column),
            processor.GetSourcePosition(slice.Start + match.Length));
        var commandInline = new LinkInline
        {
            Span = span,
            Line = line,
            Column = column,
            IsClosed = true
        };
        commandInline.SetLabel(command);
        commandInline.SetUrl(parameter);
        // create our literal command
        processor.Inline = commandInline;

        // Moving the slice start past the match consumes the whole marker.
        slice.Start += match.Length;
        return true;
    }

    /// <inheritdoc />
    public bool PostProcess(InlineProcessor state, Inline root, Inline lastChild, int postInlineProcessorIndex, bool isFinalProcessing)
    {
        // ToArray takes a snapshot first, because rows may be removed from tables inside the loop.
        foreach (var command in MarkdownTreeExtensions.WrapTree(state.Document).ToArray())
        {
            // Check if there is a command, 
            if (command.Node() is not LinkInline commandInline) continue;
            // A link already marked as an image was handled in an earlier pass.
            if (commandInline.GetIsImage()) continue;
            var name = commandInline.GetLabel().ToLower();
            switch (name)
            {
                case "hide-row-if":
                    // The row is removed unless the parameter parses to false, so a missing or
                    // unreadable parameter hides the row.
                    if (!(commandInline.GetUrl().ToNullableBoolean() ?? true))
                        break;
                    var (table, row) = MarkdownTreeExtensions.GetTableRow(command);
                    if (table == null)
                        break;
                    table.Remove(row);
                    break;
                case "show-row-if":
                    // The row is kept only for true; false, missing or unreadable parameters
                    // remove it.
                    if (commandInline.GetUrl().ToNullableBoolean() == true)
                        break;
                    (table, row) = MarkdownTreeExtensions.GetTableRow(command);
                    if (table == null)
                        break;
                    table.Remove(row);
                    break;
                case "style-rows":
                    (table, row) = MarkdownTreeExtensions.GetTableRow(command);
                    if (table == null)
                        break;
                    styleRows(table, commandInline.GetUrl());
                    break;
            }

            // Set after any name, including unknown ones, so the link is skipped next time.
            commandInline.SetIsImage(true);
        }

        return true;
    }

    private static void styleRows(Table table, string? options)
    {
        var oddIdx = 0;
        // Options are comma-separated, e.g. "even-odd,footer".
        var rows = options!.Split(',');
        var isClosed = rows.Contains("footer");
        var isEvenOdd = rows.Contains("even-odd");
        if (isEvenOdd)
        {
            // header?
            var header = (table[0] as TableRow)!.IsHeader ? 1 : 0;
            // A footer row is left out of the even/odd striping.
            var last = table.Count - (isClosed ? 1 : 0);
            for (var iRow = header; iRow < last; iRow++)
                table[iRow]
                    .GetAttributes()
                    .AddClass(oddIdx++ % 2 == 1 ? "odd" : "even");
        }
        if (isClosed)
            table[^1]
                .GetAttributes()
                .AddClass("footer");
    }
}

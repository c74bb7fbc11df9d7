/*
 * Expands a small template language in Markdown text before parsing: {{path:format}} placeholders
 * and loops written #@ collection > item ... @#. ParseBlocks cuts the text into literal runs,
 * placeholders and whole loops, balancing nested loops. Evaluate writes each piece out and
 * evaluates loop bodies recursively. Loop variables are written into the caller's namedParameters
 * dictionary, which all levels share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using GalrozaOne.Text;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.Markdown;

public static class MarkdownPreProcessor
{
    /// <summary>The regex</summary>
    private static readonly Regex VariableRegex = RegexFactory.Create(@"\{\{\s*(?<variable>[\w\.]+)\s*(\:\s*(?<format>.*?)\s*)?\}\}",
            RegexOptions.Compiled);

    /// <summary>The regex</summary>
    private static readonly Regex ForeachBeginRegex =
        RegexFactory.Create(@"\#\@\s*(?<collection>[\w\.]+)\s*\>\s*(?<variable>[\w]+)\s*", RegexOptions.Compiled);

    /// <summary>The regex</summary>
    private static readonly Regex ForeachEndRegex =
        RegexFactory.Create(@"\@\#", RegexOptions.Compiled);

    /// <param name="markdown">The markdown.</param>
    /// <param name="namedParameters">The named parameters.</param>
    /// <param name="cultureInfo">The culture information.</param>
    public static string Evaluate(string markdown, IDictionary<string, object> namedParameters, CultureInfo cultureInfo = null)
    {
        cultureInfo ??= Fiber.CurrentUICulture;
        var sb = new StringBuilder();
        // Each tuple has exactly one part set: literal text, a placeholder match or a loop block.
        foreach (var (inBetween, placeholder, block) in ParseBlocks(markdown))
        {
            var (beginMatch, contents) = block;
            if (inBetween != null)
            {
                sb.Append(inBetween);
            }
            else if (placeholder != null)
            {
                sb.Append(EvaluatePlaceholder(placeholder, namedParameters, cultureInfo));
            }
            else
            {
                var collectionName = beginMatch.Groups["collection"].Value;
                // Anything that does not resolve to an IEnumerable, null included, drops the whole
                // loop; a string loops over its characters.
                if (MemberWalker.GetMemberPathValue(namedParameters, collectionName, true) is not IEnumerable collection)
                {
                    continue;
                }

                var variableName = beginMatch.Groups["variable"].Value;
                var first = true;

                foreach (var value in collection)
                {
                    // These entries stay in the dictionary after the loop and overwrite same-named
                    // keys, so the dictionary must be writable. For items a and b with variable x,
                    // x_first is true, then false.
                    namedParameters[variableName] = value;
                    namedParameters[variableName + "_first"] = first;
                    namedParameters[variableName + "_notFirst"] = !first;
                    // Recursion expands placeholders and nested loops in the body with the current
                    // item in scope.
                    sb.Append(Evaluate(contents, namedParameters, cultureInfo));
                    first = false;
                }
            }
        }
        return sb.ToString();
    }

    private static IEnumerable<(string inBetween, Match placeholderMatch, (Match beginMatch, string contents) block)> ParseBlocks(string markdown)
    {
        var currentIndex = 0;
        while (true)
        {
            // Only placeholders and loop starts are sought here, so a stray @# outside any loop
            // stays literal text.
            var (firstMatch, firstRegex) = markdown.FirstMatch(currentIndex, VariableRegex, ForeachBeginRegex);
            if (firstRegex == null)
            {
                yield return (markdown[currentIndex..], null, default);
                yield break;
            }

            yield return (markdown[currentIndex..firstMatch.Index], null, default);
            currentIndex = firstMatch.Index + firstMatch.Length;

            if (firstRegex != ForeachBeginRegex)
            {
                yield return (null, firstMatch, default);
                continue;
            }

            // Counts nesting: each #@ adds one, each @# subtracts one, and the end that brings the
            // count to zero closes the outer loop. In "#@a>x #@x.b>y {{y}} @# @#", the inner start
            // gives 2, the first @# gives 1 and the second gives 0.
            var level = 1;
            var tmpIndex = currentIndex;
            while (true)
            {
                var (match, regex) = markdown.FirstMatch(tmpIndex, ForeachBeginRegex, ForeachEndRegex);
                if (regex == null)
                {
                    // Without a matching @#, the rest is emitted as plain text and the loop header
                    // is dropped, so "a #@items>x b" becomes "a b".
                    yield return (markdown[currentIndex..], null, default);
                    yield break;
                }
                
                if (regex == ForeachBeginRegex)
                {
                    level++;
                }
                else
                {
                    level--;
                }
                
                if (level == 0)
                {
                    // The body lies between the header and the end marker; whitespace after the
                    // header has already been taken by the header regex.
                    var contents = markdown[(firstMatch.Index + firstMatch.Length)..match.Index];
                    yield return (null, null, (firstMatch, contents));
                    currentIndex = match.Index + match.Length;
                    
                    break;
                }
                tmpIndex = match.Index + match.Length;
            }
            
        }
    }

    /// <summary>
    /// Evaluates the placeholder.
    /// </summary>
    /// <param name="match">The replacement.</param>
    /// <param name="namedParameters">The named parameters.</param>
    /// <param name="formatProvider">The format provider.</param>
    private static string EvaluatePlaceholder(Match match, IDictionary<string, object> namedParameters, IFormatProvider formatProvider)
    {
        var variable = match.Groups["variable"].Value;
        // With "{{ order.Date : yyyy }}", variable is order.Date and format is yyyy; without a
        // colon, format is empty.
        var format = match.Groups["format"].Value;
        if (MemberWalker.GetMemberPathValue(namedParameters, variable, true) is not { } value)
        {
            // A path that resolves to null renders as the literal text (null).
            return "(null)";
        }
        return String2.FormatValue(format, value, formatProvider);
    }
}

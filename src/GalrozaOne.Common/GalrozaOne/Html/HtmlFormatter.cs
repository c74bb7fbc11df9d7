using System;
using System.Text;
using System.Text.RegularExpressions;

namespace GalrozaOne.Html
{
    /// <summary>
    /// Shapes generated HTML (such as mail bodies) before it is sent
    /// </summary>
    public static class HtmlFormatter
    {
        private static readonly Regex StartTagRegex = new(@"<(?<name>[a-zA-Z][a-zA-Z0-9]*)\b(?<attributes>[^>]*?)(?<selfClosing>/?)>", RegexOptions.Compiled);
        private static readonly Regex DisplayNoneRegex = new(@"\bstyle\s*=\s*(""[^""]*\bdisplay\s*:\s*none\b[^""]*""|'[^']*\bdisplay\s*:\s*none\b[^']*')", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex TableSpaceRegex = new(@"(?<=<(/?(table|thead|tbody|tfoot|tr|td|th)\b[^>]*)>)\s+(?=</?(table|thead|tbody|tfoot|tr|td|th)\b)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private static readonly string[] VoidElements = ["area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "source", "track", "wbr"];

        /// <summary>
        /// Removes the elements (with their content) whose inline style hides them (<c>display:none</c>).
        /// </summary>
        /// <param name="html">The HTML.</param>
        public static string RemoveDisplayNoneHtmlElements(string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;
            var result = new StringBuilder(html.Length);
            var position = 0;
            for (var match = StartTagRegex.Match(html, position); match.Success; match = StartTagRegex.Match(html, position))
            {
                if (!DisplayNoneRegex.IsMatch(match.Groups["attributes"].Value))
                {
                    result.Append(html, position, match.Index + match.Length - position);
                    position = match.Index + match.Length;
                    continue;
                }
                result.Append(html, position, match.Index - position);
                var name = match.Groups["name"].Value;
                var end = match.Index + match.Length;
                if (match.Groups["selfClosing"].Length == 0 && Array.IndexOf(VoidElements, name.ToLowerInvariant()) < 0)
                    end = FindEndTag(html, name, end);
                position = end;
            }
            result.Append(html, position, html.Length - position);
            return result.ToString();
        }

        /// <summary>
        /// Removes the white space between the tags of tables, rows and cells, which some mail readers show as empty lines.
        /// </summary>
        /// <param name="html">The HTML.</param>
        public static string CollapseTablesCells(string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;
            return TableSpaceRegex.Replace(html, "");
        }

        /// <summary>
        /// Finds the end of the element that starts before <paramref name="start"/> (after its end tag), counting nested elements of the same name;
        /// the end of the text when it is not closed.
        /// </summary>
        private static int FindEndTag(string html, string name, int start)
        {
            var tagRegex = new Regex($@"<(?<close>/?){Regex.Escape(name)}\b[^>]*?(?<selfClosing>/?)>", RegexOptions.IgnoreCase);
            var depth = 1;
            for (var match = tagRegex.Match(html, start); match.Success; match = match.NextMatch())
            {
                if (match.Groups["close"].Length > 0)
                    depth--;
                else if (match.Groups["selfClosing"].Length == 0)
                    depth++;
                if (depth == 0)
                    return match.Index + match.Length;
            }
            return html.Length;
        }
    }
}

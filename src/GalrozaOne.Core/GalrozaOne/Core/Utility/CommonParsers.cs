using Sprache;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GalrozaOne.Core.Utility
{
    /// <summary>
    /// Parsers
    /// </summary>
    public static class CommonParsers
    {
        /// <summary>
        /// Gets the value quote.
        /// </summary>
        /// <value>
        /// The value quote.
        /// </value>
        public static readonly Parser<char> ValueQuote = Parse.Char('"');

        /// <summary>
        /// Gets the value escape character.
        /// </summary>
        /// <value>
        /// The value escape.
        /// </value>
        public static readonly Parser<char> ValueEscape = Parse.Char('\\');

        /// <summary>
        /// Gets the value separator.
        /// </summary>
        /// <value>
        /// The value separator.
        /// </value>
        public static readonly Parser<char> ValueSeparator = Parse.Char(',');

        // this is not complete, really, but should cover most cases
        private static readonly HashSet<char> InvalidLiteralChars = new HashSet<char>(new[] { ' ', '"' });

        /// <summary>
        /// Quoted section
        /// </summary>
        public static readonly Parser<string> QuotedValueParser =
            input =>
            {
                // Fails without consuming input when the value is not quoted, so the XOr in
                // ValueParser can fall back to the literal parser.
                if (input.AtEnd || input.Current != '"')
                    return new ParseResult<string> { WasSuccessful = false, Remainder = input };
                // Set after a quote inside the value. The next character decides: another quote is
                // an escaped literal quote, anything else means the value ended.
                bool quoteHit = false;
                var sb = new StringBuilder();
                var beginning = input;
                // Skips the opening quote so it is not appended to the value.
                input = input.Advance();
                for (; !input.AtEnd; input = input.Advance())
                {
                    var current = input.Current;
                    if (quoteHit)
                    {
                        // A single quote closed the value. The remainder stays on the current
                        // character, so the separator is left for the caller.
                        if (current != '"')
                        {
                            var result = new ParseResult<string> { WasSuccessful = true, Remainder = input };
                            result.SetValue(sb.ToString());
                            return result;
                        }
                        // Doubled quote: for example "a""b" yields a"b.
                        sb.Append(current);
                        quoteHit = false;
                    }
                    else
                        if (current == '"')
                        quoteHit = true;
                    else
                        sb.Append(current);
                }

                // if the last char was a closing quote, we're fine
                if (quoteHit)
                {
                    // Input ended right after the closing quote, so the value is complete with
                    // nothing remaining.
                    var result = new ParseResult<string> { WasSuccessful = true, Remainder = input };
                    result.SetValue(sb.ToString());
                    return result;
                }
                // Unterminated quoted value: fail and restore the input to the opening quote.
                return new ParseResult<string> { WasSuccessful = false, Remainder = beginning };
            };

        /// <summary>
        /// Parser for comma separated values
        /// </summary>
        /// <returns></returns>
        public static readonly Parser<IEnumerable<string>> CommaSeparatedParser =
            from first in ValueParser(ValueSeparator)
            from others in Parse.Many(ValueSeparator.Then(_ => ValueParser(ValueSeparator)))
            select new[] { first }.Concat(others);

        /// <summary>
        /// Optionally quotes input (if quotes are necessary)
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns></returns>
        public static string EnquoteIfNecessary(string s)
        {
            // Null passes through unchanged.
            if (s == null)
                return null;
            // empty quote if empty
            if (s.Length == 0)
                return "\"\"";
            // quote if necessary
            if (s.Any(InvalidLiteralChars.Contains) || s.Contains(','))
                return "\"" + s.Replace("\"", "\"\"") + "\"";
            // A value with no space, no quote and no comma is returned as is.
            return s;
        }

        /// <summary>
        /// Parser for literal (unquoted) value characters
        /// </summary>
        /// <returns></returns>
        public static Parser<char> LiteralContentParser<T>(Parser<T> separator) =>
            Parse.Except(Parse.Except(Parse.AnyChar, separator), Parse.WhiteSpace);

        /// <summary>
        /// Parser for literal (unquoted) values
        /// </summary>
        /// <returns></returns>
        public static Parser<string> LiteralValueParser<T>(Parser<T> separator) =>
            Parse.Token(Parse.Text(Parse.Many(LiteralContentParser(separator))));


        /// <summary>
        /// Parser for escaped characters
        /// </summary>
        /// <returns></returns>
        public static Parser<char> Escaped(Parser<char> following)
            => from escape in ValueEscape
               from follow in following
               select follow;

        /// <summary>
        /// Parser for separated values
        /// </summary>
        /// <returns></returns>
        public static Parser<string> ValueParser<T>(Parser<T> separator) =>
            from value in Parse.XOr(QuotedValueParser, LiteralValueParser(separator))
            select value;

        /// <summary>
        /// Parse result
        /// </summary>
        private sealed class ParseResult<T> : IResult<T>
        {
            private T value;
            private string message;
            private IEnumerable<string> expectations;

            public T Value => value;

            public void SetValue(T newValue)
            {
                value = newValue;
            }

            public required bool WasSuccessful { get; init; }

            public string Message => message;

            public void SetMessage(string newMessage)
            {
                message = newMessage;
            }

            public IEnumerable<string> Expectations => expectations;

            public void SetExpectations(IEnumerable<string> newExpectations)
            {
                expectations = newExpectations;
            }

            public required IInput Remainder { get; init; }
        }
    }
}

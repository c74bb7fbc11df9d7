/*
 * Parses and writes comma-separated values in which each value is either wrapped in double quotes,
 * with a doubled quote standing for one quote, or a bare run of characters. CommaSeparatedParser
 * reads one value, then any number of separator-and-value pairs, and joins them into one sequence.
 * ValueParser tries QuotedValueParser first and uses the literal parser only when the quoted one
 * fails without consuming input. EnquoteIfNecessary produces text in the same quoting form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sprache;

namespace GalrozaOne.Core.Utility
{
    public static class CommonParsers
    {
        public static readonly Parser<char> ValueQuote = Parse.Char('"');
        public static readonly Parser<char> ValueEscape = Parse.Char('\\');
        public static readonly Parser<char> ValueSeparator = Parse.Char(',');
        private static readonly HashSet<char> escapedChars = [' ', '"'];

        /// <summary>
        /// Hand-written so that a doubled quote can be read as one quote; for example, "a""b",x
        /// yields a"b and leaves the remainder at the comma.
        /// </summary>
        public static readonly Parser<string> QuotedValueParser = new((input) =>
        {
            var current = input.AtEnd ? '\0' : input.Current;

            if (current != '"')
                return new XResult<string> { WasSuccessful = false, Remainder = input };

            var escape = false;
            var sql = new StringBuilder();
            var originalInput = input;

            input = input.Advance();

            while (!input.AtEnd)
            {
                current = input.Current;

                if (escape)
                {
                    // A quote followed by anything but another quote was the closing quote, so the
                    // value ends here and the current character is left unconsumed.
                    if (current != '"')
                        return new XResult<string> { Value = sql.ToString(), WasSuccessful = true, Remainder = input };

                    sql.Append(current);
                    escape = false;
                }
                else if (current == '"')
                {
                    escape = true;
                }
                else
                {
                    sql.Append(current);
                }

                input = input.Advance();
            }

            // Input ended right after a quote, which therefore closes the value.
            if (escape)
            {
                return new XResult<string> { Value = sql.ToString(), WasSuccessful = true, Remainder = input };
            }

            // No closing quote was found, so the parse fails and the original input is returned as
            // unconsumed.
            return new XResult<string> { Value = null, WasSuccessful = false, Remainder = originalInput };
        });

        /// <summary>
        /// Because Parse.Token trims them, whitespace around literal values is dropped.
        /// </summary>
        public static readonly Parser<IEnumerable<string>> CommaSeparatedParser =
                    from first in ValueParser(ValueSeparator)
                    from rest in Parse.Many(Parse.Then(ValueSeparator, _ => ValueParser(ValueSeparator)))
                    select new[] { first }.Concat(rest);

        public static string? EnquoteIfNecessary(string? s)
        {
            if (s == null)
                return null;
            // Only values holding a space, a quote or a comma need quoting.
            if (s.Length > 0)
                if (!s.Any(c => escapedChars.Contains(c) || c == ','))
                    return s;
            // An empty string is quoted as "" so that it still reads back as a value.
            return "\"" + s.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Literal characters exclude both the separator and whitespace, so a bare value can't
        /// contain inner spaces.
        /// </summary>
        public static Parser<char> LiteralContentParser<T>(Parser<T> separator) =>
            Parse.Except(Parse.Except(Parse.AnyChar, separator), Parse.WhiteSpace);

        public static Parser<string> LiteralValueParser<T>(Parser<T> separator) =>
            Parse.Token(Parse.Text(Parse.Many(LiteralContentParser(separator))));

        public static Parser<char> Escaped(Parser<char> following) => from _ in ValueEscape from rest in following select rest;

        public static Parser<string> ValueParser<T>(Parser<T> separator) =>
            Parse.XOr(QuotedValueParser, LiteralValueParser(separator)).Select(_ => _);

        /// <summary>
        /// Message and Expectations are never set by QuotedValueParser, so failures carry no
        /// message.
        /// </summary>
        private sealed class XResult<T> : IResult<T>
        {
            public T Value { get; init; }

            public required bool WasSuccessful { get; init; }

            public string Message { get; init; }

            public IEnumerable<string> Expectations { get; init; }

            public required IInput Remainder { get; init; }
        }
    }
}

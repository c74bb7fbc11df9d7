/*
 * Reads and writes JSON text for a token-based formatter base class. When writing, it emits keys,
 * scalars, dictionaries and arrays, and option flags control indentation, line breaks, spacing,
 * quote style, ASCII escaping and key ordering. Dictionary and array values write their own
 * brackets and hand their entries back to the base class's Serialize at depth + 1. When reading,
 * ReadToken skips whitespace and returns one token per call: a structural character, a quoted
 * string, or an unquoted literal that becomes null, bool, number or string. The options belong to
 * each instance, while the escaping tables and the indent cache are static and shared by all
 * instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using GalrozaOne.Utility;

namespace GalrozaOne.Serialization
{
    /// <seealso cref="GalrozaOne.Serialization.DataFormatter" />
    public class JsonFormatter : TokenDataFormatter
    {
        /// <summary>
        /// Set once in the constructor; every write and read path checks these flags, so one
        /// instance always formats and parses the same way.
        /// </summary>
        private readonly JsonFormatterOptions _options;

        private static readonly StringEscaping DoubleQuotesEscaping = new(@"\""", @"\\");
        private static readonly StringEscaping SingleQuoteEscaping = new(@"\'", @"\\");
        /// <summary>
        /// With <see cref="JsonFormatterOptions.ASCII"/>, characters from 0x7F up are also escaped, as \uXXXX.
        /// </summary>
        private static readonly StringEscaping AsciiDoubleQuotesEscaping = CreateAsciiEscaping('"');
        private static readonly StringEscaping AsciiSingleQuoteEscaping = CreateAsciiEscaping('\'');

        /// <summary>
        /// Escapes the quote and each of the 65,409 characters from 0x7F through char.MaxValue.
        /// Backslash, the quote, \b, \f, \n, \r and \t keep their short forms, and other escaped
        /// characters get the "u" prefix.
        /// </summary>
        private static StringEscaping CreateAsciiEscaping(char quote) =>
            new('\\', escapeControls: true,
                mustEscape: quote + new string(Enumerable.Range(0x7F, char.MaxValue - 0x7F + 1).Select(c => (char)c).ToArray()),
                knownEscapes: new Dictionary<char, string>
                {
                    { '\\', "\\" }, { quote, quote.ToString() }, { '\b', "b" }, { '\f', "f" }, { '\n', "n" }, { '\r', "r" }, { '\t', "t" },
                },
                escapeUnicodePrefix: "u");

        /// <summary>
        /// Under MinimalQuotes these characters force quoting, and while reading they end an
        /// unquoted token.
        /// </summary>
        private static readonly char[] SpecialCharacters = ['{', '}', '[', ']', ':', ',', '"', '\'', '\\', '/', '\b', '\f', '\n', '\r', '\t'];

        /// <summary>
        /// Indent strings keyed by depth, shared by all instances and threads; it gains one entry
        /// per new depth and is never cleared.
        /// </summary>
        private static readonly IDictionary<int, string> Indentations = new Dictionary<int, string>();

        public JsonFormatter(JsonFormatterOptions options = JsonFormatterOptions.None)
        {
            _options = options;
        }

        private StringEscaping GetStringEscaping()
        {
            // The SingleQuotes and ASCII flags together pick one of the four static escapings.
            var singleQuotes = (_options & JsonFormatterOptions.SingleQuotes) == JsonFormatterOptions.SingleQuotes;
            if ((_options & JsonFormatterOptions.ASCII) != 0)
                return singleQuotes ? AsciiSingleQuoteEscaping : AsciiDoubleQuotesEscaping;
            return singleQuotes ? SingleQuoteEscaping : DoubleQuotesEscaping;
        }

        private char GetQuote()
        {
            return (_options & JsonFormatterOptions.SingleQuotes) == JsonFormatterOptions.SingleQuotes ? '\'' : '"';
        }

        public override string MimeType => "application/json";

        private string GetIndent(int depth)
        {
            // NoSpace removes all indentation, not only the space after a key's colon.
            if ((_options & JsonFormatterOptions.NoSpace) != 0)
                return "";
            lock (Indentations)
            {
                // Depth 3 builds six spaces once; later calls at that depth reuse the cached
                // string.
                if (!Indentations.TryGetValue(depth, out var indent))
                {
                    var sb = new StringBuilder();
                    for (var i = 0; i < depth; i++)
                        sb.Append("  ");
                    Indentations[depth] = indent = sb.ToString();
                }

                return indent;
            }
        }

        private void LineBreak(TextWriter outputTextWriter)
        {
            if ((_options & JsonFormatterOptions.NoNewLine) != 0)
                return;
            outputTextWriter.WriteLine();
        }

        /// <summary>
        /// Each element gets a line break after it, with a comma before the break unless it is the
        /// last; for three elements this writes ",\n", ",\n", "\n".
        /// </summary>
        protected override void SerializeSeparator(TextWriter outputTextWriter, bool isFinal, int depth)
        {
            if (!isFinal)
                outputTextWriter.Write(",");
            LineBreak(outputTextWriter);
        }

        protected override void SerializeKey(TextWriter outputTextWriter, [AllowNull] string key, int depth)
        {
            outputTextWriter.Write(GetIndent(depth));
            // A null key writes only the indentation, so the value follows at this depth with no
            // name.
            if (key == null) return;
            outputTextWriter.Write(GetQuote());
            outputTextWriter.Write(GetStringEscaping().Escape(key));
            var quote = GetQuote();
            outputTextWriter.Write($@"{quote}:");
            if ((_options & JsonFormatterOptions.NoSpace) == 0)
                outputTextWriter.Write(' ');
        }

        protected override void SerializeNullValue(TextWriter outputTextWriter, int depth)
        {
            outputTextWriter.Write("null");
        }

        protected override void SerializeValue(TextWriter outputTextWriter, bool value, int depth)
        {
            outputTextWriter.Write(value ? "true" : "false");
        }

        protected override void SerializeValue(TextWriter outputTextWriter, decimal value, int depth)
        {
            // Invariant culture keeps '.' as the decimal separator whatever the thread culture is,
            // so 1.5m is written as 1.5.
            outputTextWriter.Write(value.ToString(CultureInfo.InvariantCulture));
        }

        protected override void SerializeValue(TextWriter outputTextWriter, string? value, int depth)
        {
            var escapedValue = GetStringEscaping().Escape(value);
            // Quotes are left out only when MinimalQuotes is set, the escaped text contains no
            // special character, and the value is non-empty. For example, hello is written bare,
            // a:b is quoted, and an empty string stays "" so it never disappears.
            var surroundWithQuotes = (_options & JsonFormatterOptions.MinimalQuotes) != JsonFormatterOptions.MinimalQuotes
                || escapedValue.IndexOfAny(SpecialCharacters) >= 0
                || value.IsNullOrEmpty();
            if (surroundWithQuotes)
                outputTextWriter.Write(GetQuote());
            outputTextWriter.Write(escapedValue);
            if (surroundWithQuotes)
                outputTextWriter.Write(GetQuote());
        }

        protected override void SerializeValue(TextWriter outputTextWriter, IEnumerable<KeyValuePair<string, object?>> value, int depth)
        {
            // The brace starts on its own indented line; when NoNewLine and NoSpace are both set,
            // no breaks or indents appear.
            LineBreak(outputTextWriter);
            outputTextWriter.Write(GetIndent(depth));
            outputTextWriter.Write("{");
            LineBreak(outputTextWriter);
            // Keys are sorted with the default string comparer before the entries are handed on.
            if (_options.HasAny(JsonFormatterOptions.OrderDictionaries))
                value = value.OrderBy(x => x.Key);
            // Entries go one level deeper, and the closing brace goes back to this depth with no
            // break after it, which leaves the break to the enclosing separator.
            Serialize(outputTextWriter, value, depth + 1);
            outputTextWriter.Write(GetIndent(depth));
            outputTextWriter.Write("}");
        }

        protected override void SerializeValue(TextWriter outputTextWriter, IEnumerable value, int depth)
        {
            LineBreak(outputTextWriter);
            outputTextWriter.Write(GetIndent(depth));
            outputTextWriter.Write("[");
            LineBreak(outputTextWriter);
            Serialize(outputTextWriter, value, depth + 1);
            outputTextWriter.Write(GetIndent(depth));
            outputTextWriter.Write("]");
        }

        protected override Token ReadToken(TextReader inputReader)
        {
            int charAsInt;
            char c;
            // Whitespace between tokens is skipped, and reaching the end of input here gives an
            // End token.
            do
            {
                charAsInt = inputReader.Read();
                if (charAsInt == -1)
                    return TokenType.End;
                c = (char)charAsInt;
            }
            while (char.IsWhiteSpace(c));
            // The two quote characters are both accepted whatever the options say, and any other
            // character starts an unquoted literal.
            switch (c)
            {
                case '{':
                    return TokenType.DictionaryStart;
                case '}':
                    return TokenType.DictionaryEnd;
                case '[':
                    return TokenType.ArrayStart;
                case ']':
                    return TokenType.ArrayEnd;
                case ':':
                    return TokenType.KeySeparator;
                case ',':
                    return TokenType.ValueSeparator;
                case '"':
                case '\'':
                    return ReadQuotedString(inputReader, c);
                default:
                    return ReadUnquotedString(c.ToString(), inputReader);
            }
        }

        private Token ReadUnquotedString(string initialSegment, TextReader reader)
        {
            var sb = new StringBuilder(initialSegment);
            while (true)
            {
                // Peek leaves the stopping character in the reader so that it becomes the next
                // token: 42, gives the number 42 and then a ValueSeparator.
                var next = reader.Peek();
                if (next == -1)
                    break;
                var chr = (char)next;
                if (SpecialCharacters.Contains(chr) || char.IsControl(chr) || char.IsWhiteSpace(chr))
                    break;
                sb.Append(chr);
                reader.Read();
            }

            return SetStringOrLiteralToken(sb.ToString());
        }

        private Token SetStringOrLiteralToken(string s)
        {
            // Literals are matched case-insensitively, so NULL and True are accepted.
            if (string.Equals(s, "null", StringComparison.OrdinalIgnoreCase))
                return new Token(TokenType.Null, null);
            if (string.Equals(s, "true", StringComparison.OrdinalIgnoreCase))
                return new Token(TokenType.Bool, true);
            if (string.Equals(s, "false", StringComparison.OrdinalIgnoreCase))
                return new Token(TokenType.Bool, false);
            // Numbers are tried before strings, so an unquoted 12 becomes a Number token.
            // NumberStyles.Any also accepts forms such as 1,000, which gives 1000.
            if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var decimalValue))
                return new Token(TokenType.Number,  decimalValue);
            // Any other unquoted text becomes a string after unescaping.
            return new Token(TokenType.String, GetStringEscaping().Unescape(s));
        }

        private Token ReadQuotedString(TextReader reader, char quoteChar)
        {
            var sb = new StringBuilder();
            var inEscape = false;

            while (true)
            {
                var nextChar = reader.Read();
                // If input ends before the closing quote, End is returned and the text read so far
                // is dropped.
                if (nextChar == -1)
                    return TokenType.End;
                var chr = (char)nextChar;
                // An escape is kept as backslash plus character in the buffer and is decoded only
                // by Unescape at the end. An escaped quote therefore does not end the string:
                // 'a\'b' buffers a\'b.
                if (chr == '\\' && !inEscape)
                {
                    inEscape = true;
                }
                else
                {
                    if (chr == quoteChar && !inEscape)
                        break;
                    if (inEscape)
                    {
                        sb.Append('\\');
                        inEscape = false;
                    }

                    sb.Append(chr);
                }
            }

            // Decoding uses the escaping chosen by the options, not one chosen by the quote that
            // opened the string.
            return new Token(TokenType.String, GetStringEscaping().Unescape(sb.ToString()));
        }
    }
}

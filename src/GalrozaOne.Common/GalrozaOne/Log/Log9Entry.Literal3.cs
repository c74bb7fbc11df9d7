using System.Collections.Immutable;
using System.Globalization;
using GalrozaOne.Dimensional;
using GalrozaOne.Utility;

namespace GalrozaOne.Log;

public partial class Log9Entry
{
    /// <summary>
    /// Literal parser in the form <c>@UTCTIME EVENT LEVEL KIND[ GROUP[ VALUE_NAME VALUE_DECLARATION VALUE_DIMENSIONS]...]</c>
    /// </summary>
    protected sealed class Literal3Parser(string literal)
    {
        /// <summary>
        /// Literal.
        /// </summary>
        private readonly string _literal = literal;

        /// <summary>
        /// Event.
        /// </summary>
        private Log9Event? _event;

        /// <summary>
        /// Gets the time.
        /// </summary>
        /// <exception cref="System.FormatException">Unknown literal</exception>
        public DateTimeOffset Time
        {
            get
            {
                // Substring(1) drops the leading '@' before unescaping.
                var literalTimePart = GetPart(0).Substring(1);
                var dateString = LiteralEscaping.Unescape(literalTimePart);
                try
                {
                    return DateTimeOffset.ParseExact(dateString, "O", CultureInfo.InvariantCulture);
                }
                catch (Exception exception)
                {
                    // The literal and both date forms are attached for diagnosis. Then `throw;`
                    // rethrows with the original stack.
                    exception.Data["Literal"] = _literal;
                    exception.Data["RawDatePart"] = literalTimePart;
                    exception.Data["DatePart"] = dateString;
                    throw;
                }

            }
        }

        /// <summary>
        /// Gets the event.
        /// </summary>
        public Log9Event Event => _event ??= Log9Event.FromString(LiteralEscaping.Unescape(GetPart(1)));

        /// <summary>
        /// Gets the level.
        /// </summary>
        public Log9Level Level => ParseLevel(LiteralEscaping.Unescape(GetPart(2)));

        /// <summary>
        /// Gets the type.
        /// </summary>
        public Log9Kind Kind => ParseKind(LiteralEscaping.Unescape(GetPart(3)));

        /// <summary>
        /// Gets the group.
        /// </summary>
        public Log9Group? Group => GetGroup();

        /// <summary>
        /// Gets the values.
        /// </summary>
        public ImmutableDictionary<string, AnyValue> Values => GetValues(GetParts(5).Select(LiteralEscaping.Unescape)).ToImmutableDictionary(a => a.Key, a => a.Value, LiteralComparer.Instance);

        /// <summary>
        /// Determines whether this instance can parse the specified literal.
        /// </summary>
        /// <param name="literal">The literal.</param>
        /// <returns>
        ///   <c>true</c> if this instance can parse the specified literal; otherwise, <c>false</c>.
        /// </returns>
        public static bool CanParse(string literal) => literal.FirstOrDefault() == '@';

        /// <summary>
        /// Gets the part at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        /// <exception cref="System.FormatException">Unknown literal</exception>
        private string GetPart(int index)
        {
            var literal = _literal;
            // a little optimization, avoiding array (even temporary)
            static Range? FirstRange(IEnumerable<Range> ranges) => ranges.Select(r => r as Range?).FirstOrDefault();
            // If the literal has fewer tokens than index + 1, this is a FormatException.
            var range = FirstRange(literal.SplitRanges(' ').Skip(index))
                        ?? throw new FormatException("Unknown literal");
            (var start, var length) = range.GetOffsetAndLength(literal.Length);
            return literal.Substring(start, length);
        }

        /// <summary>
        /// Gets the parts from the specified index.
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <returns></returns>
        private IEnumerable<string> GetParts(int startIndex) => _literal.SplitRanges(' ').Skip(startIndex).Select(GetSpanString);

        /// <summary>
        /// Gets the group.
        /// </summary>
        /// <returns></returns>
        private Log9Group? GetGroup()
        {
            // A literal with only four tokens has no group.
            if (!GetParts(4).Any())
                return null;
            return Log9Group.FromString(GetFromString(LiteralEscaping.Unescape(GetPart(4))));
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString() => _literal;

        /// <summary>
        /// Determines whether the literals are equal.
        /// </summary>
        /// <param name="parser">The parser.</param>
        public bool LiteralEquals(Literal3Parser parser) => _literal.Equals(parser._literal);

        /// <summary>
        /// Gets the hash code of the literal.
        /// </summary>
        public int GetLiteralHashCode() => _literal.GetHashCode();

        /// <summary>
        /// Safe version of <see cref="Range.GetOffsetAndLength(int)"/>
        /// </summary>
        /// <param name="range">The range to process.</param>
        /// <returns>A <see cref="String"/> at range.</returns>
        private string GetSpanString(Range range)
        {
            var literal = _literal;
            var stringLength = literal.Length;
            (var offset, var length) = range.GetOffsetAndLength(stringLength);
            return literal.Substring(offset, length);
        }
    }
}

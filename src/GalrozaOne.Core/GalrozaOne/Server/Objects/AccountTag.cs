using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text;
using GalrozaOne.Core.Utility;
using GalrozaOne.Drawing;
using Sprache;

namespace GalrozaOne.Server.Objects
{
    /// <summary>
    /// Represents an account tag (a label with a color).
    /// </summary>
    [Description("Account tag")]
    [DataContract(Name = "AccountTag")]
    public sealed class AccountTag : IEquatable<AccountTag>
    {
        /// <summary>
        /// The backing field.
        /// </summary>
        private string label;

        /// <summary>
        /// The backing field.
        /// </summary>
        private RgbColor color;

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountTag"/> class.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="color">The color.</param>
        public AccountTag(string label, RgbColor? color = null)
        {
            // A null label becomes an empty string and surrounding whitespace is dropped, so
            // equality never differs only by padding.
            Label = ((label ?? "").Trim());
            Color = color ?? DefaultColor;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountTag"/> class.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="color">The color.</param>
        public AccountTag(string label, string color)
        {
            Label = ((label ?? "").Trim());
            // A color string that RgbColor.FromString cannot read yields null here and falls back
            // to the default gray instead of failing.
            Color = RgbColor.FromString(color) ?? DefaultColor;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountTag" /> class as a copy of another one.
        /// </summary>
        /// <param name="copy">The instance to copy.</param>
        private AccountTag(AccountTag copy)
        {
            // Fields are copied directly, so the label is not trimmed again and the color is not
            // re-parsed.
            this.label = copy.label;
            this.color = copy.color;
        }

        /// <summary>
        /// The default color for tags.
        /// </summary>
        private static readonly RgbColor DefaultColor = KnownColors.Gray;

        /// <summary>
        /// The visible character parser (no tabs).
        /// </summary>
        private static readonly Parser<string> visibleCharacters = CommonParsers.QuotedValueParser.XOr(Parse.CharExcept('\t').Many().Text());

        /// <summary>
        /// The visual character parser.
        /// </summary>
        private static readonly Parser<string> visualCharacters = Parse.CharExcept('\n').Many().Text();

        /// <summary>
        /// The parser.
        /// </summary>
        private static readonly Parser<AccountTag> Parser = from label in visibleCharacters
                                                            from otherPart in Parse.Char('\t').Then(_ => visualCharacters).Optional()
                                                            select new AccountTag(label, otherPart.IsDefined ? otherPart.Get() : "#808080");

        /// <summary>
        /// Gets type of this instance.
        /// </summary>
        private Type type => typeof(AccountTag);


        /// <summary>
        /// Gets the label.
        /// </summary>
        [Description("Tag label")]
        [DataMember(Name = "Label")]
        public string Label { get => label; set => label = value; }

        /// <summary>
        /// Gets the color.
        /// </summary>
        [Description("Tag color")]
        [DataMember(Name = "Color")]
        public RgbColor Color { get => color; set => color = value; }

        /// <summary>
        /// Tries to parse.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <param name="tag">The tag.</param>
        /// <returns></returns>
        public static bool TryParseLine(string line, out AccountTag tag)
        {
            // The out value is null on every false return.
            tag = null;
            // A null line is treated as empty, and trimming here also strips a trailing newline or
            // carriage return before parsing.
            line = (line ?? "").Trim();
            if (string.IsNullOrWhiteSpace(line))
                return false;
            // End() makes the whole line count: any trailing text the grammar does not consume
            // makes the parse fail instead of being ignored.
            var parsingResult = Parser.End().TryParse(line);
            if (!parsingResult.WasSuccessful)
                return false;
            tag = parsingResult.Value;
            return true;
        }

        /// <summary>
        /// Converts to storage line (ready to save in a single-line file).
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <returns></returns>
        public static string ToStorageLine(AccountTag tag)
        {
            // The label and the hex color are joined by one tab, which the parser reads as the
            // separator; quoting as needed keeps a tab inside the label from splitting the line
            // early.
            return CommonParsers.EnquoteIfNecessary(tag.Label) + "\t" + CommonParsers.EnquoteIfNecessary(tag.Color.ToHexString(false));
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // The output has the form "AccountTag { Label = x, Color = y }", matching the layout
            // records produce.
            var stringBuilder = new StringBuilder("AccountTag");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder))
                stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            // Throws InsufficientExecutionStackException instead of overflowing the stack when
            // printing nests deeply.
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Label = ");
            builder.Append(Label);
            builder.Append(", Color = ");
            builder.Append(Color.ToString());
            return true;
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(AccountTag left, AccountTag right) => !(left == right);

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(AccountTag left, AccountTag right)
        {
            // Reference equality covers both sides being null, so two null tags compare equal.
            if ((object)left == right)
                return true;
            if ((object)left == null)
                return false;
            // Here left is known to be non-null, so the comparison goes through the typed Equals,
            // which handles a null right.
            return (left!).Equals(right);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiply-and-add wrap on overflow instead of throwing; the
                // type, label and color are folded in the same order Equals compares them.
                return (EqualityComparer<Type>.Default.GetHashCode(type) * -1521134295 +
                    EqualityComparer<string?>.Default.GetHashCode(label)) * -1521134295 +
                    EqualityComparer<RgbColor>.Default.GetHashCode(color);
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object? obj) => Equals(obj as AccountTag);

        public bool Equals(AccountTag? other)
        {
            if ((object)this == other)
                return true;
            if ((object)(other) == null)
                return false;
            // The label comparison is ordinal and case-sensitive, so "Work" and "work" are
            // different tags.
            if (type == other.type
                && EqualityComparer<string?>.Default.Equals(label, other.label)
                && EqualityComparer<RgbColor>.Default.Equals(color, other.color))
                return true;
            return false;
        }

        /// <summary>
        /// Returns a new instance with the same label and color; both properties stay settable, so
        /// the copy can change apart from the original.
        /// </summary>
        public AccountTag Clone() => new AccountTag(this);
    }
}

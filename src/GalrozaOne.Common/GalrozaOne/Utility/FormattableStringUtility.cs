namespace GalrozaOne.Utility
{
    using System.Collections.Generic;
    using GalrozaOne.Text;
    using System.Linq;
    using System;
    using System.Text.RegularExpressions;
    using System.Runtime.CompilerServices;

    /// <summary>
    ///     String extensions for <see cref="FormattableString"/>
    /// </summary>
    public static class FormattableStringUtility
    {
        /// <summary>
        /// Matches "{n}", "{n,alignment}", "{n:format}" or "{n,alignment:format}" so the index can be shifted while the alignment and format parts are kept.
        /// </summary>
        private static readonly Regex ArgumentRenumberingRegex = RegexFactory.Create(@"(?<prefix>\{)(?<index>\d+)(?<suffix>(\,[^\}\:]+)?(\:[^\}]+)?\})", RegexOptions.Compiled);

        /// <summary>
        ///     Concatenates two <see cref="FormattableString"/>, supporting <c>null</c>
        /// </summary>
        /// <param name="a">The first <see cref="FormattableString"/>.</param>
        /// <param name="b">The second.</param>
        public static FormattableString Concat(this FormattableString a, FormattableString b)
        {
            if (a == null || a.Format == "")
                return b;
            if (b == null || b.Format == "")
                return a;
            // The arguments of b come after those of a, so b's indexes move up by a's count: "{0}"
            // becomes "{2}" when a has two arguments.
            var ac = a.ArgumentCount;
            // With no arguments in a, b's indexes already line up and need no renumbering.
            if (ac == 0)
                return FormattableStringFactory.Create(a.Format + b.Format, b.GetArguments());
            var bf = ArgumentRenumberingRegex.Replace(b.Format, m => m.Groups["prefix"].Value + (int.Parse(m.Groups["index"].Value) + ac).ToNeutralString() + m.Groups["suffix"].Value);
            return FormattableStringFactory.Create(a.Format + bf, a.GetArguments().Concat(b.GetArguments()).ToArray());
        }

        /// <summary>
        ///     Concatenates three <see cref="FormattableString"/>, supporting <c>null</c>
        /// </summary>
        public static FormattableString Concat(this FormattableString a, FormattableString b, FormattableString c)
        {
            return a.Concat(b).Concat(c);
        }

        /// <summary>
        ///     As <see cref="string.Join(string, IEnumerable{string})"/>, supporting <see cref="FormattableString"/>
        /// </summary>
        public static FormattableString Concat(this IEnumerable<FormattableString> cc)
        {
            // Starting from null works because Concat returns the other operand when one side is
            // null or empty.
            return cc.Aggregate((FormattableString)null, Concat);
        }

        /// <summary>
        ///     Pads right a <see cref="FormattableString"/>, Supports <c>null</c>
        /// </summary>
        public static FormattableString PadRight(this FormattableString a, int totalWidth, char paddingChar = ' ')
        {
            if (a == null)
                return FormattableStringFactory.Create("".PadRight(totalWidth, paddingChar));
            // The format is padded by the width the arguments add or take away when formatted, so
            // the final text reaches totalWidth.
            var width = totalWidth - (a.ToString().Length - a.Format.Length);
            return FormattableStringFactory.Create(a.Format.PadRight(width, paddingChar), a.GetArguments());
        }

        /// <summary>
        ///     Joins the specified string collection.
        /// </summary>
        public static FormattableString Join(this IEnumerable<FormattableString> cc, string separator)
        {
            var formattableSeparator = FormattableStringFactory.Create(separator);
            // The separator is left out before the first item only, because a is still null then.
            return cc.Aggregate((FormattableString)null, (a, b) => a.Concat(a == null ? null : formattableSeparator, b));
        }
    }
}

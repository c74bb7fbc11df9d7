/*
 * Converts account tags to and from single text lines laid out as label, tab, colour. TryParseLine
 * trims the line and requires all of it to match. ToStorageLine writes the label and the colour's
 * hex string in that layout, quoting either where CommonParsers finds it necessary.
 */
using GalrozaOne.Core.Utility;
using GalrozaOne.Drawing;
using GalrozaOne.Server.Objects;
using Sprache;
using System;

namespace GalrozaOne.Core.Account
{
    public static class AccountTagParser
    {
        static readonly Parser<string> LabelParser = Parse.XOr(
            CommonParsers.QuotedValueParser,
            Parse.Text(Parse.Many(Parse.CharExcept('\t'))));
        static readonly Parser<string> ColorParser = Parse.Text(Parse.Many(Parse.CharExcept('\n')));

        static readonly Parser<AccountTag> TagParser =
            from label in LabelParser
            from color in Parse.Optional(Parse.Char('\t').Then(c => ColorParser))
            select new AccountTag(
                label,
                color.IsDefined ? color.Get() : "#808080"
                );

        public static bool TryParseLine(string line, out AccountTag tag)
        {
            tag = null;
            // Trim also strips a trailing tab, so 'Work\t' becomes 'Work' and gets the default
            // '#808080'. A null line is treated as empty and returns false.
            var trimmedLine = (line ?? "").Trim();
            if (string.IsNullOrWhiteSpace(trimmedLine)) return false;
            var result = Parse.End(TagParser).TryParse(trimmedLine);
            if (result.WasSuccessful)
                tag = result.Value;
            return result.WasSuccessful;
        }

        public static string ToStorageLine(AccountTag tag)
        {
            return CommonParsers.EnquoteIfNecessary(tag.Label) + "\t" + CommonParsers.EnquoteIfNecessary(tag.Color.ToHexString());
        }
    }
}

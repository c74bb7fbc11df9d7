/*
 * Extension that turns a phrase into a sentence according to SentenceFlags: it can capitalize the
 * first visible letter, strip a trailing dot, or force one.
 */
using GalrozaOne.Utility;
using System;

namespace GalrozaOne.Localization
{
    public static class LocalizationUtility
    {
        public static string ToStandaloneSentence(this string s, SentenceFlags flags = SentenceFlags.Default)
        {
            // Null and empty strings are returned unchanged, which keeps the indexing below in
            // range.
            if (s.IsNullOrEmpty())
                return s;
            return CreateSentence(s, flags);
        }

        private static string CreateSentence(string s, SentenceFlags flags)
        {
            if (flags.HasAny(SentenceFlags.CapitalizeFirstLetter))
            {
                var firstLetterIndex = 0;
                while (firstLetterIndex < s.Length - 1 && char.GetUnicodeCategory(s[firstLetterIndex]) == System.Globalization.UnicodeCategory.Format) firstLetterIndex++;
                if (char.IsLower(s[firstLetterIndex]))
                    s = s.Substring(0, firstLetterIndex) + char.ToUpper(s[firstLetterIndex]) + s.Substring(firstLetterIndex + 1);
            }
            if (flags.HasAny(SentenceFlags.RemoveEndDot) && s.EndsWith("."))
                s = s.TrimEnd(".", StringComparison.Ordinal);
            // Checked after the removal step, so if both flags are set the string still ends with
            // a dot.
            if (flags.HasAny(SentenceFlags.ForceEndDot) && !s.EndsWith("."))
                s += ".";
            return s;
        }
    }
}

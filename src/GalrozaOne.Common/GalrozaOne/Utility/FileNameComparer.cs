/*
 * Orders file names so that a leading run of digits compares by numeric value. Each name becomes a
 * sort key with that number zero-padded, and the keys are compared as strings.
 */
namespace GalrozaOne.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// File name sorting, with leading numbers compared by value
    /// </summary>
    public class FileNameComparer : IComparer<string>
    {
        private readonly bool ignoreCase;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileNameComparer"/> class.
        /// </summary>
        public FileNameComparer(bool ignoreCase = true)
        {
            this.ignoreCase = ignoreCase;
        }

        private static IComparer<string> @default;
        /// <summary>
        /// Gets the default <see cref="FileNameComparer"/> (<c>ignoreCase==true</c>)
        /// </summary>
        public static IComparer<string> Default => @default ?? (@default = new FileNameComparer());

        /// <summary>
        /// Sorting key
        /// </summary>
        public static string GetSortKey(string key)
        {
            // Empty names and names that do not start with a digit are their own key.
            if (key.Length == 0 || !char.IsDigit(key[0]))
                return key;
            try
            {
                var numberLength = EnumerableExtensions.IndexOf(key, c => !char.IsDigit(c));
                long number;
                string s;
                // Up to 18 digits always fit in a long. Longer runs, and all-digit names, are
                // parsed whole, and that parse falls back to the unchanged key when text follows
                // the digits or the value overflows.
                if (numberLength.HasValue && numberLength.Value < 19 /* long */)
                {
                    number = long.Parse(key.Substring(0, numberLength.Value));
                    s = key.Substring(numberLength.Value);
                }
                else
                {
                    number = long.Parse(key);
                    s = "";
                }
                // The number is padded to 18 digits, so "7b" becomes "000000000000000007b" and
                // "12a" becomes "000000000000000012a", and "7b" sorts first.
                return number.ToString("000000000000000000") + s;
            }
            catch (OverflowException)
            {
            }
            catch (FormatException)
            {
            }
            return key;
        }

        int IComparer<string>.Compare(string a, string b)
        {
            // Both keys use invariant-culture comparison, and case is ignored or not as set in the
            // constructor.
            return string.Compare(GetSortKey(a), GetSortKey(b), ignoreCase, CultureInfo.InvariantCulture);
        }
    }
}

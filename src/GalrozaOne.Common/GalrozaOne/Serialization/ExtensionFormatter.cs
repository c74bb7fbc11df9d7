using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalrozaOne.Text;
using GalrozaOne.Utility;

namespace GalrozaOne.Serialization
{
    /// <summary>
    /// A formatter that supports extension list [extension1,extension3,...]
    /// </summary>
    /// <seealso cref="GalrozaOne.Serialization.IniFormatter" />
    public class ExtensionFormatter : IniFormatter
    {
        /// <summary>
        /// Serializes specified dictionary.
        /// </summary>
        /// <param name="streamWriter">The stream writer.</param>
        /// <param name="dictionary">The dictionary.</param>
        /// <exception cref="System.NotSupportedException">Not supported now</exception>
        protected override void Serialize(TextWriter streamWriter, IEnumerable<KeyValuePair<string, string>> dictionary)
            => throw new NotSupportedException("Not supported now");

        /// <summary>
        /// Parses the specified value.
        /// If starts with "[" and ends with "]" loop over item and call <see cref="Parse"/> on each item.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// A string or object[] <see cref="object" />
        /// </returns>
        protected override object Parse(string value)
        {
            if (value == null)
                return null;
            // Strips the outer brackets and parses each comma item recursively. For example, "[a,
            // 'b']" gives { "a", "b" }. Nested lists are not supported because splitting ignores
            // brackets, and "[]" gives an array holding one empty string.
            if (value.StartsWith("[") && value.EndsWith("]"))
                return ParseList(value.Substring(1, value.Length - 1 - 1));
            // Surrounding whitespace is removed before quotes are trimmed, so quoted values keep
            // any spaces inside the quotes.
            return value.Trim().TrimQuotes();
        }

        /// <summary>
        /// Parse values from a list.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private object ParseList(string value)
            => value.Split(',').Select(Parse).ToArray();
    }
}

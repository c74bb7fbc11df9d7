using System;
using System.Collections.Generic;
using System.IO;

namespace GalrozaOne.Serialization
{
    /// <summary>
    /// Reads "key: value" text, as written by the configuration sources, and "key=value" text, as written for strategies:
    /// <code>
    /// key: value1
    ///  : value2
    /// other=value
    /// </code>
    /// The key ends at the first ':' or '='. A line with no key before its separator, or with no separator, continues
    /// the key above it (a value of several lines). Empty lines and comments ('#' or ';') have no key.
    /// </summary>
    public class KeyValueFormatter
    {
        /// <summary>
        /// The separator between key and value
        /// </summary>
        public const char Separator = ':';

        /// <summary>
        /// The separators that end a key
        /// </summary>
        private static readonly char[] Separators = [Separator, '='];

        /// <summary>
        /// Reads the lines, one by one: key (null for a line without key), value, the line as read, and its index.
        /// </summary>
        /// <param name="textReader">The text reader.</param>
        /// <returns></returns>
        public IEnumerable<(string Key, string Value, string Literal, int Index)> ReadLines(TextReader textReader)
        {
            string? currentKey = null;
            for (var index = 0; ; index++)
            {
                var line = textReader.ReadLine();
                if (line == null)
                    yield break;
                var (key, value) = ParseLine(line, currentKey);
                currentKey = key;
                yield return (key, value, line, index);
            }
        }

        /// <summary>
        /// Reads the values by key; a key found on several lines gets its values joined by new lines, in order.
        /// Keys are compared without regard to case; the first spelling is kept.
        /// </summary>
        /// <param name="textReader">The text reader.</param>
        /// <returns></returns>
        public IEnumerable<KeyValuePair<string, string>> Read(TextReader textReader)
        {
            var keys = new List<string>();
            var values = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var (key, value, _, _) in ReadLines(textReader))
            {
                if (key == null)
                    continue;
                if (!values.TryGetValue(key, out var keyValues))
                {
                    values[key] = keyValues = new List<string>();
                    keys.Add(key);
                }
                keyValues.Add(value);
            }
            foreach (var key in keys)
                yield return new KeyValuePair<string, string>(key, string.Join("\n", values[key]));
        }

        /// <summary>
        /// Parses one line.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <param name="previousKey">The key of the line above (for continuation lines).</param>
        /// <returns></returns>
        private static (string Key, string Value) ParseLine(string line, string? previousKey)
        {
            var trimmedLine = line.TrimStart();
            if (trimmedLine.Length == 0 || trimmedLine[0] == '#' || trimmedLine[0] == ';')
                return (null!, null!);
            var separatorIndex = trimmedLine.IndexOfAny(Separators);
            if (separatorIndex < 0)
                return previousKey == null ? (null!, null!) : (previousKey, trimmedLine.Trim());
            var key = trimmedLine.Substring(0, separatorIndex).Trim();
            var value = trimmedLine.Substring(separatorIndex + 1).Trim();
            if (key.Length == 0)
            {
                // a continuation line belongs to the key above it; without one, it is a free line
                if (previousKey == null)
                    return (null!, null!);
                key = previousKey;
            }
            return (key, value);
        }
    }
}

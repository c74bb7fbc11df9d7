using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalrozaOne.IO;
using GalrozaOne.Text;
using GalrozaOne.Utility;

namespace GalrozaOne.Serialization
{
    /// <summary>
    /// A really simple ".ini" formatter
    /// </summary>
    /// <seealso cref="Serialization.IDataFormatter" />
    public class IniFormatter : IDataFormatter
    {
        /// <summary>
        /// The separator
        /// </summary>
        public const char Separator = '=';

        /// <summary>
        /// Gets the MIME type.
        /// </summary>
        /// <value>
        /// The MIME type.
        /// </value>
        public string MimeType { get { return "text/plain"; } }

        /// <summary>
        /// Serializes the specified item.
        /// </summary>
        /// <param name="outputStream">The stream.</param>
        /// <param name="item">The item.</param>
        /// <param name="rootNodeName">Name of the root node (unused).</param>
        public void Serialize(Stream outputStream, object item, string rootNodeName = null)
        {
            var dictionary = (IDictionary<string, object>)item;
            // Retain keeps the caller's stream from being closed when the writer is disposed. The
            // writer flushes on dispose, so output is complete when this returns.
            using (var streamWriter = new StreamWriter(outputStream.Retain(), Encodings.UTF8NoBom))
                Serialize(streamWriter, dictionary.Select(kv => new KeyValuePair<string, string>(kv.Key, ValueToString(kv.Value))));
        }

        /// <summary>
        /// Serializes the specified dictionary.
        /// </summary>
        /// <param name="streamWriter">The stream writer.</param>
        /// <param name="dictionary">The dictionary.</param>
        protected virtual void Serialize(TextWriter streamWriter, IEnumerable<KeyValuePair<string, string>> dictionary)
        {
            foreach (var kv in dictionary)
                streamWriter.WriteLine($"{kv.Key}={kv.Value}");
        }

        /// <summary>
        /// Deserializes using specified stream.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <returns></returns>
        public (object Object, string RootNodeName) Deserialize(Stream inputStream)
        {
            using (var streamReader = new StreamReader(inputStream.Retain()))
                return (Deserialize(streamReader), null);
        }

        /// <summary>
        /// Converts specified value to proper string representation
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Converted string</returns>
        private static string ValueToString(object value)
            => value?.ConvertToString() ?? "";

        /// <summary>
        /// Deserializes using specified stream reader
        /// </summary>
        /// <param name="streamReader">The stream reader.</param>
        /// <returns></returns>
        protected virtual IDictionary<string, object> Deserialize(TextReader streamReader)
        {
            // Keys compare case-insensitively, and a repeated key keeps its last value.
            var dictionary = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (; ; )
            {
                var valueString = streamReader.ReadLine();
                if (valueString == null)
                    break;
                valueString = valueString.TrimStart();
                // ignore comment and empty lines
                if (!char.IsLetter(valueString.FirstOrDefault()))
                    continue;
                // Splits on the first '=' only, so a value may itself contain '='. For example,
                // "a=b=c" gives key "a" with value "b=c".
                var indexOfEqual = valueString.IndexOf(Separator);
                if (indexOfEqual < 0)
                    continue;
                var name = valueString.Substring(0, indexOfEqual).Trim();
                var value = valueString.Substring(indexOfEqual + 1).Trim();
                // An empty value becomes null before parsing, so "key=" stores null and not an
                // empty string.
                if (value == "")
                    value = null;
                dictionary[name] = Parse(value);
            }
            return dictionary;
        }

        /// <summary>
        /// Parses the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A value from the text</returns>
        protected virtual object Parse(string value)
            => value;
    }
}

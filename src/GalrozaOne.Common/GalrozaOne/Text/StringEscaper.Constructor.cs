using System.Text;

namespace GalrozaOne.Text
{
    public partial class StringEscaper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StringEscaper"/> class.
        /// </summary>
        /// <param name="charSelector">Selects the characters that must be escaped.</param>
        /// <param name="charEscaper">Escapes one character.</param>
        /// <param name="encoding">The encoding of escaped characters.</param>
        /// <param name="escapedStringPrefix">The prefix that marks an escaped string.</param>
        public StringEscaper(CharSelector charSelector, CharEscaper charEscaper, Encoding encoding, string escapedStringPrefix)
        {
            _charSelector = charSelector;
            _charEscaper = charEscaper;
            _encoding = encoding;
            _escapedStringPrefix = escapedStringPrefix;
        }
    }
}

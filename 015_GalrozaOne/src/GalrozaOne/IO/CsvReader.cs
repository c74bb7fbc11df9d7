using GalrozaOne.Utility;

namespace GalrozaOne.IO
{
    /// <summary>
    /// Reads CSV lines one at a time; a quoted cell with a line break is not joined with the next
    /// line.
    /// </summary>
    public class CsvReader : CsvHandler, IDisposable
    {
        /// <summary>
        /// The text reader
        /// </summary>
        private readonly TextReader _textReader;

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvReader"/> class.
        /// </summary>
        /// <param name="textReader">The text reader.</param>
        public CsvReader(TextReader textReader)
        {
            _textReader = textReader;
        }

        /// <summary>
        /// Releases the underlying text reader.
        /// </summary>
        public void Dispose()
        {
            // The reader owns the text reader and disposes it with itself.
            _textReader.Dispose();
        }

        /// <summary>
        /// Reads the line.
        /// </summary>
        /// <returns></returns>
        public string[]? ReadLine()
        {
            var line = _textReader.ReadLine();
            if (line == null)
                return null;
            // Cells are trimmed of spaces, then of quotes; a doubled quote inside a cell is not
            // turned back into one.
            return line.SplitQuotes(Separator, Quote).Select(l => l.Trim().Trim(Quote)).ToArray();
        }
    }
}

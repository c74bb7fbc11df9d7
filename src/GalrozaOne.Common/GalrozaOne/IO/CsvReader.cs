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
            // SplitQuotes already removes the enclosing quotes of a cell and turns doubled quotes back
            // into one; only a quoted cell padded with spaces is left to unquote after trimming.
            return line.SplitQuotes(Separator, Quote).Select(Unquote).ToArray();
        }

        /// <summary>
        /// Trims a cell and removes the enclosing quotes that its padding kept in place.
        /// </summary>
        private static string Unquote(string cell)
        {
            var trimmed = cell.Trim();
            return trimmed.Length == cell.Length ? trimmed : trimmed.Trim(Quote);
        }
    }
}

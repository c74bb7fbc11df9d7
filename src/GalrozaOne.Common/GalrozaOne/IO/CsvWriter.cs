namespace GalrozaOne.IO
{
    /// <summary>
    /// Writes CSV lines, quoting cells that hold the separator, a quote or a line break.
    /// </summary>
    public class CsvWriter : CsvHandler, IDisposable
    {
        /// <summary>
        /// The text writer
        /// </summary>
        private TextWriter? _textWriter;

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvWriter"/> class.
        /// </summary>
        /// <param name="textWriter">The text writer.</param>
        public CsvWriter(TextWriter textWriter)
        {
            _textWriter = textWriter;
        }

        /// <summary>
        /// Releases the underlying text writer.
        /// </summary>
        public void Dispose()
        {
            // A second dispose does nothing, since the writer was cleared.
            if (_textWriter == null)
                return;
            _textWriter.Dispose();
            _textWriter = null;
        }

        /// <summary>
        /// Writes a line.
        /// </summary>
        /// <param name="cells">The cells.</param>
        public void WriteLine(params string[] cells)
        {
            // After disposal the writer is null, so this call fails.
            WriteLine(_textWriter, cells);
        }

        /// <summary>
        /// Writes the CSV line.
        /// </summary>
        /// <param name="textWriter">The text writer.</param>
        /// <param name="cells">The cells.</param>
        public void WriteLine(TextWriter textWriter, params string[] cells)
        {
            for (var cellIndex = 0; cellIndex < cells.Length; cellIndex++)
            {
                if (cellIndex > 0)
                    textWriter.Write(Separator);
                WriteCell(textWriter, cells[cellIndex]);
            }
            // The line end follows the platform, so files differ between Windows and Unix.
            textWriter.Write(Environment.NewLine);
        }

        /// <summary>
        /// Writes the cell.
        /// </summary>
        /// <param name="textWriter">The text writer.</param>
        /// <param name="cellContent">Content of the cell.</param>
        protected void WriteCell(TextWriter textWriter, string? cellContent)
        {
            // ReSharper disable once MergeConditionalExpression
            cellContent ??= "";
            // Cells with any sensitive character are quoted and inner quotes doubled, so a"b;c
            // becomes "a""b;c".
            if (SensitiveCharacters.Any(cellContent.Contains))
                cellContent = Quote + cellContent.Replace(Quote, Quote + Quote) + Quote;
            textWriter.Write(cellContent);
        }
    }
}

namespace GalrozaOne.IO
{
    /// <summary>
    /// Common settings for CSV reading and writing; the separator defaults to a semicolon.
    /// </summary>
    public abstract class CsvHandler
    {
        private string _separator;
        protected const string Quote = "\"";
        /// <summary>
        /// Built on demand from the current separator and cleared when the separator changes.
        /// </summary>
        private string[] _sensitiveCharacters;

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvHandler"/> class.
        /// </summary>
        protected CsvHandler()
        {
            // Setting the separator through the property also resets the sensitive characters.
            ResetSeparator();
        }

        /// <summary>
        /// Gets or sets the CSV file separator (usually a comma, may be a semicolon).
        /// </summary>
        /// <value>
        /// The separator.
        /// </value>
        public string Separator
        {
            get => _separator;
            // ReSharper disable once UnusedMember.Global
            set
            {
                _separator = value;
                ResetSensitiveCharacters();
            }
        }

        /// <summary>
        /// Gets the sensitive characters.
        /// </summary>
        protected string[] SensitiveCharacters => _sensitiveCharacters ??= [Separator, Quote, "\n", "\r"];

        /// <summary>
        /// Resets the sensitive characters.
        /// </summary>
        private void ResetSensitiveCharacters()
        {
            // Cleared, not rebuilt, so the next access uses the new separator.
            _sensitiveCharacters = null!;
        }

        /// <summary>
        /// Defines the default semicolon separator.
        /// </summary>
        private void ResetSeparator()
        {
            Separator = ";";
        }
    }
}

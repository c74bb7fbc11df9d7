using System.Collections.Generic;
using System.IO;

namespace GalrozaOne.IO
{
    /// <summary>
    /// reader extensions
    /// </summary>
    public static class StreamReaderExtensions
    {
        /// <summary>
        /// Reads all lines while lazy resolving
        /// </summary>
        /// <param name="streamReader">the stream reader.</param>
        /// <returns>the enumeration of lines of the text file</returns>
        public static IEnumerable<string> ReadAllLines(this StreamReader streamReader)
        {
            // Lines are pulled one at a time as the caller enumerates, so the reader must stay
            // open until enumeration ends.
            string line;
            // ReadLine returns null only at end of stream; an empty line is still yielded as an
            // empty string.
            while ((line = streamReader.ReadLine()) != null)
                yield return line;
        }
    }
}

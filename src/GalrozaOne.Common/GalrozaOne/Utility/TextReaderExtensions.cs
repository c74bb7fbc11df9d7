/*
 * Exposes a TextReader as a lazy sequence of its lines, reading one line per iteration.
 */
using System.Collections.Generic;
using System.IO;

namespace GalrozaOne.Utility;

public static class TextReaderExtensions
{
    public static IEnumerable<string> ReadLines(this TextReader textReader)
    {
        while (true)
        {
            string? line = textReader.ReadLine();
            // ReadLine returns null only at end of input.
            if (line == null)
                break;
            yield return line;
        }
    }
}

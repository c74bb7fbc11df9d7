using System.IO;
using GalrozaOne.IO;
using GalrozaOne.Text;

namespace GalrozaOne.Log;

/// <summary>
/// A local log, in temporary folder, for last resort use.
/// </summary>
/// <remarks>
/// Must NOT be used by Log9, that would end in a loop :-)
/// </remarks>
public class LocalLog
{
    private readonly string _path;
    private bool _endOfLine = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="LocalLog"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    public LocalLog(string name)
    {
        _path = PathEx.Combine(PathEx.GetTempPath(), name + ".log");
    }

    /// <summary>
    /// Writes text to local log.
    /// </summary>
    /// <param name="text">The text.</param>
    public void Write(string text)
    {
        // Up to three attempts; text is lost if all fail, and nothing is thrown.
        for (var i = 0; i < 3; i++)
        {
            try
            {
                using var textWriter = GetWriter();
                textWriter.WriteLine(text);
            }
            catch
            {
                // try again...
                continue;
            }
            break;
        }
    }

    /// <summary>
    /// Gets the text writer.
    /// </summary>
    /// <returns></returns>
    private StreamWriter GetWriter()
    {
        // The first successful open in this instance truncates any previous file with the same
        // name; later writes append.
        if (!_endOfLine)
            return System.IO.File.AppendText(_path);
        _endOfLine = false;
        return new StreamWriter(System.IO.File.Create(_path), Encodings.UTF8NoBom);
    }
}

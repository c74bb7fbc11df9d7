using System.Diagnostics;

namespace GalrozaOne.MacOs;

/// <summary>
/// Logs.
/// </summary>
public static class Log
{
    /// <summary>
    /// Outputs a debug string.
    /// Same as <see cref="Debug.WriteLine(FormattableString)"/>, but only available in DEBUG mode
    /// </summary>
    /// <param name="formattableString">String to be output.</param>
    [Conditional("DEBUG")]
    public static void Debug(FormattableString formattableString)
    {
        // Calls to this method are dropped from builds without DEBUG, and the interpolated
        // argument is then never evaluated.
        Console.WriteLine(formattableString);
    }
}

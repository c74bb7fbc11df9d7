/*
 * Turns a StackTrace into text with one line per frame: ToDisplayString makes a builder, and
 * AppendFrames writes each frame's type, method and parameters, plus its file position when known.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace GalrozaOne.Utility;

/// <summary>
/// Extensions for stack traces
/// </summary>
public static class StackTraceExtensions
{
    /// <summary>
    /// Returns readable stack trace.
    /// </summary>
    /// <param name="stackTrace">The stack trace.</param>
    /// <param name="prefix">Prefix.</param>
    /// <returns></returns>
    public static string ToDisplayString(this StackTrace stackTrace, string prefix = "")
    {
        var builder = new StringBuilder();
        AppendFrames(stackTrace, builder, prefix);
        return builder.ToString();
    }

    internal static void AppendFrames(this StackTrace stackTrace, StringBuilder buffer, string separator)
    {
        foreach (var frame in stackTrace.GetFrames())
        {
            var method = frame.GetMethod();
            if (method != null)
            {
                // The prefix, passed in as separator, starts each frame's line; a method with no
                // declaring type shows "(unknown)".
                buffer.AppendFormat("{2}{1}.{0}(", method.Name, method.DeclaringType != null ? method.DeclaringType.FullName : "(unknown)", separator);
                for (var i = 0; i < method.GetParameters().Length; i++)
                {
                    if (i > 0)
                        buffer.Append(',');
                    var parameterInfo = method.GetParameters()[i];
                    // Parameters are joined by commas without spaces, e.g. "Int32 count,String
                    // name".
                    buffer.AppendFormat("{0} {1}", parameterInfo.ParameterType.Name, parameterInfo.Name);
                }
                buffer.Append(')');
            }

            // A line number of 0 means no position is known, so none is written; frames without a
            // method still get a line break.
            if (frame.GetFileLineNumber() > 0)
                buffer.AppendFormat(" at {0}({1},{2})", frame.GetFileName(), frame.GetFileLineNumber(), frame.GetFileColumnNumber());
            buffer.AppendLine();
        }
    }
}

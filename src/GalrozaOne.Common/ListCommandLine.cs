using System.Collections.Generic;
using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.Utility;

/// <summary>
/// Command line arguments
/// </summary>
internal sealed class ListCommandLine : CommandLineArguments
{
    /// <summary>
    /// Cached joined line, built on first read of Line.
    /// </summary>
    private string? _line;
    private readonly IReadOnlyList<string> _arguments;

    public ListCommandLine(IEnumerable<string> arguments)
    {
        // Null arguments are dropped and the rest are copied, so later changes to the source
        // sequence are not seen.
        _arguments = arguments.WhereNonNull().List();
    }

    /// <summary>
    /// Gets the line.
    /// </summary>
    /// <value>
    /// The line.
    /// </value>
    public override string Line
    {
        get { return _line ??= JoinArguments(); }
    }

    /// <summary>
    /// Gets the argument list.
    /// </summary>
    /// <value>
    /// The arguments.
    /// </value>
    public override IReadOnlyList<string> Arguments => _arguments;

    /// <summary>
    /// Gets the line.
    /// </summary>
    /// <returns></returns>
    public string JoinArguments()
    {
        // Arguments are separated by single spaces and quoted only where needed, so each one can
        // be parsed back as one argument.
        return Arguments.JoinEnquotedIfNecessary(" ");
    }
}

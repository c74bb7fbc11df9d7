using System.Collections.Generic;
using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.Utility;

/// <summary>
/// Command line arguments
/// </summary>
internal sealed class CommandLine2 : CommandLineArguments
{
    /// <summary>
    /// Cached joined line, built on first read of Line.
    /// </summary>
    private string? _Line;
    private readonly IReadOnlyList<string> _Arguments;

    public CommandLine2(IEnumerable<string> Arguments)
    {
        // Null arguments are dropped and the rest are copied, so later changes to the source
        // sequence are not seen.
        _Arguments = Arguments.WhereNonNull().List();
    }

    /// <summary>
    /// Gets the line.
    /// </summary>
    /// <value>
    /// The line.
    /// </value>
    public override string Line
    {
        get { return _Line ??= JoinArguments(); }
    }

    /// <summary>
    /// Gets the argument list.
    /// </summary>
    /// <value>
    /// The arguments.
    /// </value>
    public override IReadOnlyList<string> Arguments => _Arguments;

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

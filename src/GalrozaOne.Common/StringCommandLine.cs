/*
 * Command line arguments backed by one string, which is split into arguments only on first access.
 */
using System.Collections.Generic;
using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.Utility;

/// <summary>
/// Command line arguments built from a single string
/// </summary>
sealed class StringCommandLine : CommandLineArguments
{
    private readonly string _line;
    /// <summary>
    /// Filled lazily by Arguments, then reused.
    /// </summary>
    private IReadOnlyList<string> _arguments;

    public StringCommandLine(string line)
    {
        // A null line becomes empty, so Line is never null.
        _line = line ?? "";
    }

    public override string Line => _line;

    public override IReadOnlyList<string> Arguments => _arguments ??= SplitArguments();

    private IReadOnlyList<string> SplitArguments() => Line.ParseArguments();
}

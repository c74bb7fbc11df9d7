using GalrozaOne.Diagnostic.Arguments;
using System.Collections.Generic;
using System.Diagnostics;
using GalrozaOne.Diagnostic;
using GalrozaOne.Diagnostic.Invocation;

/// <summary>
///     .NET Process invocation.
/// </summary>
internal class ManagedProcessInvocation(string applicationPath, CommandLineArguments commandLineArguments)
    : DotNetProcessInvocation(applicationPath, commandLineArguments)
{
    /// <summary>
    ///     Gets the process path.
    /// </summary>
    /// <value>
    ///     The process path.
    /// </value>
    public override string ProcessPath => Runtime.DotNetPath;
    /// <summary>
    ///     Gets the process arguments (without escaping).
    /// </summary>
    /// <value>
    ///     The process arguments.
    /// </value>
    protected override IEnumerable<string> ProcessArguments
    {
        get
        {
            // The application path goes first so the runtime host treats it as the program to run;
            // the user arguments follow unchanged.
            yield return ApplicationPath;
            foreach (var argument in Arguments.Arguments)
                yield return argument;
        }
    }
}

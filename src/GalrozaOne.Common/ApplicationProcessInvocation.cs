/*
 * Runs the application file itself as the process and passes the parsed argument list through
 * unchanged as the process arguments.
 */
using GalrozaOne.Diagnostic.Arguments;
using System.Collections.Generic;
using GalrozaOne.Diagnostic.Invocation;

internal sealed class ApplicationProcessInvocation(string applicationPath, CommandLineArguments commandLineArguments)
    : DotNetProcessInvocation(applicationPath, commandLineArguments)
{
    public override string ProcessPath => ApplicationPath;

    protected override IEnumerable<string> ProcessArguments => Arguments.Arguments;
}

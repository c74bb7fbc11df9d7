using GalrozaOne.Diagnostic.Arguments;
using System;
using System.Collections.Generic;
using GalrozaOne.Diagnostic.Invocation;

/// <summary>
/// Process invocation with no process path and no arguments
/// </summary>
internal sealed class NullProcessInvocation() : DotNetProcessInvocation(null, CommandLineArguments.Empty)
{
    /// <summary>
    /// No process path, so there is nothing to launch and no arguments to pass.
    /// </summary>
    public override string? ProcessPath => null;

    protected override IEnumerable<string> ProcessArguments => Array.Empty<string>();
}
